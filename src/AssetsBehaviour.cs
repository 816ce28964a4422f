/*
 * Runs the startup resource-update flow. Init takes the VersionMgr and AssetMgr singletons, shows
 * a loading panel and starts vm.StartUpdate with callbacks for completion, progress, state,
 * errors, the update-check result and app-level updates. These callbacks update the panel's text
 * and slider. Before a large download off wifi they ask the user through Confirm, and they report
 * download timing to LogHelp. When a recheck finds new resources, Step clears the game, loads the
 * "Loading" scene and then restarts the update, on two consecutive calls. Step must be called
 * repeatedly from outside, since it also advances vm, am and Resourcer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Core;
using Core.Utilities;
using System.Collections;

public class AssetsBehaviour
{
    public static readonly AssetsBehaviour instance = new AssetsBehaviour();
    /// <summary>
    /// Panel depths used by Alert and Confirm: isupdate true selects alertDepth, false selects
    /// alertDepth2.
    /// </summary>
    public static int alertDepth = 110;
    public static int alertDepth2 = 51;

    private LoadingPanel _loadPanel;

    private VersionMgr vm;
    private AssetMgr am;
    /// <summary>
    /// unitName, unit and sizeFormat turn byte counts into display text. SetLoadingTotal sets them,
    /// and Progress overwrites them in the obb state.
    /// </summary>
    private string unitName;
    private float unit;
    private string sizeFormat;
    /// <summary>
    /// Set by RecheckUpdate and cleared by ClearGame. While set, CheckedUpdate returns to the
    /// caller or restarts the game instead of preloading or downloading.
    /// </summary>
    private bool reUpdate;
    private Action reCheckCB;
    /// <summary>
    /// CheckedUpdate sets this to 2. Each Step decrements it: at 1 it runs ClearGame, at 0 it runs
    /// ReStartGame, and the normal per-step work is skipped on both calls.
    /// </summary>
    private int restartCountdown;
    /// <summary>
    /// Non-zero only after UpdateSources starts a download. State then reports the elapsed time on
    /// done or error, and Complete resets it to 0.
    /// </summary>
    private long startUpdateTime;
    private bool useUpdate = true;
    /// <summary>
    /// Stops fonts from being instantiated twice. Clear resets it so a restarted update creates
    /// them again.
    /// </summary>
    private bool initFont;

    private VersionMgr.UpdateState currentState = VersionMgr.UpdateState.none;
    private string state = string.Empty;
    /// <summary>
    /// While non-null, Step calls GetAppUrl on every call until the request finishes.
    /// </summary>
    private WWW _www;

    /// <summary>
    /// With useUpdate false the update still starts, but fonts are skipped, false is passed to
    /// vm.StartUpdate, and RecheckUpdate returns at once.
    /// </summary>
    public void Init(bool useUpdate)
    {
		Debug.LogWarning("AssetsBehaviour Init");
        this.useUpdate = useUpdate;
        vm = VersionMgr.instance;
        am = AssetMgr.instance;
        // Both managers are initialised before LogHelp asks vm for the version and before the
        // update starts.
        vm.Init();
        am.Init();

		//SDK配置數據
		if(LogHelp.instance)
        {
			LogHelp.instance.SetAppVer(vm.GetShowVersion());
			LogHelp.instance.ActiveGameHttpRequest();
		}

        StartUpdate();
    }

    private void StartUpdate()
    {
		Debug.LogWarning("StartUpdate");
        OnDecodeFont();
        // Callback order is completion, progress, state, error, the update-check result
        // (CheckedUpdate) and the app-update request (AppUpdate).
        vm.StartUpdate(Complete, Progress, State, Error, useUpdate, CheckedUpdate, AppUpdate);
    }

    private void OnDecodeFont()
    {
		Debug.LogWarning("OnDecodeFont");
        // Fonts load only when updating and only once per initFont cycle. Prefabs that fail to
        // load are skipped.
        if(useUpdate && !initFont)
        {
            initFont = true;
            foreach(var font in GameConfig.instance.GetFonts())
            {
                GameObject go = am.GetAsset<GameObject>("Font/" + font, AssetType.font, false);
                if(go)
                    GameObject.Instantiate(go);
            }
        }
        // CreateLoadPanel does nothing if a panel already exists, so calling it on every restart
        // is harmless.
        CreateLoadPanel();
    }

    /// <summary>
    /// Runs cb at once when updates are off. Otherwise it stores cb for CheckedUpdate, which calls
    /// it if nothing new is found or restarts the game if resources changed.
    /// </summary>
    public void RecheckUpdate(Action cb)
    {
        if(!useUpdate)
        {
            if(cb != null)
                cb();
            return;
        }

        CreateLoadPanel();
        reUpdate = true;
        reCheckCB = cb;
		Debug.LogWarning("RecheckUpdate ");
        vm.StartUpdate(Complete, Progress, State, Error, true, CheckedUpdate, AppUpdate);
    }

    private void AppUpdate(bool force)
    {
        // force only chooses the message. In both cases OK opens the update URL and quits, and
        // cancel quits.
        string msg = force ? GameConfig.instance.GetLanguageById(LanguageId.NeedUpdate) : GameConfig.instance.GetLanguageById(LanguageId.AskUpdate);
        Confirm(GameConfig.instance.GetLanguageById(LanguageId.Notice), msg, string.Empty, OpenAppUpdateURL, Application.Quit, true);
    }

    private void OpenAppUpdateURL()
    {
        Application.OpenURL(vm.appUpdateURL);
        Application.Quit();
    }

    /// <summary>
    /// Returns early until the request finishes, then disposes it and sets it to null so Step stops
    /// polling.
    /// </summary>
    void GetAppUrl()
    {
        if(!_www.isDone)
        {
            return;
        }

        string error = _www.error;
        string text = _www.text;
        _www.Dispose();
        _www = null;

        if(error != null)
        {
            Logger.LogError("GetAppUrl.error:" + vm.appUpdateURL + ":" + error);
            string msg = GameConfig.instance.GetLanguageById(LanguageId.Reconnet);
            Alert(GameConfig.instance.GetLanguageById(LanguageId.Notice), msg, OpenAppUpdateURL, true);
            // The alert is shown, but the application quits straight after, without waiting for
            // its button.
            Application.Quit();
            return;
        }

        string channelName = LogHelp.instance.channel_id.ToString();

        // The response holds one entry per line. The first line that starts with the channel id is
        // chosen, and the URL is everything after its first '='. For example, channel 12 and the
        // line "12=abc" give "abc". A line without '=' gives the whole line, because IndexOf
        // returns -1.
        string[] urls = text.Split('\n');

        string url = null;
        for(int i = 0; i < urls.Length; i++)
        {
            string info = urls[i];
            if(info.IndexOf(channelName) == 0)
            {
                url = info.Substring(info.IndexOf('=') + 1);
                break;
            }
        }
		Debug.LogWarning(url + "___" + channelName);

        if(url != null)
            SDKHelper.instance.UpdateApp(url);
        // Quits whether or not a URL was found.
        Application.Quit();
    }

    public string GetClientVersion()
    {
        if(vm != null)
            return vm.GetShowVersion();
        // Before Init has run there is no VersionMgr, so a placeholder is returned.
        return "--";
    }

    private void CreateLoadPanel()
    {
		Debug.LogWarning("CreateLoadPanel()");

        if(!_loadPanel)
        {
            GameObject load = SplashPanelHelper.GetUI("MAIN/UI_LoadPanel");
            _loadPanel = load.GetComponent<LoadingPanel>();
            _loadPanel.isNormalLoader = false;
            // The background texture loads asynchronously on the Engine coroutine runner, after
            // the panel is already visible.
            Engine.instance.StartCoroutine(loadNewBGTexture(_loadPanel, "loginBg.jpg"));
        }
    }

    /// <summary>
    /// Reads a file from streaming assets. The texture's name is the file name minus its last four
    /// characters, so "loginBg.jpg" becomes "loginBg". The texture is stored in
    /// GameConfig.listLoginBG and, when a panel is given, shown as its background.
    /// </summary>
    IEnumerator loadNewBGTexture(LoadingPanel panel, string bgName)
    {
        String sfile = Application.streamingAssetsPath + "/" + bgName;   //IO路径
        WWW www = new WWW(sfile);
        yield return www;

        if(www != null && string.IsNullOrEmpty(www.error))
        {
            if(www.texture == null)
            {
                Debug.LogError(" loadNewBGTexture bgTexture = null");
                www.Dispose();
                yield break;
            }

            Texture2D texture = www.texture;
            texture.name = bgName.Substring(0, bgName.Length - 4);
            GameConfig.instance.listLoginBG.Add(texture);
            if(panel != null)
                panel.bg.mainTexture = texture;
            if(www.isDone)
                www.Dispose();
            yield break;
        }
        else
        {

            Debug.LogError("loadNewBGTexture ERROR" + www.error);
            www.Dispose();
            yield break;
        }
    }

    private void DestroyLoadPanel()
    {
        if(_loadPanel)
        {
            GameObject.Destroy(_loadPanel.gameObject);
            // Also releases the panel's prefab asset, so the next CreateLoadPanel loads it again.
            am.UnLoadAsset("MAIN/UI_LoadPanel", true, 1);
            _loadPanel = null;
        }
    }

    private void CheckedUpdate(bool hasUpdate)
    {
        // Cleared first so a stale countdown cannot fire after a fresh check.
        restartCountdown = 0;
        if(!hasUpdate)
        {
            // On a first run with nothing to update, loading goes straight to preload. On a
            // recheck the panel is removed and the stored callback runs once.
            if(!reUpdate)
            {
                vm.LoadPreload();
            }
            else
            {
                DestroyLoadPanel();
                if(reCheckCB != null)
                {
                    reCheckCB();
                    reCheckCB = null;
                }
            }
            return;
        }

        if(reUpdate)
        {
            Scene.instance.ClearCamera();
            // Starts the two-step restart that Step carries out.
            restartCountdown = 2;
            return;
        }

        long total = vm.GetUpdateTotal();
        SetLoadingTotal(total);
        // Integer division: the prompt is skipped below 500 KB (for example, 511999 bytes gives
        // 499) or on wifi, and the download starts.
        if((total / 1024L < 500L) || Util.IsWifi)
        {
            UpdateSources();
            return;
        }
        // Otherwise the user sees the size in the units SetLoadingTotal chose. Accepting
        // downloads, and cancelling quits.
        Confirm(GameConfig.instance.GetLanguageById(LanguageId.Notice),
                GameConfig.instance.GetLanguageById(LanguageId.OldVersionNeedUpdate) + (total / unit).ToString(sizeFormat) + unitName,
                GameConfig.instance.GetLanguageById(LanguageId.SuggestDownload),
                () => UpdateSources(),
                () => Application.Quit(), true);

    }

    private void UpdateSources()
    { //保存开始下载时间
        // Stored divided by 1000, the same scale State uses for end times, so the reported
        // duration is their difference. Status 0 marks the start, 1 done and -1 error.
        startUpdateTime = Util.GetTime() / 1000L;
        LogHelp.instance.UpdateVersionHttpRequest(startUpdateTime, 0, 0);

        vm.UpdateNextVersion();
    }

    /// <summary>
    /// The panel is destroyed before the scene change, then engine, asset and thread state are
    /// cleared. reUpdate is reset so the following update behaves like a first start.
    /// </summary>
    private void ClearGame()
    {
        DestroyLoadPanel();
        Application.LoadLevel("Loading");
        Clear();

        reUpdate = false;
    }

    private void ReStartGame()
    {
        Scene.instance.RevertCamera();
        StartUpdate();
    }

    /// <summary>
    /// Under 500 bytes, sizes are shown in KB with the default format. Otherwise they are in MB,
    /// with two decimals below 10 MB and one above. For example, 5242880 bytes gives unit 1048576,
    /// F2, "5.00MB".
    /// </summary>
    private void SetLoadingTotal(long val)
    {
        if(val < 500L)
        {
            unitName = "KB";
            unit = 1024f;
            sizeFormat = string.Empty;
        }
        else
        {
            unit = 1024f * 1024f;

            if(val < 10f * unit)
            {
                sizeFormat = "F2";
            }
            else
            {
                sizeFormat = "F1";
            }

            unitName = "MB";
        }
    }

    /// <summary>
    /// The state is stored for Progress, which formats its text by the current state.
    /// </summary>
    private void State(VersionMgr.UpdateState s)
    {
        currentState = s;

        switch(currentState)
        {
            case VersionMgr.UpdateState.check:
                state = GameConfig.instance.GetLanguageById(LanguageId.CheckUpdate);
                break;
            case VersionMgr.UpdateState.load:
                state = GameConfig.instance.GetLanguageById(LanguageId.CheckDownload);
                break;
            case VersionMgr.UpdateState.code:
                state = GameConfig.instance.GetLanguageById(LanguageId.CheckRealease);
                break;
            case VersionMgr.UpdateState.deCodeApp:
                state = GameConfig.instance.GetLanguageById(LanguageId.CheckApkRealeas);
                break;
            case VersionMgr.UpdateState.preload:
                state = GameConfig.instance.GetLanguageById(LanguageId.LoadAssetToMembery);
                break;
            case VersionMgr.UpdateState.done:
                state = GameConfig.instance.GetLanguageById(LanguageId.UpdateFinish);
				if(LogHelp.instance){
					LogHelp.instance.SetAppVer(vm.GetShowVersion());
				}
                // Only reported when UpdateSources started a download in this run.
                if(startUpdateTime > 0L)
                {
                    long endT = Util.GetTime() / 1000L;
                    LogHelp.instance.UpdateVersionHttpRequest(startUpdateTime, 1, (int)(endT - startUpdateTime));
                }
                break;
            case VersionMgr.UpdateState.error:
                state = GameConfig.instance.GetLanguageById(LanguageId.Error);
                if(startUpdateTime > 0L)
                {
                    long endT = Util.GetTime() / 1000L;
                    LogHelp.instance.UpdateVersionHttpRequest(startUpdateTime, -1, (int)(endT - startUpdateTime));
				}
                break;
            case VersionMgr.UpdateState.obb:
                // These two states use literal text instead of the language table.
                state = "下載遊戲數據包中，請等待   ";
                break;
            case VersionMgr.UpdateState.obbUpZip:
                state = "解壓遊戲數據包中，請不要退出遊戲    ";
                break;
        }
        Logger.LogWarning("VersionBehaviour:state=" + state);
        if(_loadPanel)
        {
            _loadPanel.SetLoading(state);
            // The panel shows the current and the target version alongside the state text.
            _loadPanel.SetVersion(vm.GetShowVersion(), vm.GetShowNewVersion());
        }
    }

    private void Progress(long cur, long total)
    {
        // A zero total is ignored, which avoids dividing by zero for both the slider and the text.
        if(total == 0L)
        {
            return;
        }

        if(_loadPanel)
        {
            _loadPanel.SetSliderValue((float)cur / (float)total);
        }

        string progress = string.Empty;
        switch(currentState)
        {
            case VersionMgr.UpdateState.load:
                // Download and code states show byte counts in the chosen unit. Preload and
                // app-decode states show raw counts.
                progress = string.Format("{0}{1}/{2}{3}", state, (cur / unit).ToString(sizeFormat), (total / unit).ToString(sizeFormat), unitName);
                break;
            case VersionMgr.UpdateState.code:
                progress = string.Format("{0}{1}/{2}{3}", state, (cur / unit).ToString(sizeFormat), (total / unit).ToString(sizeFormat), unitName);
                break;
            case VersionMgr.UpdateState.preload:
                progress = string.Format("{0}{1}/{2}", state, cur, total);
                break;
            case VersionMgr.UpdateState.deCodeApp:
                progress = string.Format("{0}{1}/{2}", state, cur, total);
                break;

            case VersionMgr.UpdateState.obb:
                // Forces MB with one decimal whatever SetLoadingTotal chose. For example, cur
                // 1572864 and total 3145728 give "1.5/3.0MB".
                unit = 1024f * 1024f;
                 sizeFormat = "F1";
                unitName = "MB";
                progress = string.Format("{0}{1}/{2}{3}", state, (cur / unit).ToString(sizeFormat), (total / unit).ToString(sizeFormat), unitName);
                break;
            
            case VersionMgr.UpdateState.obbUpZip:
                progress = "解壓遊戲數據包中，請不要退出遊戲    ";
                break;
            // Other states leave the text empty, which clears the panel's label.
            default:
                break;
        }
        if(_loadPanel)
        {
            _loadPanel.SetLoading(progress);
        }
    }

    private void Error(VersionMgr.ErrorType type, string error)
    {
        Logger.LogError("VersionBehaviour.error:" + error);
        // Network errors show the reconnect text and other errors pass through the raw message.
        // Any remaining type shows the not-enough text.
        string info = type == VersionMgr.ErrorType.net ? GameConfig.instance.GetLanguageById(LanguageId.Reconnet) : GameConfig.instance.GetLanguageById(LanguageId.NotEnough);
        if(type == VersionMgr.ErrorType.other)
        {
            info = error;
        }

        // OK restarts the whole update through StartUpdate, and cancel, relabelled as exit, quits.
        Confirm(GameConfig.instance.GetLanguageById(LanguageId.Notice), info, string.Empty, StartUpdate, Application.Quit, true, null, GameConfig.instance.GetLanguageById(LanguageId.ExitGame));
    }

    private void Complete()
    {
		Debug.LogWarning("Complete ");
        DestroyLoadPanel();
        // The panel is removed before the engine starts up. Clearing startUpdateTime stops later
        // done or error states from reporting this download again.
        Engine.instance.StartUp();
        startUpdateTime = 0L;
    }

    /// <summary>
    /// Hold the latest Alert and Confirm dialogs so that a new one replaces the old.
    /// </summary>
    static GameObject alertGo;
    static GameObject confirmGo;

    /// <summary>
    /// Replaces any existing alert. Five taps on the title open the engine's log panel, and the
    /// counter is per dialog and restarts after each opening. OK destroys the dialog and then runs
    /// onOk.
    /// </summary>
    public static void Alert(string title, string msg, Action onOk, bool isupdate)
    {
        if(alertGo)
            GameObject.Destroy(alertGo);
        GameObject go = Resourcer.Get("MAIN", "UI_LoadConfirmPanel", Scene.instance.uiLayer2D);
        go.transform.Find("trsContent/txt_title").GetComponent<UILabel>().text = title;
        go.transform.Find("trsContent/txt_label").GetComponent<UILabel>().text = msg;
        go.GetComponent<UIPanel>().depth = isupdate ? alertDepth : alertDepth2;
        int titleTaps = 0;
        go.transform.Find("trsContent/txt_title").GetComponent<UIButton>().onClick.Add(new EventDelegate(() =>
        {
            titleTaps++;
            if(titleTaps == 5)
            {
                Engine.instance.ShowLogPanel();
                titleTaps = 0;
            }
        }));

        go.transform.Find("trsContent/btn_ok").GetComponent<UIButton>().onClick.Add(new EventDelegate(() =>
        {
            GameObject.Destroy(go);
            if(onOk != null)
                onOk();
        }));
        alertGo = go;
    }

    /// <summary>
    /// Only one confirm dialog exists at a time. Each button destroys the dialog and then runs its
    /// own action. A null okTxt or cancelTxt keeps the prefab's label.
    /// </summary>
    public static void Confirm(string title, string msg, string msg2, Action onOk, Action onCancel, bool isupdate, string okTxt = null, string cancelTxt = null)
    {
        if(confirmGo)
            GameObject.Destroy(confirmGo);
        GameObject go = Resourcer.Get("MAIN", "UI_LoadConfirmPanel2", Scene.instance.uiLayer2D);
        go.transform.Find("trsContent/txt_title").GetComponent<UILabel>().text = title;
        go.transform.Find("trsContent/txt_label").GetComponent<UILabel>().text = msg;
        go.transform.Find("trsContent/txt_label2").GetComponent<UILabel>().text = msg2;
        if(okTxt != null)
            go.transform.Find("trsContent/btn_ok/Label").GetComponent<UILabel>().text = okTxt;
        if(cancelTxt != null)
            go.transform.Find("trsContent/btn_cancel/Label").GetComponent<UILabel>().text = cancelTxt;
        // The same depth rule as Alert, so update dialogs sit above ordinary ones.
        go.GetComponent<UIPanel>().depth = isupdate ? alertDepth : (alertDepth2);
        go.transform.Find("trsContent/btn_ok").GetComponent<UIButton>().onClick.Add(new EventDelegate(() =>
        {
            GameObject.Destroy(go);
            if(onOk != null)
                onOk();
        }));

        go.transform.Find("trsContent/btn_cancel").GetComponent<UIButton>().onClick.Add(new EventDelegate(() =>
        {
            GameObject.Destroy(go);
            if(onCancel != null)
                onCancel();
        }));
        confirmGo = go;
    }

    /// <summary>
    /// Pass-throughs to VersionMgr, which need Init to have run first.
    /// </summary>
    public bool AppSplitLoaded()
    {
        return vm.AppSplitLoaded();
    }
    public void AppSplitLoad(Action onComplete, Action<int, int> onProcess, Action<int> onState, Action<int, string> onError, int readSleep)
    {
    }
    public void AppSplitLoadPuase(bool val)
    {
    }
    public bool InAppSource(string path)
    {
        return vm.InAppSource(path);
    }

    /// <summary>
    /// Each call first polls the app-URL request. During a restart countdown it does only the
    /// countdown. Otherwise it advances the version manager, the asset manager and the resource
    /// loader, in that order.
    /// </summary>
    public void Step()
    {
        if(_www != null)
        {
            GetAppUrl();
        }

        if(restartCountdown > 0)
        {
            restartCountdown--;
            if(restartCountdown == 1)
                ClearGame();
            else if(restartCountdown == 0)
                ReStartGame();
            return;
        }

        vm.Step();
        am.Step();
        Resourcer.Step();
    }

    /// <summary>
    /// Resets initFont as well, so the next StartUpdate instantiates fonts again.
    /// </summary>
    private void Clear()
    {
        Engine.instance.ClearGame(0);
        am.Clear();
        Threader.Clear();
        initFont = false;
    }

    /// <summary>
    /// Uses the same teardown as a restart.
    /// </summary>
    public void OnApplicationQuit()
    {
        Clear();
    }


}
