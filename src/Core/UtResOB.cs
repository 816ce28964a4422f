using System;

namespace Core
{
    /// <summary>
    /// The resource obfuscation of review mode (GameConfig.isIosCheck). It is not reproduced here:
    /// every member throws, so that mode stays out of reach.
    /// </summary>
    public class UtResOB
    {
        private const string NOT_REPRODUCED = "resource obfuscation is not reproduced";

        private UtResOB()
        {
            throw new NotSupportedException(NOT_REPRODUCED);
        }

        public static UtResOB Instance
        {
            get { throw new NotSupportedException(NOT_REPRODUCED); }
        }

        public static byte[] Decrypt(ref byte[] data)
        {
            throw new NotSupportedException(NOT_REPRODUCED);
        }

        public byte[] Decrypt(string file)
        {
            throw new NotSupportedException(NOT_REPRODUCED);
        }

        public void Encrypt(string file, bool overwrite)
        {
            throw new NotSupportedException(NOT_REPRODUCED);
        }

        public void syncMapDic()
        {
            throw new NotSupportedException(NOT_REPRODUCED);
        }
    }
}
