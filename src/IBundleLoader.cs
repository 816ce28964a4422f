public interface IBundleLoader
{
    VersionBundle versionBundle { get; }
    bool isLoadComplete { get; }
    /// <summary>
    /// 0 to 1.
    /// </summary>
    float GetProgress();
}
