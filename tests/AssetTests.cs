using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using AlvaNia.Scene;
using Core;
using Core.Utilities;
using K4os.Compression.LZ4;
using UnityEngine;
using Xunit;

public class AssetTests : IDisposable
{
	const string BOX = "{\"name\":\"Box\",\"children\":[{\"name\":\"Lid\"}]}";
	static string _res;

	/// <summary>Fresh engine and AssetMgr; GameConfig from the repository's LanguageConfigs, served by url;
	/// then a temporary Assets folder whose Resources the test fills.</summary>
	static void Fresh(bool useUpdate, string url = "http://127.0.0.1/")
	{
		TestEnv.Fresh();
		GameObject go = new GameObject("GameConfig");
		go.SetActive(false);
		GameConfig cfg = go.AddComponent<GameConfig>();
		cfg.languageConfig = Resources.Load<LanguageConfigs>("LanguageConfigs");
		cfg.platformData = new PlatformData { host = url, versionUrl = url, newVerUrl = url };
		go.SetActive(true);
		AssetMgr.instance.Clear();
		AssetMgr.useUpdate = useUpdate;
		string assets = Path.Combine(Application.persistentDataPath, "Assets");
		_res = Path.Combine(assets, "Resources");
		Application.dataPath = assets;
	}

	public void Dispose()
	{
		AssetMgr.instance.Clear();
		AssetMgr.useUpdate = false;
	}

