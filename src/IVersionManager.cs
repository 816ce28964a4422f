/// <summary>
/// The remote version and the bundle list it asks for.
/// </summary>
public interface IVersionManager
{
    VersionConfig version { get; }
    VersionBundle[] shouldLoadBundles { get; }
    void LoadVersion(System.Action onComplete, System.Action onError);
    void LoadConfig(System.Action onComplete, System.Action onError);
    VersionBundle GetVersionBundle(string id);
}
