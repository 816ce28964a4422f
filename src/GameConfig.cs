/*
 * Holds game-wide settings as a persistent singleton: the platform entry chosen by platformTag,
 * the texts and fonts for that platform's language, camera values shared with CameraZoom, asset
 * paths, and log and frame-rate switches. Awake applies the shared switches on every copy. Only
 * the first copy becomes instance, survives scene loads, works out the asset paths and starts
 * loading backgrounds; later copies remove their component. URL and flag properties read the
 * lazily found platform entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Core.Utilities;
using LuaInterface;

public class GameConfig : MonoBehaviour {

    //默认语言
    public LanguageConfigs languageConfig;
    private LanguageConfig _curConfig;
    /// <summary>
    /// Maps each text id of the chosen language to its string; rebuilt in Awake.
    /// </summary>
    private Dictionary<LanguageId, string> _languageDic = new Dictionary<LanguageId, string>();

    //上传
    public bool isAllPackage;
    //配置
    public bool debugFlg;
    public bool useLocalAssets;

    public int frameRate = 30;
    /// <summary>
    /// Camera values read and written by CameraZoom, which replaces them with saved PlayerPrefs
    /// values at start.
    /// </summary>
    public float cameraLensRotation = -45;
    public float cameraAngle = 39;
    public float cameraOffsetY = 0.64F;
    public float cameraDistance = 12;
    public Vector2 uiSize;
    public int maxPlayerCount = 30;
    public bool useLight;
    public bool useSdkToken;
    public bool autoLogin = false;
    public string autoOpen = null;
    public Logger.LogLevel logLevel = Logger.LogLevel.DEBUG;
    public bool useLog = true;

    public bool uasAppSplit = true;

    //大厅特效
    [HideInInspector]
    public bool isIosCheck;

    public string BuiltinVersion = "1.0.0";

    /// <summary>
    /// Set only on the copy that becomes the singleton.
    /// </summary>
    private string _cachePath;
    private string _localAssetsPath;

    //平台配置
    public PlatformDataEnum platformTag;
    [HideInInspector]
    public string checkVersion = "2";
    private PlatformData _platformData;
    [HideInInspector]
    public int platformTagValue = 1;

    public List<Texture2D> listLoadBG = new List<Texture2D>();
    public List<Texture2D> listLoginBG = new List<Texture2D>();
    private static GameConfig _instance;

    public static string clientSecret = "YOUR_CLIENT_SECRET";

    /// <summary>
    /// Keeps the field and Logger's static level in step.
    /// </summary>
    public void SetLogLevel(int level)
    {
        logLevel = (Logger.LogLevel)level;
        Logger.level = logLevel;
    }

    /// <summary>
    /// Read through instance rather than this, so every copy reports the singleton's platform.
    /// </summary>
    public string webUrl
    {
        get
        {
            return instance.platformData.webUrl;
        }
    }

    public string loginUrl
    {
        get
        {
            // host is joined to the path as it is, so it must end with a separator.
            return instance.platformData.host + "user/login";
        }
    }

    public string serverlistUrl
    {
        get
        {
            return instance.platformData.host + "server/server_list";
        }
    }

    public int platformId
    {
        get
        {
            return (int)platformData.platformId;
        }
    }

    public string cachePath
    {
        get
        {
            return _cachePath;
        }
    }

    public string localAssetsPath
    {
        get
        {
            return _localAssetsPath;
        }
    }

    public string strPlatformId
    {
        get
        {
            return platformData.platformId.ToString();
        }
    }

    /// <summary>
    /// Found by id == platformTag on first read; if nothing matches it stays null and the search
    /// repeats on the next read. The setter replaces the entry directly.
    /// </summary>
    [SerializeField]
    public PlatformData platformData
    {
        get
        {
            if (_platformData == null)
            {
                _platformData = Array.Find(PlatformDataAll.all, it => it.id == platformTag);
            }
            return _platformData;
        }
        set
        {
            _platformData = value;
        }

    }

    public string host { get { return platformData.host; } }
    public bool useSdk { get { return platformData.useSdk; } }
    public static GameConfig instance { get { return _instance; } }

    private void Awake()
    {
        autoLogin = false;
        autoOpen = null;
        checkVersion = "2";
        platformTagValue = (int)platformTag;

        Logger.level = logLevel;

        // Picks the language template matching the platform's language.
        _curConfig = Array.Find(languageConfig.tpls, it => {
            return it.language == platformData.language;
        });
        if (_curConfig == null)
        {
            Debug.Log("找不到配置文件" + platformData.language);
            // The asset's first language stands in, so the texts and fonts are still there.
            _curConfig = languageConfig.tpls[0];
        }
        // Dictionary.Add throws on a repeated id, so each id may appear once per template.
        _languageDic = new Dictionary<LanguageId, string>();

        foreach (var t in _curConfig.datas)
        {
            _languageDic.Add(t.id, t.value);
        }

        Logger.LogWarning("versionUrl={0},webUrl={1}", platformData.versionUrl, platformData.webUrl);
        LuaInterface.Debugger.useLog = useLog;

        AssetConst.appSplit = uasAppSplit;
        // Forced on when the app is not split; when split, the current value is kept.
        AssetConst.app_stream_lz4 = !AssetConst.appSplit || AssetConst.app_stream_lz4;
        Application.targetFrameRate = frameRate;

        if (_instance == null)
        {
            _instance = this;
            //默认不销毁所选择的游戏配置项
            DontDestroyOnLoad(this);

            _cachePath = Application.persistentDataPath + "/";
            // Base URL for packaged assets in the form each player expects: inside the APK on
            // Android, the Raw folder on iOS, StreamingAssets elsewhere.
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    _localAssetsPath = "jar:file://" + Application.dataPath + "!/assets/";
                    break;
                case RuntimePlatform.IPhonePlayer:
                    _localAssetsPath = "file://" + Application.dataPath + "/Raw/";
                    break;
                case RuntimePlatform.OSXEditor:
                    _localAssetsPath = "file://" + Application.dataPath + "/StreamingAssets/";
                    break;
                case RuntimePlatform.WindowsEditor:
                    _localAssetsPath = "file:///" + Application.dataPath + "/StreamingAssets/";
                    break;
                default:
                    _localAssetsPath = "file:///" + Application.dataPath + "/StreamingAssets/";
                    break;
            }
            Debug.Log(string.Format("_localAssetsPath: {0}", _localAssetsPath));

            // Only the loading backgrounds are loaded here; listLoginBG keeps whatever the
            // inspector set.
            StartCoroutine(loadNewBGTexture("loadingbg.jpg", listLoadBG));
        }
        else
        {
            // Removes only this component, not its GameObject.
            Destroy(this);
        }
    }
    /// <summary>
    /// An id missing from the dictionary makes the indexer throw KeyNotFoundException; a null or
    /// empty text gives string.Empty.
    /// </summary>
    [NoToLua]
    public string GetLanguageById(LanguageId id)
    {
        if (!string.IsNullOrEmpty(_languageDic[id]))
        {
            return _languageDic[id];
        }
        else
        {
            return string.Empty;
        }
    }
    [NoToLua]
    public string[] GetFonts()
    {
        return _curConfig.fonts;
    }

    /// <summary>
    /// Both static helpers need the singleton to have woken already.
    /// </summary>
    public static bool PreloadAppSplit()
    {
        return instance.platformData.preloadAppSplit;
    }

    public static bool UseVoice()
    {
        return instance.platformData.useVoice;
    }

    //加载本地资源
    IEnumerator loadNewBGTexture(string bgName, List<Texture2D> listBG)
    {
        // Requests loadingbg.jpg, then loadingbg1.jpg, loadingbg2.jpg and so on from
        // StreamingAssets until one fails, adding each as a texture named loadingbg, loadingbg1
        // and so on.
        int n = 0;
        bool isExist = true;
        while (isExist)
        {
            // Puts the index before the extension; index 0 keeps the plain name.
            string sName = bgName.Replace(".jpg", n + ".jpg").Replace(".png", n + ".png");
            if (n == 0)
            {
                sName = bgName;
            }
            string sfile = string.Format("{0}/{1}", Application.streamingAssetsPath, sName);
            WWW www = new WWW(sfile);
            yield return www;
            if (www != null && string.IsNullOrEmpty(www.error))
            {

                if (www.texture == null)
                {
                    Debug.LogError(" loadNewBGTexture bgTexture = null");
                }
                else
                {
                    Texture2D texture = www.texture;
                    // Drops the four-character extension such as ".jpg".
                    texture.name = bgName.Substring(0, bgName.Length - 4);
                    if (n > 0)
                    {
                        texture.name = texture.name + n;
                    }
                    listBG.Add(texture);
                    if (www.isDone) www.Dispose();
                    n++;
                }
            }
            else
            {
                www.Dispose();
                isExist = false;
            }
        }
    }

    /// <summary>
    /// Synchronous variant that reads one image file whole; not called within this class.
    /// </summary>
    void LoadBGByIO(string bgName, List<Texture2D> listBG)
    {
        System.IO.FileStream fs = new System.IO.FileStream(Application.streamingAssetsPath + "/" + bgName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
        fs.Seek(0, System.IO.SeekOrigin.Begin);
        byte[] bytes = new byte[fs.Length];
        fs.Read(bytes, 0, (int)fs.Length);
        fs.Close();
        fs.Dispose();
        fs = null;

        // Only a starting size: LoadImage resizes the texture to the image's own dimensions.
        int width = 1280;
        int height = 720;
        Texture2D texture2d = new Texture2D(width, height);
        texture2d.LoadImage(bytes);
        texture2d.name = bgName.Substring(0, bgName.Length - 4);
        listBG.Add(texture2d);
    }

    public void OnApplicationQuit()
    {
        Core.Threader.Clear();
    }
}