	static void Res(string path, byte[] data)
	{
		path = Path.Combine(_res, path);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, data);
	}

	static byte[] Utf8(string s) { return Encoding.UTF8.GetBytes(s); }

	/// <summary>A bundle as the engine stand-in reads it: a zip of asset files.</summary>
	static byte[] Bundle(string entry, string content)
	{
		MemoryStream ms = new MemoryStream();
		using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
		using (StreamWriter w = new StreamWriter(zip.CreateEntry(entry).Open()))
		{
			w.Write(content);
		}
		return ms.ToArray();
	}

	static void Cache(string path, byte[] data)
	{
		path = AssetConst.localCacheURI + path;
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, data);
	}

	/// <summary>8x8 cells of 0.5; a wall at grid column 4 with one gap at row 7.</summary>
	static byte[] Terrain()
	{
		byte[] data = new byte[16 + 8];
		BitConverter.GetBytes(8).CopyTo(data, 0);
		BitConverter.GetBytes(8).CopyTo(data, 4);
		for (int row = 0; row < 8; row++)
		{
			data[16 + row] = (byte)(row == 7 ? 0xFF : 0xEF);
		}
		return data;
	}

	/// <summary>Lower-case hex, as md5.txt lists them.</summary>
	static string Md5(byte[] data)
	{
		return BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(data)).Replace("-", "").ToLowerInvariant();
	}

	[Fact]
	public void LocalMode_LoadsPrefabTextTerrainAndLuaFromResources()
	{
		Fresh(false);
		Res("Test/Box.prefab", Utf8(BOX));
		Res("Test/Note.txt", Utf8("hello"));
		Res("Terrains/Test_map.bytes", Terrain());
		Res("Lua/Common/Test.lua", Utf8("x = 1"));
		Assert.NotNull(AssetMgr.instance.GetAsset<GameObject>("Test/Box", AssetType.def).transform.Find("Lid"));
		Assert.Equal("hello", AssetMgr.instance.GetAsset<TextAsset>("Test/Note", AssetType.def).text);
		Assert.Equal(Terrain(), Resourcer.GetBytes("Terrains", "Test_map"));
		Assert.Null(Resourcer.GetBytes("Terrains", "Test_none"));
		Assert.Equal("x = 1", Encoding.UTF8.GetString(new LuaLoadFileMTJ().ReadFile("Common/Test.lua")));
	}

	[Fact]
	public void UpdateMode_LoadsBundleFromCache_UnloadsOnlyWhenLastUserLetsGo()
	{
		Fresh(true);
		Cache("Test/Box.unity3d", Bundle("Box.prefab", BOX));
		GameObject a = AssetMgr.instance.GetAsset<GameObject>("Test/Box", AssetType.def);
		Assert.Same(a, AssetMgr.instance.GetAsset<GameObject>("Test/Box", AssetType.def));
		Assert.NotNull(a.transform.Find("Lid"));
		AssetMgr.instance.UnLoadAsset("Test/Box", true);
		Assert.True(a);
		Assert.NotNull(AssetMgr.instance.GetAssetsAB("Test/Box"));
		AssetMgr.instance.UnLoadAsset("Test/Box", true);
		Assert.False(a);
		Assert.Null(AssetMgr.instance.GetAssetsAB("Test/Box"));
	}

	[Fact]
	public void UpdateMode_MainComesFromResources_MissingBundleIsNull()
	{
		Fresh(true);
		Res("MAIN/Test_Panel.prefab", Utf8("{\"name\":\"Panel\"}"));
		Assert.Equal("Test_Panel", Resourcer.GetAsset<GameObject>("MAIN/Test_Panel").name);
		Assert.Null(Resourcer.GetAsset<GameObject>("Test/None"));
	}

	[Fact]
	public void Resourcer_GetInstantiatesUnderParent_RecycleAndDestroyLetGo()
	{
		Fresh(true);
		Cache("Test/Box.unity3d", Bundle("Box.prefab", BOX));
		Transform parent = new GameObject("Parent").transform;
		GameObject a = Resourcer.Get("Test", "Box", parent);
		GameObject b = Resourcer.Get("Test", "Box", parent);
		Assert.Same(parent, a.transform.parent);
		Assert.NotNull(a.transform.Find("Lid"));
		Assert.NotSame(a, b);
		Resourcer.Recycle(a, false);
		FrameLoop.Step();
		Assert.False(a);
		Assert.NotNull(AssetMgr.instance.GetAssetsAB("Test/Box"));
		UnityEngine.Object.Destroy(b);
		FrameLoop.Step();
		Resourcer.Step();
		Assert.Null(AssetMgr.instance.GetAssetsAB("Test/Box"));
	}

	[Fact]
	public void Resourcer_PooledInstanceIsHiddenAndHandedOutAgain()
	{
		Fresh(true);
		Cache("Test/Box.unity3d", Bundle("Box.prefab", BOX));
		GameObject a = Resourcer.Get("Test", "Box");
		Resourcer.Recycle(a, true);
		Assert.False(a.activeSelf);
		Transform parent = new GameObject("Parent").transform;
		Assert.Same(a, Resourcer.Get("Test", "Box", parent));
		Assert.True(a.activeSelf);
		Assert.Same(parent, a.transform.parent);
		Assert.NotNull(AssetMgr.instance.GetAssetsAB("Test/Box"));
	}

	[Fact]
	public void MapTerrain_FindsPathAroundWall_ObstacleClosesAndOpensPassage()
	{
		Fresh(false);
		Res("Terrains/Test_map.bytes", Terrain());
		byte[] obstacle = new byte[16];
		BitConverter.GetBytes(1).CopyTo(obstacle, 0);
		BitConverter.GetBytes(1).CopyTo(obstacle, 4);
		BitConverter.GetBytes(4).CopyTo(obstacle, 8);
		BitConverter.GetBytes(7).CopyTo(obstacle, 12);
		Res("Terrains/Test_map_obstacle.bytes", obstacle);
		typeof(SceneManager).GetField("_curMapSceneId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(SceneManager.GetIns(), "Test_map");
		MapTerrain terrain = MapTerrain.GetInstance();
		terrain.InitTerrain("Test_map");
		terrain.InitObstacle();
		Vector3 from = new Vector3(0.5f, 0, 0.5f);
		Vector3 to = new Vector3(0.5f, 0, 3.5f);

		string path = terrain.FindPath(from, to);
		Assert.EndsWith("50,0,350", path);
		Assert.Contains("350,0,200", path);
		terrain.ChangeObstacleState(1, false);
		Assert.Equal(string.Empty, terrain.FindPath(from, to));
		terrain.ChangeObstacleState(1, true);
		Assert.Equal(path, terrain.FindPath(from, to));
	}

	[Fact]
	public void PatchAssetLoader_DownloadsPack_ChecksMd5_Decompresses_RecordsInMd5Txt()
	{
		int port = TestEnv.FreePort();
		string url = "http://127.0.0.1:" + port + "/";
		Fresh(true, url);
		byte[] bundle = Bundle("Box.prefab", BOX);
		byte[] pack = LZ4Pickler.Pickle(bundle);
		string md5 = Md5(pack);
		string line = "Test/Box.unity3d;" + Md5(bundle) + ";" + md5 + ";" + pack.Length;
		Dictionary<string, byte[]> files = new Dictionary<string, byte[]>
		{
			{ "/And/Test/" + md5 + ".unity3d", pack },
			{ "/And/version.txt", Utf8("1.0.2") },
			{ "/And/md5md5.txt", Utf8("list") },
			{ "/And/list.txt", Utf8(line + "\n") },
		};
		HttpListener http = new HttpListener();
		http.Prefixes.Add(url);
		http.Start();
		new Thread(() =>
		{
			while (http.IsListening)
			{
				try
				{
					HttpListenerContext c = http.GetContext();
					byte[] body;
					c.Response.StatusCode = files.TryGetValue(c.Request.Url.AbsolutePath, out body) ? 200 : 404;
					if (body != null)
					{
						c.Response.OutputStream.Write(body, 0, body.Length);
					}
					c.Response.Close();
				}
				catch (Exception) { }
			}
		}) { IsBackground = true }.Start();
		try
		{
			bool? done = null;
			Type type = typeof(GameConfig).Assembly.GetType("PatchAssetLoader");
			object loader = Activator.CreateInstance(type, new List<AssetFileInfo> { AssetFileInfo.ParseLine(line) },
				(Action<long, long>)((cur, total) => { }), (Action<bool>)(ok => done = ok), (Action<string>)(e => done = false));
			type.GetMethod("StartDownload").Invoke(loader, null);
			for (int i = 0; i < 500 && done == null; i++)
			{
				Thread.Sleep(20);
				type.GetMethod("Update").Invoke(loader, null);
			}
			Assert.True(done);
		}
		finally
		{
			http.Stop();
		}
		Assert.Equal(bundle, File.ReadAllBytes(AssetConst.localCacheURI + "Test/Box.unity3d"));
		Assert.False(File.Exists(AssetConst.localCacheURI + "Test/Box.unity3d.pack"));
		Assert.Contains(line, File.ReadAllText(AssetConst.localCacheURI + "md5.txt"));
		Assert.Equal("1.0.2", File.ReadAllText(AssetConst.localCacheURI + "version.txt"));
		Assert.Equal("Box", AssetMgr.instance.GetAsset<GameObject>("Test/Box", AssetType.def).name);
	}

	[Fact]
	public void VersionMgr_FirstInstall_UnzipsThenDecompressesPacks()
	{
		Fresh(true);
		byte[] bundle = Bundle("Box.prefab", BOX);
		byte[] pack = LZ4Pickler.Pickle(bundle);
		string line = "Test/Box.unity3d;" + Md5(bundle) + ";" + Md5(pack) + ";" + pack.Length;
		MemoryStream ms = new MemoryStream();
		using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
		{
			foreach (KeyValuePair<string, byte[]> kv in new Dictionary<string, byte[]> { { "md5.txt", Utf8(line) }, { "version.txt", Utf8("1.0.1") }, { "Test/Box.unity3d.pack", pack } })
			{
				using (Stream s = zip.CreateEntry(kv.Key).Open())
				{
					s.Write(kv.Value, 0, kv.Value.Length);
				}
			}
		}
		Cache("And.zip", ms.ToArray());
		typeof(VersionMgr).GetMethod("OnDownLoaded", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(VersionMgr.instance, new object[] { true });
		for (int i = 0; i < 500 && File.Exists(AssetConst.localCacheURI + "And.zip"); i++)
		{
			Thread.Sleep(20);
		}
		Assert.Equal(bundle, File.ReadAllBytes(AssetConst.localCacheURI + "Test/Box.unity3d"));
		Assert.False(File.Exists(AssetConst.localCacheURI + "Test/Box.unity3d.pack"));
		Assert.Equal(line, File.ReadAllText(AssetConst.localCacheURI + "md5.txt"));
		Assert.Equal("1.0.1", File.ReadAllText(AssetConst.localCacheURI + "version.txt"));
	}

	[Fact]
	public void ZIPHelper_UnpacksWithProgress_KeepsEntriesInside()
	{
		TestEnv.Fresh();
		string dir = AssetConst.localCacheURI;
		MemoryStream ms = new MemoryStream();
		using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
		{
			foreach (string name in new[] { "a.txt", "sub/b.txt", "../out.txt" })
			{
				using (StreamWriter w = new StreamWriter(zip.CreateEntry(name).Open()))
				{
					w.Write(name == "a.txt" ? "abc" : "12345");
				}
			}
		}
		File.WriteAllBytes(dir + "x.zip", ms.ToArray());
		List<string> progress = new List<string>();
		ZIPHelper.DecompressZip(dir + "x.zip", dir, (cur, total) => progress.Add(cur + "/" + total), Thread.CurrentThread);
		Assert.Equal(new[] { "0/13", "3/13", "8/13" }, progress);
		Assert.Equal("abc", File.ReadAllText(dir + "a.txt"));
		Assert.Equal("12345", File.ReadAllText(dir + "sub/b.txt"));
		Assert.False(File.Exists(Path.Combine(dir, "../out.txt")));
	}

	[Fact]
	public void AssetConst_PathRules()
	{
		TestEnv.Fresh();
		Assert.Equal(Application.persistentDataPath + "/And/", AssetConst.localCacheURI);
		Assert.Equal("file://" + Application.persistentDataPath + "/And/", AssetConst.www_localCacheURI);
		Assert.Equal("file://" + Application.streamingAssetsPath + "/", AssetConst.www_localStreamURI);
		Assert.Equal(AssetType.main, (AssetType)AssetConst.GetAssetType("MAIN/UI_LoadPanel"));
		Assert.Equal(AssetType.terrain, (AssetType)AssetConst.GetAssetType("Terrains/1001"));
		Assert.Equal(AssetType.def, (AssetType)AssetConst.GetAssetType("GUI/UI_Main"));
		Assert.True(AssetConst.IsAppSources("Font/font_cn"));
		Assert.False(AssetConst.IsAppSources("Texture/hero"));
		Assert.True(AssetConst.IsPackBundle(AssetType.atlas));
		Assert.False(AssetConst.CanUnLoadAsset("Scenes/city_01"));
		Assert.True(AssetConst.CanUnLoadAsset("Texture/hero"));
		Assert.Equal("Scenes/city_com", AssetConst.GetAssetDir(AssetType.scene) + AssetConst.GetSceneCom(AssetConst.GetSceneGroup("city_01")));
		Assert.Equal("Lua/", AssetConst.GetAssetDir((AssetType)AssetConst.GetAssetType("Lua/Common/Global")));
		Assert.Throws<NotSupportedException>(() => UtResOB.Instance.Decrypt("x"));
	}
}
