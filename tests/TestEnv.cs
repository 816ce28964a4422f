using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Gives each test a fresh engine: no objects, its own persistentDataPath, the repository's Assets folder;
/// and builds what the first scene holds.
/// </summary>
public static class TestEnv
{
	public static string assets
	{
		get
		{
			foreach (string start in new string[] { AppDomain.CurrentDomain.BaseDirectory, Environment.CurrentDirectory, typeof(TestEnv).Assembly.Location })
			{
				DirectoryInfo d = new DirectoryInfo(start);
				while (d != null && !File.Exists(Path.Combine(d.FullName, "Game.csproj")))
				{
					d = d.Parent;
				}
				if (d != null)
				{
					return Path.Combine(d.FullName, "Assets");
				}
			}
			return Path.GetFullPath("Assets");
		}
	}

	public static string Fresh()
	{
		FrameLoop.Reset();
		FrameLoop.realTime = false;
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		Application.persistentDataPath = dir;
		Application.dataPath = assets;
		Application.platform = RuntimePlatform.WindowsPlayer;
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		return dir;
	}

	/// <summary>The first scene's main object: GameConfig (the LanguageConfigs asset, the Test platform's language), set by
	/// configure while inactive, then the given components; active on return.</summary>
	public static GameObject Main(Action<GameConfig> configure, params Type[] components)
	{
		GameObject go = new GameObject("Main");
		go.SetActive(false);
		GameConfig c = go.AddComponent<GameConfig>();
		c.languageConfig = Resources.Load<LanguageConfigs>("LanguageConfigs");
		c.platformData = new PlatformData { language = Array.Find(PlatformDataAll.all, it => it.id == PlatformDataEnum.Test).language };
		if (configure != null) configure(c);
		foreach (Type t in components) go.AddComponent(t);
		go.SetActive(true);
		return go;
	}

	/// <summary>Main with local assets, Logger, SceneLoader and Engine; one frame, then Engine.StartUp as the update flow's end calls it.</summary>
	public static Engine StartUp(bool debugFlg = false)
	{
		Engine engine = Main(c => { c.useLocalAssets = true; c.debugFlg = debugFlg; }, typeof(Logger), typeof(SceneLoader), typeof(Engine)).GetComponent<Engine>();
		FrameLoop.Step();
		engine.StartUp();
		return engine;
	}

	/// <summary>What the first scene holds (but CameraZoom, which needs GameConfig): a main camera with a skybox, a UIRootPrefab whose camera carries UICamera, the Scene.</summary>
	public static Scene BuildScene()
	{
		GameObject main = new GameObject("Main Camera");
		main.tag = "MainCamera";
		main.AddComponent<Camera>();
		main.AddComponent<Skybox>();
		GameObject root = new GameObject("UIRootPrefab");
		root.AddComponent<UIRoot>();
		GameObject ui = new GameObject("Camera");
		ui.transform.parent = root.transform;
		ui.tag = Scene.Tags.UICamera2D;
		ui.AddComponent<Camera>().orthographic = true;
		ui.AddComponent<UICamera>();
		Scene scene = new GameObject("Scene").AddComponent<Scene>();
		FrameLoop.Step();
		FrameLoop.Step();
		return scene;
	}

	/// <summary>The texts of the messages logged from now on.</summary>
	public static List<string> Logs()
	{
		List<string> logs = new List<string>();
		Application.RegisterLogCallback((c, s, t) => logs.Add(c));
		return logs;
	}

	public static void Write(string root, string path, byte[] data)
	{
		string file = Path.Combine(root, path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, data);
	}

	public static int FreePort()
	{
		System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		l.Start();
		int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}
}
