namespace Core
{
    /// <summary>
    /// Key of EncryptFileHelper: the first Length bytes (-1: all) are shifted by EncryptKey.
    /// </summary>
    public class EncryptKeys
    {
        public byte EncryptKey;
        public int Length = -1;
    }
}
