using UnityEngine;
using System.Collections;
using System.Security.Cryptography;

public class SplashLocalize
{
    public string language;
    public string loadingConfigError;
    public string loadingBundleError;
    public string[] tips;
}

public class SplashPanel : MonoBehaviour
{
    public float fadeInOutTime = 1.0f;
    public float waitTime = 2.0f;

    public string GUI_ALERT = "GUI_ALERT_OK";
    public string SPLASH_LOCALIZE = "splash_localize";

    public const string BUNDLE_CONFIG_VERSION = "bundle_config_version";
    public const float BUNDLE_PROGRESS_DELAY = 1.0f;

    public string loadingConfigError_cn = "加載配置失敗，請點擊確定重試！";
    public string loadingBundleError_cn = "更新資源失敗，請點擊確定重試！";

    public string loadingConfigError_en = "Config Load Fail, Please Try Again!";
    public string loadingBundleError_en = "Resource Update Fail, Please Try Again!";

    private Material _material;
    private GameObject _alertPanel;

    private SplashLocalize _localize;

    void Awake()
    {
        _material = new Material("Shader \"Plane/No zTest\" { SubShader { Pass { Blend SrcAlpha OneMinusSrcAlpha ZWrite Off Cull Off Fog { Mode Off } BindChannels { Bind \"Color\",color } } } }");
        _localize = new SplashLocalize();
        _localize.loadingConfigError = loadingConfigError_cn;
        _localize.loadingBundleError = loadingBundleError_cn;
    }

    void Start()
    {
        Core.AssetMgr.useUpdate = !GameConfig.instance.useLocalAssets;
        AssetsBehaviour.instance.Init(!GameConfig.instance.useLocalAssets);
    }

    private string[] _tips { get { return _localize.tips; } }
    private string _loadingConfigError { get { return _localize.loadingConfigError; } }
    private string _loadingBundleError { get { return _localize.loadingBundleError; } }

    private void _OnConfigError()
    {
        _alertPanel = SplashPanelHelper.GetUI( GUI_ALERT );
        UIPanel uipanel = _alertPanel.GetComponent<UIPanel>();
        uipanel.depth = 10;

        SplashPanelHelper.GetChildByName<UILabel>( _alertPanel, "txtContent" ).text = _loadingConfigError;
        UIButton btnOK = SplashPanelHelper.GetChildByName<UIButton>( _alertPanel, "btnOK" );
        UIEventListener.Get(btnOK.gameObject).onClick += _OnClickConfigErrorBtnOK;
    }

    private void _OnClickConfigErrorBtnOK( GameObject go )
    {
        UIEventListener.Get(go).onClick -= _OnClickConfigErrorBtnOK;

        SplashPanelHelper.DestroyUI( _alertPanel );
        _alertPanel = null;

        VersionManager.instance.LoadVersion( _OnConfigComplete, _OnConfigError );
    }

    private void _OnConfigComplete()
    {
        VersionBundle[] bundles = System.Array.FindAll( VersionManager.instance.shouldLoadBundles, (it) =>
        {
            return it.level <= 0;
        } );

        if ( bundles.Length > 0 )
        {
            BundleManager.instance.Loads( new System.Collections.Generic.List<VersionBundle>( bundles ), _OnBundleComplete, _OnBundleError );
        }
        else
        {
            _OnBundleComplete();
        }
    }

    private void _OnBundleError()
    {
        _alertPanel = SplashPanelHelper.GetUI( "GUI_ALERT_OK" );
        UIPanel uipanel = _alertPanel.GetComponent<UIPanel>();
        uipanel.depth = 10;

        SplashPanelHelper.GetChildByName<UILabel>( _alertPanel, "txtContent" ).text = _loadingBundleError;
        UIButton btnOK = SplashPanelHelper.GetChildByName<UIButton>( _alertPanel, "btnOK" );
        UIEventListener.Get(btnOK.gameObject).onClick += _OnClickBundleErrorBtnOK;
    }

    private void _OnClickBundleErrorBtnOK( GameObject go )
    {
        UIEventListener.Get(go).onClick -= _OnClickBundleErrorBtnOK;

        SplashPanelHelper.DestroyUI( _alertPanel );
        _alertPanel = null;

        _OnConfigComplete();
    }


    private void _OnBundleComplete()
    {
#if !NO_LOG
        Debug.Log( "Bundle Load Complete!" );
#endif
    }

    private IEnumerator _Fade()
    {
        yield return StartCoroutine( _FadeIn() );
        yield return new WaitForSeconds( waitTime );
        yield return StartCoroutine( _FadeOut() );

        AssetsBehaviour.instance.Init(!GameConfig.instance.useLocalAssets);
    }

    void Update()
    {
        AssetsBehaviour.instance.Step();
    }

    void OnApplicationQuit()
    {
        AssetsBehaviour.instance.OnApplicationQuit();
    }

    private bool _IsAllLoaded()
    {
        System.Collections.Generic.IDictionary<string, IBundleLoader> loaders = BundleManager.instance.GetAllBundleLoader();
        foreach ( IBundleLoader loader in loaders.Values )
        {
            if ( !loader.isLoadComplete )
            {
                return false;
            }
        }
        return true;
    }

    private float _GetProgress()
    {
        System.Collections.Generic.IDictionary<string, IBundleLoader> loaders = BundleManager.instance.GetAllBundleLoader();
        uint allSize = 0;
        float allWeight = 0;
        foreach ( IBundleLoader loader in loaders.Values )
        {
            allSize += loader.versionBundle.size;
            allWeight += loader.versionBundle.size * loader.GetProgress();
        }
        return allSize > 0 ? allWeight / allSize : 0;
    }

    private IEnumerator _FadeIn()
    {
        float t = 1.0f;
        while ( t > 0.0f )
        {
            yield return new WaitForEndOfFrame();
            t = Mathf.Clamp01( t - Time.deltaTime / fadeInOutTime );
            _DrawQuad( Color.black, t );
        }
    }

    private IEnumerator _FadeOut()
    {
        float t = 0.0f;
        while ( t < 1.0f )
        {
            yield return new WaitForEndOfFrame();
            t = Mathf.Clamp01( t + Time.deltaTime / fadeInOutTime );
            _DrawQuad( Color.black, t );
        }
    }

    private void _DrawQuad( Color aColor, float aAlpha )
    {
        aColor.a = aAlpha;
        _material.SetPass( 0 );
        GL.Color( aColor );
        GL.PushMatrix();
        GL.LoadOrtho();
        GL.Begin( GL.QUADS );
        GL.Vertex3( 0, 0, -1 );
        GL.Vertex3( 0, 1, -1 );
        GL.Vertex3( 1, 1, -1 );
        GL.Vertex3( 1, 0, -1 );
        GL.End();
        GL.PopMatrix();
    }

    private void _ScaleForScreen( UITexture tex )
    {
        Vector3 scale = Vector3.one;
        //横向还是纵向拉
        if ( AspectUtility.screenHeight * tex.width > AspectUtility.screenWidth * tex.height )
        {
            scale *= GameConfig.instance.uiSize.y / tex.height;
        }
        else
        {
            scale *= GameConfig.instance.uiSize.x / tex.width;
        }
        tex.transform.localScale = scale;
    }
}
