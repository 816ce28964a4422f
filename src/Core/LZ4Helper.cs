using System.IO;
using K4os.Compression.LZ4;

namespace Core
{
    /// <summary>
    /// LZ4 data (update .pack files, lz4 app files) is one LZ4Pickler.Pickle(bytes) of K4os.Compression.LZ4,
    /// starting at offset.
    /// </summary>
    public static class LZ4Helper
    {
        public static byte[] DeCompress(byte[] data, int offset)
        {
            return LZ4Pickler.Unpickle(data, offset, data.Length - offset);
        }

        public static void DeCompress(string srcFile, string dstFile, int offset = 0)
        {
            FileTool.WriteBytesToFile(dstFile, DeCompress(File.ReadAllBytes(srcFile), offset), false);
        }
    }
}
