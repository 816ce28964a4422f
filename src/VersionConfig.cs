/*
 * Holds version and bundle-list data and the VersionManager singleton that fills it. LoadVersion
 * fetches a version JSON in a coroutine run on Engine and stores it. LoadConfig reads that stored
 * version, so LoadVersion must have succeeded first. It takes the bundle list from the cached
 * file, or else from the bundled MAIN/config resource, whichever has a version at least as high;
 * otherwise it downloads the list and writes it to the cache. Versions are compared through
 * versionValue, and GetVersionBundle looks up the chosen list by id.
 */
using UnityEngine;
using System.Collections;

public class VersionConfig 
{
    public string version;
    public string language;
    public string os;
    public OtherData[] other;

    /// <summary>
    /// 0 means not computed yet, so a version whose value is 0 is recomputed on each read.
    /// </summary>
    private int _versionValue;

    /// <summary>
    /// Turns the dotted version into an integer, three digits for each of its first three parts and 0
    /// for a missing part, e.g. "1.2.3" gives 1002003 and "1.10" gives 1010000; the value is cached
    /// once it is 1 or more.
    /// </summary>
    public int versionValue
    {
        get
        {
            if(_versionValue < 1)
            {
                _versionValue = ToValue( version );
            }
            return _versionValue;
        }
    }

    /// <summary>
    /// The rule versionValue follows; throws when version is null or a part is not a number.
    /// </summary>
    public static int ToValue( string version )
    {
        string[] parts = version.Split( '.' );
        int value = 0;
        for ( int i = 0; i < 3; i++ )
        {
            value = value * 1000 + ( i < parts.Length ? int.Parse( parts[i] ) : 0 );
        }
        return value;
    }
}

public class OtherData
{
    public string key;
    public string value;
}

public class VersionBundleConfig
{
    public string version;
    public VersionBundle[] bundles;

    private int _versionValue;

    /// <summary>
    /// Same rule as VersionConfig: "2.0.1" gives 2000001, so "1.10" (1010000) compares below "2.0"
    /// (2000000).
    /// </summary>
    public int versionValue
    {
        get
        {
            if(_versionValue < 1)
            {
                _versionValue = VersionConfig.ToValue( version );
            }
            return _versionValue;
        }
    }
}

public class VersionBundle
{
    public string id;
    public string url;
    /// <summary>
    /// SplashPanel loads the bundles whose level is 0 or below during the splash.
    /// </summary>
    public int level;
    public uint crc;
    /// <summary>
    /// SplashPanel weights each loader's progress by this size.
    /// </summary>
    public uint size;
    public bool isEncrypted;
}

public class VersionManager : IVersionManager
{
    private const string _LOCAL_CACHE_CONFIG = "version_config.dat";
    private const string _LOCAL_RES_CONFIG = "MAIN/config";

    private const string _VERSION_FILE_NAME = "version.txt";
    private const string _CONFIG_FILE_NAME = "config.txt";

    private VersionConfig _version;
    private VersionBundle[] _shouldLoadBundles;

    /// <summary>
    /// Throws once the static instance exists, so the initializer below makes the only instance.
    /// </summary>
    private VersionManager()
    {
        if(_instance != null)
        {
            throw new UnityException( "Error: Please use instance to get VersionManager." );
        }
    }

    private static VersionManager _instance = new VersionManager();
    public static VersionManager instance
    {
        get { return _instance; }
    }
    public VersionConfig version { get { return _version; } }
    public VersionBundle[] shouldLoadBundles { get { return _shouldLoadBundles; } }

    public void LoadVersion( System.Action onComplete, System.Action onError )
    {
        // The class is not a MonoBehaviour, so the coroutine runs on Engine; the callbacks fire
        // after this method has returned.
        Engine.instance.StartCoroutine( _LoadVersion( onComplete, onError ) );
    }
    private IEnumerator _LoadVersion( System.Action onComplete, System.Action onError )
    {
        string url = string.Empty;
        WWW loader = new WWW( url );
        yield return loader;

        if ( string.IsNullOrEmpty( loader.error ) )
        {
            // _version is set before onComplete, so LoadConfig called from that callback sees it;
            // on error it keeps its previous value.
            _version = JsonFx.Json.JsonReader.Deserialize<VersionConfig>( loader.text );
            if ( onComplete != null )
            {
                onComplete.Invoke();
            }
        }
        else
        {
            Logger.LogError( url + " : " + loader.error );
            if ( onError != null )
            {
                onError.Invoke();
            }
        }
    }

