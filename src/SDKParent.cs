/*
 * Base platform SDK component with default behavior for builds without a native SDK: login fails,
 * payment succeeds at once, and device readings report -1 or placeholders. Subclasses override
 * what their platform supports. Start hands this object's name to Init so native callbacks can
 * find it, and messages are forwarded to SDKHelper.
 */
using LuaInterface;
using System;
using UnityEngine;

public class SDKParent : MonoBehaviour
{
    public const string MSG_LOGIN_SUCCESS = "loginSuccess";
    public const string MSG_LOGIN_FAIL = "loginFail";
    public const string MSG_PAY_SUCCESS = "paySuccess";
    public const string MSG_PAY_FAIL = "payFail";
    public const string MSG_BIND_SUCCESS = "bindSuccess";
    public const string MSG_GET_DEVEICES_INFO_FINISH = "MSG_GET_DEVEICES_INFO_FINISH";
    
    protected virtual void Awake()
    {
        // Keeps the SDK object alive across scene loads.
        DontDestroyOnLoad(this);
    }

    protected virtual void Start()
    {
        _InitPlatform();
    }

    public virtual void Init(string callBackObjectName) {}

    public void _InitPlatform()
    {
        // The game object name is what the native side addresses when it sends messages back.
        Init(gameObject.name);
    }

    public virtual void ShowLoginView() { }
    public virtual void AutoLogin()
    {
        // Without an SDK, auto login reports failure right away.
        SDKHelper.instance.LoginFail();
    }
    public virtual void AutoLoginSpecial1() { }
    public virtual void AutoLoginSpecial2() { }
    public virtual void DoExit() { }
    public virtual void LoginOut() { }

    protected void _OnMessage(string message)
    {
        SDKHelper.instance.OnMessage(message);
    }

    public virtual void LogOutCallback() { }

    public virtual string GetSDKVersionCode() { return string.Empty; }
    public virtual string GetSDKToken() { return string.Empty; }
    public virtual string GetUserId() { return string.Empty; }
    public virtual string GetUserName() { return string.Empty; }

    public virtual int IsSupportSwitchLogin()
    {
        return 1;
    }

    public virtual void SubmitExtraData(string data, int type) { }

    public virtual void GetExitPanel()
    {
        // The showExitPanel flag makes repeated calls load the panel only once.
        if (!SDKHelper.showExitPanel)
        {
            SDKHelper.showExitPanel = true;
            Core.Utilities.Resourcer.Get("MAIN", "UI_ExitPanel", Scene.instance.uiLayer2D);
        }
    }

    public virtual void Pay(string payData)
    {
        // Without an SDK, every payment is reported as successful immediately.
        SDKHelper.instance.OnMessage(MSG_PAY_SUCCESS);
    }

    public virtual void SwitchAccount()
    {
        SDKHelper.instance.OnMessage("onSwitchAccount");
    }

    public virtual void UpdateApp(string url)
    {
        Application.OpenURL(url);
    }

    public virtual string GetSdkUserName()
    {
        return string.Empty;
    }

    public virtual string GetGameStr()
    {
        return string.Empty;
    }

    public virtual float GetBatteryLevel()
    {
        return -1;
    }

    public virtual float GetSignalStrength()
    {
        return -1;
    }

    public virtual string GetCpuInfo()
    {
        return "--";
    }

    public virtual void OnSignalStrengthsChanged(string s){}

    public virtual void InitCharge(LuaTable table)
    {

    }
    public virtual void PaySuccess(string data)
    {

    }
    public virtual void PayFaild(string data)
    {
        // Only the failure callback set by SetCallBackP is used here; nothing happens if none was
        // set.
        if (_faildCallBack != null)
        {
            _faildCallBack.Invoke(data);
        }
    }

    protected Action<string> _successCallBack;
    protected Action<string> _faildCallBack;
    /// <summary>
    /// Both callbacks are replaced together, and passing null clears either one.
    /// </summary>
    public void SetCallBackP(Action<string> callBack, Action<string> callBack1)
    {
        _successCallBack = callBack;
        _faildCallBack = callBack1;
    }

    public virtual int ChangeStoreIdToGameId(string storeId)
    {
        return -1;
    }

    protected struct PayConfig
    {
        public int gameId;
        public string storeId;
        public int price;
    }
}
