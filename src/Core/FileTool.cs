/*
 * Static System.IO helpers that accept missing paths: a missing file has size 0 and deleting it
 * does nothing. Both writers first create the parent folder through CreateDirectory, so a path
 * into a new folder can be written. DeleteDirectory turns an IOException into a false result
 * instead of throwing.
 */
using System.IO;
using System.Text;

namespace Core
{
    public static class FileTool
    {
        /// <summary>
        /// 0 for a missing file.
        /// </summary>
        public static long GetFileSize(string path)
        {
            FileInfo info = new FileInfo(path);
            // An empty file also gives 0, so the size alone cannot tell a missing file from an
            // empty one.
            return info.Exists ? info.Length : 0L;
        }

        public static bool IsExistFile(string path)
        {
            return File.Exists(path);
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Makes the folder that the file at path goes in.
        /// </summary>
        public static void CreateDirectory(string path)
        {
            string dir = Path.GetDirectoryName(path);
            // A bare name such as "a.txt" gives an empty directory name, which means the current
            // folder, so nothing is created.
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// True when the folder is gone afterwards.
        /// </summary>
        public static bool DeleteDirectory(string path, bool recursive)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    // With recursive false, a folder that still has entries throws IOException,
                    // which returns false. Only IOException is caught; UnauthorizedAccessException
                    // and others still propagate to the caller.
                    Directory.Delete(path, recursive);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// A null encoding writes UTF-8 without a byte order mark.
        /// </summary>
        public static void WriteAllText(string path, string contents, Encoding encoding, bool append)
        {
            CreateDirectory(path);
            encoding = encoding ?? new UTF8Encoding(false);
            if (append)
            {
                // AppendAllText creates the file when it is missing and otherwise adds to its end.
                File.AppendAllText(path, contents, encoding);
            }
            else
            {
                File.WriteAllText(path, contents, encoding);
            }
        }

        public static void WriteBytesToFile(string path, byte[] bytes, bool append)
        {
            CreateDirectory(path);
            // Create truncates an existing file and Append creates a missing one; the using block
            // closes the stream even if Write throws.
            using (FileStream fs = new FileStream(path, append ? FileMode.Append : FileMode.Create))
            {
                fs.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
