using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace Core
{
    public static class LZMAHelper
    {
        /// <summary>
        /// data is an .lzma file: 5 property bytes, the unpacked size (little-endian long, -1 if unknown),
        /// then the stream.
        /// </summary>
        public static void DeCompress(byte[] data, string outPath)
        {
            byte[] props = new byte[5];
            Array.Copy(data, props, 5);
            long size = BitConverter.ToInt64(data, 5);
            using (MemoryStream input = new MemoryStream(data, 13, data.Length - 13))
            using (LzmaStream lzma = new LzmaStream(props, input, data.Length - 13, size))
            using (FileStream output = File.Create(outPath))
            {
                lzma.CopyTo(output);
            }
        }
    }
}
