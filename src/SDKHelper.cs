/*
 * Routes game code to the platform SDK, and platform events back to game code. A persistent
 * singleton builds its SDKParent through SDKFactory in Awake and forwards most calls to it
 * unchanged. SDK events arrive as strings in OnMessage, which dispatches on the part before "::"
 * to the login, payment and account-switch handlers. SetLoginHandler, Pay and SwitchLogin each
 * store handlers that replace the previous ones, so results reach only the most recent caller.
 */
using UnityEngine;

using System;
using System.Text.RegularExpressions;
using MsgPack;

using AlvaNia;
using AlvaNia.Net;
using AlvaNia.Utils;

public class SDKHelper : MonoBehaviour
{
	/// <summary>
	/// Message names expected as the first part of strings passed to OnMessage.
	/// </summary>
	public const string MSG_LOGIN_SUCCESS = "loginSuccess";
	public const string MSG_LOGIN_FAIL = "loginFail";
	public const string MSG_LOGIN_OUT = "loginOut";
	public const string MSG_PAY_SUCCESS = "paySuccess";
	public const string MSG_PAY_FAIL = "payFail";
	public const string MSG_SWITCH_ACCOUNT = "onSwitchAccount";


	public const int TYPE_SELECT_SERVER = 1;//选择服务器
	public const int TYPE_CREATE_ROLE = 2;//创建角色
	public const int TYPE_ENTER_GAME = 3;//进入角色
	public const int TYPE_LEVEL_UP = 4;//升级
	public const int TYPE_EXIT_GAME=5;//退出游戏

	
    public static bool liveness = true;
	/// <summary>
	/// Set by SetLoginHandler and fired on login success or failure; they stay set after firing.
	/// </summary>
	private Action _msgLoginSuccess;
	private Action _msgLoginFail;
	/// <summary>
	/// Replaced on every Pay call and kept after firing.
	/// </summary>
	private Action _paySuccess;
	private Action<string> _payFail;
    /// <summary>
    /// A one-shot handler from SwitchLogin, cleared after it runs.
    /// </summary>
    private Action _switchAccount;
    private Timer _timer;

	public static bool showExitPanel = false;//ios SDK需要用到

