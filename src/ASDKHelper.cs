/*
 * Bridges the game's SDK calls to a Java-side object on Android. Each override forwards to a Java
 * method by name through the inherited javaObject, and each getter returns whatever that Java call
 * returns. The login view and the logout callback are left empty here, and an exit-panel request
 * goes straight to exit.
 */
using UnityEngine;

using AlvaNia;
using AlvaNia.Net;
using AlvaNia.Utils;
using MsgPack;


public class ASDKHelper : AndriodSDKParent
{
	protected override void Start()
	{
		base.Start();
	}

	public override void DoExit()
	{
		javaObject.Call("exit");
	}
	
    //显示推出界面
	public override void GetExitPanel()
	{
        // No panel is shown; the request exits at once through the Java exit method.
        DoExit();
	}

	public override void ShowLoginView()
	{
	}

	public override void LogOutCallback()
	{
	}
	/// <summary>
	/// 登出调用这个方法
	/// </summary>
	public override void LoginOut()
	{
		javaObject.Call("logout");
	}

	/// <summary>
	/// 自动登录
	/// </summary>
	public override void AutoLogin()
	{
        javaObject.Call("login");
	}

    /// <summary>
    /// 获取SDK版本
    /// </summary>
    public override string GetSDKVersionCode()
    {
        return javaObject.Call<string>("GetSDKVersionCode");
    }

    /// <summary>
    /// 获取SDK的token
    /// </summary>
    public override string GetSDKToken()
    {
        return javaObject.Call<string>("GetSDKToken");
    }
    
	/// <summary>
    /// 获取SDK的userId
    /// </summary>
    public override string GetUserId()
    {
        return javaObject.Call<string>("GetUserId");
    }

    /// <summary>
    ///获得用户名
    /// </summary>
    public override string GetSdkUserName()
    {
		return javaObject.Call<string>("GetUserName");
    }

    /// <summary>
    /// 是否支持切换登录
    /// </summary>
    /// <returns>1是是2否</returns>
    public override int IsSupportSwitchLogin()
    {
		return javaObject.Call<int>("IsSupportSwitchLogin");
    }

    /// <summary>
    /// 提交额外信息
    /// </summary>
    public override void SubmitExtraData(string data,int type)
    {
		// Both arguments reach the Java method unchanged and in this order.
		javaObject.Call("SubmitExtraData", data,type);
		
    }

    public override void Pay(string payData)
    {
		javaObject.Call("Pay", payData);
    }

    public override void SwitchAccount()
    {
        // Account switching maps to the Java method named switchLogin, not SwitchAccount.
        javaObject.Call("switchLogin");
    }
}
