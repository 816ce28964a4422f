using System;
using System.IO;
using System.IO.Compression;
using System.Threading;

namespace Core
{
    public static class ZIPHelper
    {
        /// <summary>
        /// Unpacks zipFile into outPath, reporting (unpacked bytes, total bytes) after each entry; stops
        /// between entries once thread is asked to abort.
        /// </summary>
        public static void DecompressZip(string zipFile, string outPath, Action<long, long> onProgress, Thread thread)
        {
            // The trailing separator keeps the prefix test exact: with "/out" as root, "/out2/x"
            // would also pass the StartsWith test.
            string root = Path.GetFullPath(outPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (ZipArchive zip = ZipFile.OpenRead(zipFile))
            {
                long total = 0L;
                long done = 0L;
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    // Length is the uncompressed size, so progress counts unpacked bytes.
                    total += entry.Length;
                }
                if (onProgress != null)
                {
                    onProgress(done, total);
                }
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    if (thread != null && (thread.ThreadState & ThreadState.AbortRequested) != 0)
                    {
                        return;
                    }
                    string file = Path.GetFullPath(Path.Combine(root, entry.FullName));
                    // An entry may not write outside outPath.
                    if (!file.StartsWith(root, StringComparison.Ordinal) || entry.Name.Length == 0)
                    {
                        // An entry skipped for leaving outPath is not added to done, so progress
                        // then ends below total. Folder entries have an empty Name and a length of
                        // 0, and their folders are made for the files inside them.
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    // Overwrites a file already at that path.
                    entry.ExtractToFile(file, true);
                    done += entry.Length;
                    if (onProgress != null)
                    {
                        onProgress(done, total);
                    }
                }
            }
        }
    }
}