	private static SDKHelper _instance;
	public static SDKHelper instance { get { return _instance; } }
    private SDKParent _sdkParent;
    public SDKParent sdkParent { get { return _sdkParent; } }
	void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
			// The helper survives scene loads. A second SDKHelper removes only its own component
			// and returns before creating another SDK helper.
			DontDestroyOnLoad(this);
		}
		else
		{
			Destroy(this);
			return;
		}
        // The SDK helper component is added to this same game object and is chosen by the
        // configured platform tag.
        _sdkParent = SDKFactory.CreateSDKHelp(GameConfig.instance.platformTag, gameObject);
	}
    public struct PayCallBackParameter 
    {
        public string token;
        public string orderId;
        public int rid;
    }

	public void SetLoginHandler(Action loginSuccess, Action loginFail)
	{
		_msgLoginSuccess = loginSuccess;
		_msgLoginFail = loginFail;
	}

    void Start()
    {
        // Only Android polls the Escape key, which is how Unity reports the back button, to start
        // the exit flow.
        if (Application.platform == RuntimePlatform.Android)
        {
            _timer = new Timer(0f, 0);
            _timer.timerHandler = OnTimeUpdate;
        }
    }

    void OnTimeUpdate(float deltaTime)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            GetExitPanel();
        }

    }

    public void GetExitPanel()
    {
        _sdkParent.GetExitPanel();
    }

    public void ShowLoginView()
    {
        _sdkParent.ShowLoginView();
    }

    public void LogOut()
    {
        _sdkParent.LoginOut();
    }

    public void AutoLogin()
    {
        _sdkParent.AutoLogin();
    }

    public void AutoLoginSpecial1()
    {
        _sdkParent.AutoLoginSpecial1();
    }

    public void AutoLoginSpecial2()
    {
        _sdkParent.AutoLoginSpecial2();
    }


    /// <summary>
    /// 从app转发过来的事件
    /// </summary>
    /// <param name="message"></param>
    public void OnMessage(string message)
    {

        Debug.Log("OnMessage:" + message);

        if (!string.IsNullOrEmpty(message))
        {
            // The message format is name::payload, and only the name is used. For example,
            // "paySuccess::42" splits into paySuccess and 42 and runs _PaySuccess. A string with
            // no separator comes back whole as the only element.
            string[] msgdetail = Regex.Split(message, "::");

            if (msgdetail.Length > 0)
            {
                switch (msgdetail[0])
                {
                    case MSG_LOGIN_SUCCESS:
                        _LoginSuccess();
                        break;
                    case MSG_LOGIN_FAIL:
                        _LoginFail();
                        break;
                    case MSG_PAY_SUCCESS:
                        _PaySuccess();
                        break;
                    // Payment-failure and logout messages are accepted but trigger nothing here.
                    case MSG_PAY_FAIL:
                        break;
                    case MSG_LOGIN_OUT:
                        break;
                    case MSG_SWITCH_ACCOUNT:
                        _SwitchAccount();
                        break;
                    default:
                        Debug.Log(msgdetail[0]);
                        break;
                }
            }
        }
    }

    public void _SwitchAccount()
    {
        // A pending SwitchLogin handler takes priority and runs only once.
        if (_switchAccount != null)
        {
            _switchAccount();
            _switchAccount = null;
        }
        else 
        {
            // With no handler pending, a connected client sends message 263 with t set to 0. A
            // disconnected client closes its connection and restarts the game.
            if (TcpGameClient.GetIns().isConnected)
            {
                TcpGameClient.GetIns().SendBytes(263, MsgPackSerializeHelp.Serialize(new MessagePackObjectDictionary 
                { { "t", 0 } }));
            }
            else
            {
                TcpGameClient.GetIns().Close();
                Engine.instance.ReStartGame();
            }
        }
    }

	public void PaySuccess(string data)
	{
        // The SDK helper hears of the payment first; then the game's success handler runs.
        _sdkParent.PaySuccess(data);
		_PaySuccess();
	}


	public void _PaySuccess()
	{
		if (_paySuccess != null)
		{
			_paySuccess();
		}
	}

    public void PayFaild(string data)
    {
        // Failure data goes to the SDK helper first, then to the game's failure handler.
        _sdkParent.PayFaild(data);
        _PayFaild(data);
    }

    public void _PayFaild(string data)
    {
        if (_payFail != null)
        {
            _payFail(data);
        }
    }


    void _LogOutCallback()
    {
        _sdkParent.LogOutCallback();
    }

	void _LoginSuccess()
	{
		if (_msgLoginSuccess != null)
		{
			_msgLoginSuccess();
		}
	}

	/// <summary>
	/// Public entry point for raising the login-failure handler from outside.
	/// </summary>
	public void LoginFail()
	{
		_LoginFail();
	}
	void _LoginFail()
	{
        if (_msgLoginFail != null)
        {
            _msgLoginFail();
        }
	}

    /// <summary>
    /// 登出
    /// </summary>
    public void LoginOut()
    {
        _sdkParent.LoginOut();
    }

    public void DoExit()
    {
        _sdkParent.DoExit();
    }
    /// <summary>
    /// 获取SDK版本
    /// </summary>
    public string GetSDKVersionCode()
    {
        return _sdkParent.GetSDKVersionCode();
    }

    /// <summary>
    /// 获取SDK的token
    /// </summary>
    public string GetSDKToken()
    {
        return _sdkParent.GetSDKToken();
    }

    /// <summary>
    /// 获取SDK的userId
    /// </summary>
    public string GetUserId()
    {
        return _sdkParent.GetUserId();
    }

    /// <summary>
    /// 是否支持切换登录
    /// </summary>
    /// <returns>1是是2否</returns>
    public int IsSupportSwitchLogin()
    {
        return _sdkParent.IsSupportSwitchLogin();
    }

    /// <summary>
    ///获得用户名
    /// </summary>
    public string GetSdkUserName()
    {
        return _sdkParent.GetSdkUserName();
    }



    /// <summary>
    /// 控制服务器自动登录
    /// </summary>
    public string GetGameStr()
    {
        return _sdkParent.GetGameStr();
    }


    /// <summary>
    /// 提交额外信息
    /// </summary>
    public void SubmitExtraData(string data,int type)
    {
        _sdkParent.SubmitExtraData(data,type);
    }

    /// <summary>
    /// paySuccessCallBack以及payFailCallBack不调用的话，则移动SDK只让支付成功，不处理
    /// </summary>
    /// <param name="paySuccessCallBack">支付成功的回调函数（如果指向null，就不写入事件处理，发监听事件）</param>
    /// <param name="payFailCallBack">支付失败的回调函数</param>
    public void Pay(string payData, Action paySuccessCallBack, Action<string> payFailCallBack)
    {
        // Handlers are stored before the payment starts, so a result delivered during the Pay call
        // already reaches them.
        _paySuccess = paySuccessCallBack;
        _payFail = payFailCallBack;
        _sdkParent.Pay(payData);

    }

    /// <summary>
    /// 切换啊登陆
    /// </summary>
    public void SwitchLogin(Action action)
    {
        // Stored before the switch starts. When onSwitchAccount arrives, this handler runs in
        // place of the default reconnect logic.
        _switchAccount = action;
        _sdkParent.SwitchAccount();
    }


    //内容更新

    /// <summary>
    /// 更新App
    /// </summary>
    public void UpdateApp(string url)
    {
        // Null or empty URLs are ignored.
        if (!string.IsNullOrEmpty(url))
        {
            _sdkParent.UpdateApp(url);
        }
    }

    //==========其他相关
    /// <summary>
    /// 信号强度发生变化回调
    /// </summary>
    public void OnSignalStrengthsChanged(string s)
    {
        _sdkParent.OnSignalStrengthsChanged(s);
    }

    /// <summary>
    /// 得到电量
    /// </summary>
    public float GetBatteryLevel()
    {
        return _sdkParent.GetBatteryLevel(); 
    }

    /// <summary>
    ///获得网络信号
    /// </summary>
    public float GetSignalStrength()
    {
        return _sdkParent.GetSignalStrength();
    }



    /// <summary>
    /// 获取cpu信息
    /// </summary>
    public string GetCpuInfo()
    {
        return _sdkParent.GetCpuInfo();
    }

    /// <summary>
    /// 初始化充值界面
    /// </summary>
    public void InitCharge(LuaInterface.LuaTable table) 
    {
        _sdkParent.InitCharge(table);
    }

    /// <summary>
    /// 设置充值回调-loginfo,Pay_Finished
    /// </summary>
    public void SetCallBackP(Action<string> callBack,Action<string> callBack1)
    {
        _sdkParent.SetCallBackP(callBack,callBack1);
    }

    /// <summary>
    /// 登录界面Platform 老用户使用
    /// </summary>
    public  int ChangeStoreIdToGameId(string storeId)
    {
        return _sdkParent.ChangeStoreIdToGameId(storeId);
    }
}
