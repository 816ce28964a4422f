public enum VersionType
{
    release
}
