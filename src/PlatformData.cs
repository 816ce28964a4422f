/*
 * Holds the build-time platform configurations: a static table of PlatformData entries. Each entry
 * bundles server roots, package identity and feature switches for one build target. SDKFactory
 * looks entries up by id to decide which SDK helper to attach, and LogHelp appends request paths
 * to an entry's host. Fields an entry leaves out keep the defaults declared in PlatformData.
 */
using System;
using UnityEngine;

#region PlatformDataAll

public class PlatformDataAll
{
    /// <summary>
    /// Lookups by id return the first matching entry, so order decides the result if two entries
    /// share an id.
    /// </summary>
    public static PlatformData[] all = new PlatformData[]
    { 
        new PlatformData () 
        {
            // This entry sets no id, platform or version type, so those keep their enum defaults.
            channelId = 803,
        host = "http://mmoalpha.studio.example:8080/",            //API入口
        versionUrl = "ftp://mmoalpha.studio.example/mmov5/",        //更新
        webUrl = "ftp://mmoalpha.studio.example/mmov5/",            //研发资源
        newVerUrl = "ftp://mmoalpha.studio.example/mmov5/",        //新版资源      
        productName = "少年修仙传",
        bundleIdentifier = "com.example.eternal.Test",
        apkName = "Test",
        iconPath = "Assets/App/icon6.png",
        splashPath = "Assets/App/af.jpg",
            language = Language.ZH_CN, 
        },

        new PlatformData
        {
            id = PlatformDataEnum.AndroidKLJ,
            platformId = PlatformId.SF,
            versionType = VersionType.release,
            channelId = 100,
            errorLogUrl = "http://127.0.0.1",

            host = "http://mmoalpha.studio.example:8080/",            //API入口
            versionUrl = "http://mmoalpha.studio.example/mmov5/",        //更新
            webUrl = "http://mmoalpha.studio.example/mmov5/",            //研发资源

            newVerUrl = "http://mmoalpha.studio.example/mmov5/",        //新版资源
            bundleIdentifier = "com.example.eternal.alpha",
            productName = "少年修仙传ALPHA",
			apkName = "klj_alpha",
            language = Language.ZH_CN, 
			useSdk = true, 
        },

        new PlatformData
        {
            id = PlatformDataEnum.IosKLJ,
            platformId = PlatformId.SF,
            versionType = VersionType.release,
            channelId = 1,
            errorLogUrl = "http://127.0.0.1",

            host = "http://master.partner.example:8080/",            //API入口
            versionUrl = "http://update-alpha.partner.example/mmov4/",        //更新
            webUrl = "http://update-alpha.partner.example/mmov4/",            //研发资源


            newVerUrl = "http://update-alpha.partner.example/mmov4/",        //新版资源
            bundleIdentifier = "com.partner.klj.alpha",
            productName = "昆仑诀",
            language = Language.ZH_CN,
			useSdk = true, 
			apkName = "IosSdk",
			useVoice = true,//语音
        },
    };
}
#endregion

[Serializable]
public class PlatformData
{
    public PlatformDataEnum id;
    public PlatformId platformId;
    public VersionType versionType;

    #region CUSTOM

    /// <summary>
    /// The API root. Callers append paths such as log/update to it directly, so it must end with a
    /// slash.
    /// </summary>
    public string host;
    public string webUrl;
    public string versionUrl;
    /// <summary>
    /// Channel number read by LogHelp in Awake and sent with each log request.
    /// </summary>
    public int channelId;

    /// <summary>
    /// For the Android target, true selects the Java-backed SDK helper over the plain parent.
    /// </summary>
    public bool useSdk;
    public bool preloadAppSplit;
    public bool useVoice;
    #endregion

    #region LBB
    public Language language = Language.ZH_CN;
    public string errorLogUrl = "http://127.0.0.1";
    public string productName = "魔天记3D";
    public string apkName = "mtj3D";
    public string bundleIdentifier = "com.game.mmo";
    public string webUrlSuffix = string.Empty;  //资源包后缀
    public string appFileName = "appFiles"; //保存整个包的文件名
    public string iconPath = "Assets/App/icon6.png";
    public string splashPath = "Assets/App/af.jpg";
    #endregion

    #region KLJ
    /// <summary>
    /// Empty unless an entry sets it.
    /// </summary>
    public string newVerUrl = string.Empty; //新的ftp资源更新路径

    #endregion
}

/// <summary>
/// A plain key/value pair, serializable like PlatformData.
/// </summary>
[Serializable]
public class PlatformDataOther
{
    public string key;
    public string value;
}