    /// <summary>
    /// onComplete and onError must be non-null, since this method invokes them without checks.
    /// </summary>
    public void LoadConfig( System.Action onComplete, System.Action onError )
    {
        VersionBundleConfig cacheConfig = _Read( _LOCAL_CACHE_CONFIG );
        // The cache wins on an equal or higher version, e.g. cache 1.2.0 (1002000) against version
        // 1.1.5 (1001005).
        if ( cacheConfig != null && cacheConfig.versionValue >= _version.versionValue )
        {
            _shouldLoadBundles = cacheConfig.bundles;
            onComplete.Invoke();
            return;
        }

        TextAsset config = UnityEngine.Resources.Load<TextAsset>( _LOCAL_RES_CONFIG );
        if ( config != null && ! string.IsNullOrEmpty( config.text ) )
        {
            cacheConfig = JsonFx.Json.JsonReader.Deserialize<VersionBundleConfig>( config.text );
            if ( cacheConfig.versionValue >= version.versionValue )
            {
                _shouldLoadBundles = cacheConfig.bundles;
                onComplete.Invoke();
            }
            else
            {
                // The bundled list is older than the version, so a fresh list is downloaded.
                Engine.instance.StartCoroutine( _LoadConfig( onComplete, onError ) );
            }
        }
        else
        {
            // A missing or empty resource ends in onError without any download.
            Logger.LogError( "读取本地config文件失败" );
            onError();
        }
    }
    private IEnumerator _LoadConfig( System.Action onComplete, System.Action onError )
    {
        string url = string.Empty;

        WWW loader = new WWW( url );
        yield return loader;

        if ( string.IsNullOrEmpty( loader.error ) )
        {
            VersionBundleConfig config = JsonFx.Json.JsonReader.Deserialize<VersionBundleConfig>( loader.text );
            // The list is applied and onComplete runs before the cache is written.
            _shouldLoadBundles = config.bundles;
            if ( onComplete != null )
            {
                onComplete.Invoke();
            }

            //write in cache
            _Write( _LOCAL_CACHE_CONFIG, config );
        }
        else
        {
            Logger.LogError( loader.error );

            if ( onError != null )
            {
                onError.Invoke();
            }
        }
    }

    /// <summary>
    /// Returns null when no list is loaded or no bundle has that id; otherwise returns the first
    /// match.
    /// </summary>
    public VersionBundle GetVersionBundle( string id )
    {
        if ( _shouldLoadBundles == null )
        {
            Logger.LogError( "VersionManager:GetVersion - Not exist VersionConfig" );
            return null;
        }
        return System.Array.Find( _shouldLoadBundles, it =>
         {
             return it.id == id;
         } );
    }

    private VersionBundleConfig _Read( string fileName )
    {
        // The name is appended directly, so cachePath must end with a separator.
        string path = GameConfig.instance.cachePath + fileName;
        try
        {
            if ( System.IO.File.Exists( path ) )
            {
                System.IO.StreamReader sr = null;
                sr = System.IO.File.OpenText( path );
                string text = sr.ReadToEnd();
                sr.Close();

                // A read or parse failure is caught and gives null, so LoadConfig falls back to
                // the bundled config.
                return JsonFx.Json.JsonReader.Deserialize<VersionBundleConfig>( text );
            }
        }
        catch ( System.Exception e )
        {
            Logger.LogError("VersionManager:Read - Error: " + e.Message);
            return null;
        }
        return null;
    }

    private void _Write( string fileName, VersionBundleConfig config )
    {
        string path = GameConfig.instance.cachePath + fileName;
        try
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo( path );
            System.IO.StreamWriter sw;
            if ( ! fileInfo.Exists )
            {
                // The directory is everything before the last '/', e.g. a/b/version_config.dat
                // gives a/b; a path without '/' makes Substring throw, which the catch logs.
                string dir = path.Substring( 0, path.LastIndexOf( '/' ) );
                if ( ! System.IO.Directory.Exists( dir ) )
                {
                    System.IO.Directory.CreateDirectory( dir );
                }
                sw = fileInfo.CreateText();
            }
            else
            {
                // An existing file is deleted and created again, so its content is fully replaced.
                fileInfo.Delete();
                fileInfo = new System.IO.FileInfo( path );
                sw = fileInfo.CreateText();
            }

            sw.Write( JsonFx.Json.JsonWriter.Serialize( config ) );
            sw.Close();
            sw.Dispose();
        }
        catch ( System.Exception e )
        {
            // A failed write is only logged; the list already applied in memory stays in use.
            Logger.LogError( "VersionManager:Write - Error: " + e.Message );
        }
    }
}
