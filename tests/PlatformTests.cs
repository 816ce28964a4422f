/*
 * Checks how GameConfig, LogHelp and SDKHelper adapt to the platform: URLs and cache paths, texts
 * by language, device fields, and which SDK bridge class is chosen. Each test starts from
 * TestEnv.Fresh and sets Application.platform and the fake AndroidJavaObject.answers where needed.
 * It then builds the main object through Main below and steps a frame where a component's start-up
 * must have run. Static state such as Logger.level and the answers table is put back by the tests
 * that change it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlatformTests
{
	/// <summary>The first scene's main object: GameConfig with the platform's data pointed at loopback, then the given components.</summary>
	static GameObject Main(PlatformDataEnum tag, Action<GameConfig> set, params Type[] more)
	{
		// The entry of PlatformDataAll.all with this tag supplies the ids, language and useSdk; a
		// tag with no entry leaves tpl null, and the copy below throws NullReferenceException.
		PlatformData tpl = Array.Find(PlatformDataAll.all, it => it.id == tag);
		return TestEnv.Main(c =>
		{
			c.platformTag = tag;
			c.platformData = new PlatformData
			{
				id = tag, platformId = tpl.platformId, channelId = tpl.channelId, language = tpl.language, useSdk = tpl.useSdk,
				host = "http://127.0.0.1:8080/", webUrl = "http://127.0.0.1:8080/web/", versionUrl = "http://127.0.0.1:8080/ver/",
			};
			// set runs last, so a test can still replace fields such as platformData.language or
			// languageConfig before the components are added.
			if (set != null) set(c);
		}, more);
	}

	[Fact]
	public void GameConfig_UrlsFromPlatformData_DesktopPaths_LogLevel_SecondInstanceDropped()
	{
		string dir = TestEnv.Fresh();
		Logger.LogLevel level = Logger.level;
		List<string> logs = TestEnv.Logs();
		GameConfig c = Main(PlatformDataEnum.Test, null).GetComponent<GameConfig>();
		Assert.Same(c, GameConfig.instance);
		Assert.Equal("http://127.0.0.1:8080/user/login", c.loginUrl);
		Assert.Equal("http://127.0.0.1:8080/server/server_list", c.serverlistUrl);
		Assert.Equal(dir + "/", c.cachePath);
		Assert.Equal("file:///" + Application.dataPath + "/StreamingAssets/", c.localAssetsPath);
		Assert.Contains("versionUrl=http://127.0.0.1:8080/ver/,webUrl=http://127.0.0.1:8080/web/", logs);
		c.SetLogLevel((int)Logger.LogLevel.ERROR);
		Assert.Equal(Logger.LogLevel.ERROR, Logger.level);

		// A second main object: its GameConfig is expected to be gone after one frame while the
		// first stays GameConfig.instance; its logLevel equals the one already set, so level stays
		// ERROR either way.
		GameObject second = Main(PlatformDataEnum.Test, x => x.logLevel = Logger.LogLevel.ERROR);
		FrameLoop.Step();
		Assert.Same(c, GameConfig.instance);
		Assert.False(second.GetComponent<GameConfig>());
		Assert.Equal(Logger.LogLevel.ERROR, Logger.level);
		// Logger.level is static and would carry into later tests.
		Logger.level = level;
	}

	[Fact]
	public void GameConfig_TextsInThePlatformsLanguage_ElseTheFirst_AndroidPaths()
	{
		TestEnv.Fresh();
		Application.platform = RuntimePlatform.Android;
		LanguageConfigs lang = new LanguageConfigs();
		// Two configs, ZH_CN first and then KR, whose Error entry has no value.
		lang.tpls = new[]
		{
			new LanguageConfig { language = Language.ZH_CN, datas = new[] { new LanguageData { id = LanguageId.Notice, value = "提示" } } },
			new LanguageConfig { language = Language.KR, datas = new[] { new LanguageData { id = LanguageId.Notice, value = "알림" }, new LanguageData { id = LanguageId.Error } } },
		};
		GameConfig c = Main(PlatformDataEnum.AndroidKLJ, x => { x.languageConfig = lang; x.platformData.language = Language.KR; }).GetComponent<GameConfig>();
		// With the platform language KR the KR table is used: its Error entry without a value
		// gives "", and ExitGame, absent from KR, throws instead of being taken from ZH_CN.
		Assert.Equal("알림", c.GetLanguageById(LanguageId.Notice));
		Assert.Equal("", c.GetLanguageById(LanguageId.Error));
		Assert.Throws<KeyNotFoundException>(() => c.GetLanguageById(LanguageId.ExitGame));
		Assert.Equal("jar:file://" + Application.dataPath + "!/assets/", c.localAssetsPath);

		TestEnv.Fresh();
		// Here languageConfig is the LanguageConfigs asset that TestEnv.Main loads, and KR is
		// asked for; the expected text is the first language's, the fallback the test name
		// describes.
		c = Main(PlatformDataEnum.Test, x => x.platformData.language = Language.KR).GetComponent<GameConfig>();
		Assert.Equal("提示", c.GetLanguageById(LanguageId.Notice));
	}

	[Fact]
	public void LogHelp_FillsFieldsFromDeviceInfo_SignsWithMd5()
	{
		TestEnv.Fresh();
		LogHelp desk = Main(PlatformDataEnum.Test, null, typeof(LogHelp)).GetComponent<LogHelp>();
		// On the desktop player the fields take fixed values: os_name "windows", channel_id 803,
		// an empty logSign and "wifi" as network state.
		Assert.Equal("windows", desk.os_name);
		Assert.Equal(803, desk.channel_id);
		Assert.Equal("", desk.logSign);
		Assert.Equal("wifi", desk.GetNetworkState());

		TestEnv.Fresh();
		Application.platform = RuntimePlatform.Android;
		// answers maps an Android method name to what the fake Java call returns; it is static, so
		// it is cleared before and after.
		AndroidJavaObject.answers.Clear();
		// GetDevicesInfo returns JSON whose keys match LogHelp's field names; group_id is a JSON
		// number and arrives as the int 4.
		AndroidJavaObject.answers["GetDevicesInfo"] = "{\"udid\":\"u1\",\"device_model\":\"m9\",\"os_ver\":\"9\",\"group_id\":4,\"mac_addr\":\"aa:bb\",\"os_name\":\"android\"}";
		AndroidJavaObject.answers["GetNetworkState"] = "4g";
		AndroidJavaObject.answers["GetChannelId"] = 55;
		LogHelp log = Main(PlatformDataEnum.AndroidKLJ, null, typeof(LogHelp)).GetComponent<LogHelp>();
		Assert.Same(log, LogHelp.instance);
		Assert.Equal(new object[] { "u1", "m9", "9", 4, "aa:bb", "android", 55 },
			new object[] { log.udid, log.device_model, log.os_ver, log.group_id, log.mac_addr, log.os_name, log.channel_id });
		// logSign is the MD5 of udid followed by GameConfig.clientSecret, with udid "u1" here.
		Assert.Equal(Util.md5("u1" + GameConfig.clientSecret), log.logSign);
		Assert.Equal("4g", log.GetNetworkState());
		AndroidJavaObject.answers.Clear();
	}

	[Fact]
	public void SdkBridge_DesktopPlayer_xSDKHelper_DefaultsOfSDKParent()
	{
		TestEnv.Fresh();
		Main(PlatformDataEnum.Test, null, typeof(Engine));
		// One frame lets the Engine's start-up make SDKHelper.instance available.
		FrameLoop.Step();
		SDKHelper sdk = SDKHelper.instance;
		Assert.IsType<xSDKHelper>(sdk.sdkParent);
		string got = "";
		// Order of got: AutoLogin calls the failure handler, Pay succeeds at once, SwitchLogin
		// calls back at once, and only the loginSuccess message calls the success handler.
		sdk.SetLoginHandler(() => got += "ok ", () => got += "fail ");
		sdk.AutoLogin();
		sdk.Pay("{}", () => got += "paid ", e => got += "payfail ");
		sdk.SwitchLogin(() => got += "switched ");
		sdk.OnMessage("loginSuccess::token");
		Assert.Equal("fail paid switched ok ", got);
		// Without a device the battery and signal readings are -1.
		Assert.Equal(-1, sdk.GetBatteryLevel());
		Assert.Equal(-1, sdk.GetSignalStrength());
	}

	[Fact]
	public void SdkBridge_Android_CallsDevice_SignalFromOnSignalStrengthsChanged()
	{
		TestEnv.Fresh();
		Application.platform = RuntimePlatform.Android;
		List<string> logs = TestEnv.Logs();
		SDKHelper sdk = Main(PlatformDataEnum.Test, null, typeof(SDKHelper)).GetComponent<SDKHelper>();
		FrameLoop.Step();
		Assert.IsType<AndriodSDKParent>(sdk.sdkParent);
		// The SDK is told to send its callbacks to the object named Main, method OnMessage.
		Assert.Contains(logs, l => l.EndsWith("currentActivity.initCallBackGameObject(Main, OnMessage)"));
		Assert.Equal(-1, sdk.GetSignalStrength());
		// "3.8" gives 3, not 4, and "weak", which does not parse, leaves the stored 3 in place.
		sdk.OnSignalStrengthsChanged("3.8");
		sdk.OnSignalStrengthsChanged("weak");
		Assert.Equal(3, sdk.GetSignalStrength());
		// Reachability picks the source: on LAN the stored value, NotReachable gives 0, and on a
		// carrier network the device's GetSignalStrength answer is used, 2f here, read as 2.
		Application.internetReachability = NetworkReachability.NotReachable;
		Assert.Equal(0, sdk.GetSignalStrength());
		Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
		AndroidJavaObject.answers["GetSignalStrength"] = 2f;
		Assert.Equal(2, sdk.GetSignalStrength());
		AndroidJavaObject.answers.Clear();

		TestEnv.Fresh();
		Application.platform = RuntimePlatform.Android;
		logs = TestEnv.Logs();
		sdk = Main(PlatformDataEnum.AndroidKLJ, null, typeof(SDKHelper)).GetComponent<SDKHelper>();
		FrameLoop.Step();
		// AndroidKLJ uses ASDKHelper, whose calls go to currentActivity and are logged under that
		// name.
		Assert.IsType<ASDKHelper>(sdk.sdkParent);
		bool switched = false;
		sdk.AutoLogin();
		sdk.Pay("order1", null, null);
		sdk.SwitchLogin(() => switched = true);
		sdk.GetExitPanel();
		// SwitchLogin only stores its callback; the onSwitchAccount message runs it.
		Assert.False(switched);
		sdk.OnMessage("onSwitchAccount");
		Assert.True(switched);
		foreach (string call in new[] { "login()", "Pay(order1)", "switchLogin()", "exit()" })
		{
			Assert.Contains(logs, l => l.EndsWith("currentActivity." + call));
		}
	}

	[Fact]
	public void SdkBridge_IosClassesForIosKLJ_AndIPhonePlayer()
	{
		TestEnv.Fresh();
		SDKHelper sdk = Main(PlatformDataEnum.IosKLJ, null, typeof(SDKHelper)).GetComponent<SDKHelper>();
		// IosKLJ picks IOSHelper even on the Windows player, while the Test tag on IPhonePlayer
		// gives IOSSDKParent.
		Assert.IsType<IOSHelper>(sdk.sdkParent);
		Application.internetReachability = NetworkReachability.NotReachable;
		Assert.Equal(0, sdk.GetSignalStrength());

		TestEnv.Fresh();
		Application.platform = RuntimePlatform.IPhonePlayer;
		sdk = Main(PlatformDataEnum.Test, null, typeof(SDKHelper)).GetComponent<SDKHelper>();
		Assert.IsType<IOSSDKParent>(sdk.sdkParent);
	}

	[Fact]
	public void PayFaild_ReachesOnlyTheFailureCallbacks_SuccessPathUnchanged()
	{
		TestEnv.Fresh();
		// TestEnv.Main leaves platformData holding only a language; on the desktop player Pay
		// succeeds at once, as in the bridge test above, giving the first "ok".
		SDKHelper sdk = TestEnv.Main(null, typeof(SDKHelper)).GetComponent<SDKHelper>();
		List<string> seen = new List<string>();
		sdk.SetCallBackP(d => seen.Add("platform ok " + d), d => seen.Add("platform fail " + d));
		sdk.Pay("order", () => seen.Add("ok"), d => seen.Add("fail " + d));
		Assert.Equal(new[] { "ok" }, seen);

		// PayFaild calls the platform failure callback from SetCallBackP first, then the failure
		// callback given to Pay, each with the same text.
		sdk.PayFaild("declined");
		Assert.Equal(new[] { "ok", "platform fail declined", "fail declined" }, seen);
		// PaySuccess adds only the Pay success callback's "ok"; the platform success callback is
		// not called, so there are four entries in all.
		sdk.PaySuccess("paid");
		Assert.Equal("ok", seen.Last());
		Assert.Equal(4, seen.Count);
	}
}
