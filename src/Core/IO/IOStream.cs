/*
 * Wraps a FileStream under Application.persistentDataPath for binary data. OpenStream creates any
 * missing folders and opens the file. The Read and Write pairs move bools, ints, floats and
 * length-prefixed UTF-8 strings in the machine's BitConverter byte order. Values must be read back
 * in the order and with the types they were written.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Core.IO
{
    public class IOStream
    {
        /// <summary>
        /// Full path, including persistentDataPath, as built by OpenStream.
        /// </summary>
        private readonly string path;
        private FileStream fileStream;

        public IOStream(string path, FileStream fs)
        {
            this.path = path;
            this.fileStream = fs;
        }

        public string GetPath()
        {
            return path;
        }

        public void Flush()
        {
            fileStream.Flush();
        }

        public void Close()
        {
            fileStream.Close();
        }

        public void Dispose()
        {
            fileStream.Dispose();
        }

        public bool ReadBool()
        {
            bool b = false;
            // The default value's bytes only size the buffer: one byte for a bool, four for an int
            // or float.
            byte[] buffer = BitConverter.GetBytes(b);
            // Reads only when the bytes left hold the whole value; otherwise nothing is read and
            // the default comes back.
            if (fileStream.Length - fileStream.Position >= buffer.Length)
            {
                fileStream.Read(buffer, 0, buffer.Length);
                b = BitConverter.ToBoolean(buffer, 0);
            }
            return b;
        }

        public int ReadInt()
        {
            int i = 0;
            byte[] buffer = BitConverter.GetBytes(i);
            if (fileStream.Length - fileStream.Position >= buffer.Length)
            {
                fileStream.Read(buffer, 0, buffer.Length);
                i = BitConverter.ToInt32(buffer, 0);
            }
            return i;
        }

        public float ReadFloat()
        {
            float f = 0f;
            byte[] buffer = BitConverter.GetBytes(f);
            if (fileStream.Length - fileStream.Position >= buffer.Length)
            {
                fileStream.Read(buffer, 0, buffer.Length);
                f = BitConverter.ToSingle(buffer, 0);
            }
            return f;
        }

        /// <summary>
        /// Expects the four-byte length that WriteString puts before the text when withLen is true.
        /// </summary>
        public string ReadString()
        {
            int len = ReadInt();
            byte[] buffer = new byte[len];
            fileStream.Read(buffer, 0, len);
            return Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// Sized to the whole file, though the read starts at the stream's current position.
        /// </summary>
        public byte[] ReadAll()
        {
            var buffer = new byte[fileStream.Length];
            fileStream.Read(buffer, 0, (int)fileStream.Length);
            return buffer;
        }

        /// <summary>
        /// data is only filled once the returned IAsyncResult completes.
        /// </summary>
        public IAsyncResult BeginReadAll(out byte[] data)
        {
            data = new byte[fileStream.Length];
            return fileStream.BeginRead(data, 0, (int)fileStream.Length, null, null);
        }

        public void WriteBool(bool b)
        {
            byte[] buffer = BitConverter.GetBytes(b);
            fileStream.Write(buffer, 0, buffer.Length);
        }

        public void WriteInt(int n)
        {
            byte[] buffer = BitConverter.GetBytes(n);
            fileStream.Write(buffer, 0, buffer.Length);
        }

        public void WriteFloat(float f)
        {
            byte[] buffer = BitConverter.GetBytes(f);
            fileStream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// With withLen false only the raw bytes are written, and ReadString cannot tell where such
        /// text ends.
        /// </summary>
        public void WriteString(string str, bool withLen = true)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(str);
            if (withLen)
            {
                WriteInt(buffer.Length);
            }
            fileStream.Write(buffer, 0, buffer.Length);
        }

        public static IOStream OpenStream(string relativePath, FileMode mode)
        {
            try
            {
                // No separator is added, so relativePath must begin with one, as in "/save/a.dat".
                var path = Application.persistentDataPath + relativePath;
                var dirInfo = new DirectoryInfo(Path.GetDirectoryName(path));
                if (!dirInfo.Exists)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    Logger.Log("CreateDirectory:" + Path.GetDirectoryName(path));
                }

                return new IOStream(path, new FileStream(path, mode));
            }
            catch (Exception e)
            {
                // A failure creating the folder or opening the file is logged and null is
                // returned, so callers check for null.
                Logger.Log("openStream:" + relativePath + " failed! for " + e.ToString());
            }
            return null;
        }
    }
}
