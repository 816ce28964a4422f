using System.IO;

namespace Core.Net
{
    /// <summary>
    /// The bytes of one socket message, received or to be sent.
    /// </summary>
    public class ByteBuffer
    {
        private MemoryStream _stream;

        public ByteBuffer(byte[] data)
        {
            _stream = new MemoryStream(data);
        }

        public byte[] ToBytes()
        {
            return _stream.ToArray();
        }

        public void Close()
        {
            _stream.Close();
            _stream = null;
        }
    }
}
