// Stand-in for the host's part of the player: builds what the first scene holds and runs frames.
// Usage: Player.exe [--local] [--platform Test] [--api URL] [--update URL] [--data DIR] [--frames N] [--debug] [--carrier]
// Each line on stdin names an object to click (e.g. btn_ok); the click is sent once an active object of that name exists.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class PlayerSettings
{
	public bool localAssets;
	public PlatformDataEnum platform = PlatformDataEnum.Test;
	public string api = "http://127.0.0.1:8080/";
	public string update = "http://127.0.0.1:8080/";
	public string dataPath;
	public int frames;
	public bool debug;
	public bool carrier;

	public static PlayerSettings Parse(string[] args)
	{
		PlayerSettings s = new PlayerSettings();
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--local": s.localAssets = true; break;
				case "--debug": s.debug = true; break;
				case "--carrier": s.carrier = true; break;
				case "--platform": s.platform = (PlatformDataEnum)Enum.Parse(typeof(PlatformDataEnum), args[++i]); break;
				case "--api": s.api = args[++i]; break;
				case "--update": s.update = args[++i]; break;
				case "--data": s.dataPath = args[++i]; break;
				case "--frames": s.frames = int.Parse(args[++i]); break;
				default: throw new ArgumentException("unknown option " + args[i]);
			}
		}
		return s;
	}
}

public static class Player
{
	private static readonly Queue<string> _clicks = new Queue<string>();

	private static void Main(string[] args)
	{
		PlayerSettings s = PlayerSettings.Parse(args);
		Boot(s);
		new Thread(ReadClicks) { IsBackground = true }.Start();
		FrameLoop.RunUntil(() =>
		{
			ClickNext();
			return Application.isQuitting;
		}, s.frames);
		Environment.Exit(0);
	}

	/// <summary>
	/// Builds the first scene: GameConfig, LogHelp, Logger, SceneLoader and Engine on one object, the main camera with
	/// CameraZoom, the UIRootPrefab with its camera and the SplashPanel (kept across scene loads with the UI root), and
	/// Scene. Each object stays inactive until its fields are set.
	/// </summary>
	public static void Boot(PlayerSettings s)
	{
		if (s.dataPath != null)
		{
			Application.persistentDataPath = s.dataPath;
		}
		if (s.carrier)
		{
			Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
		}

		GameObject main = Inactive("Main");
		GameConfig config = main.AddComponent<GameConfig>();
		config.languageConfig = Resources.Load<LanguageConfigs>("LanguageConfigs");
		config.platformTag = s.platform;
		config.useLocalAssets = s.localAssets;
		config.debugFlg = s.debug;
		PlatformData tpl = Array.Find(PlatformDataAll.all, it => it.id == s.platform);
		config.platformData = new PlatformData
		{
			id = tpl.id, platformId = tpl.platformId, versionType = tpl.versionType, channelId = tpl.channelId,
			language = tpl.language, useSdk = tpl.useSdk, useVoice = tpl.useVoice, preloadAppSplit = tpl.preloadAppSplit,
			host = s.api, errorLogUrl = s.api, versionUrl = s.update, webUrl = s.update, newVerUrl = s.update,
		};
		main.AddComponent<LogHelp>();
		main.AddComponent<Logger>();
		main.AddComponent<SceneLoader>();
		main.AddComponent<Engine>();

		GameObject mainCamera = Inactive("Main Camera");
		mainCamera.tag = "MainCamera";
		mainCamera.AddComponent<Camera>();
		mainCamera.AddComponent<Skybox>();
		mainCamera.AddComponent<CameraZoom>();
		GameObject uiRoot = Inactive("UIRootPrefab");
		uiRoot.AddComponent<UIRoot>();
		GameObject uiCamera = new GameObject("Camera");
		uiCamera.transform.parent = uiRoot.transform;
		uiCamera.tag = SplashPanelHelper.UICamera2D;
		uiCamera.AddComponent<Camera>().orthographic = true;
		uiCamera.AddComponent<UICamera>();
		GameObject scene = Inactive("Scene");
		scene.AddComponent<Scene>();
		GameObject splash = Inactive("SplashPanel");
		splash.AddComponent<SplashPanel>();
		splash.transform.parent = uiRoot.transform;

		foreach (GameObject go in new[] { main, mainCamera, uiRoot, scene, splash })
		{
			go.SetActive(true);
		}
	}

	private static GameObject Inactive(string name)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	private static void ReadClicks()
	{
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			lock (_clicks)
			{
				_clicks.Enqueue(line.Trim());
			}
		}
	}

	private static void ClickNext()
	{
		lock (_clicks)
		{
			GameObject go = _clicks.Count > 0 ? GameObject.Find(_clicks.Peek()) : null;
			if (go != null)
			{
				Console.WriteLine("[Player] click " + _clicks.Dequeue());
				UICamera.Notify(go, "OnClick", null);
			}
		}
	}
}
