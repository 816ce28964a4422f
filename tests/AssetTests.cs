/*
 * Exercises the asset layer against files written to disk. Each test rebuilds the engine through
 * Fresh or TestEnv.Fresh, writes prefabs, text, terrain, Lua or cached bundles into Resources or
 * the local cache, then reads them back through AssetMgr, Resourcer, MapTerrain, ZIPHelper and
 * AssetConst. AssetMgr is a shared singleton, so Fresh clears it and sets its mode first, and
 * Dispose clears it again after every test. Terrain builds the small map that NetTests also loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using AlvaNia.Scene;
using Core;
using Core.Utilities;
using UnityEngine;
using Xunit;

public class AssetTests : IDisposable
{
	/// <summary>
	/// Prefab text as JSON: a root named Box with a single child Lid, which the loading tests look
	/// up to prove the hierarchy survived.
	/// </summary>
	static readonly byte[] BOX = Encoding.UTF8.GetBytes("{\"name\":\"Box\",\"children\":[{\"name\":\"Lid\"}]}");
	/// <summary>
	/// Path of the Resources folder under the temporary Assets folder; Fresh sets it and Res uses
	/// it, so Res must not run before Fresh.
	/// </summary>
	static string _res;

	/// <summary>Fresh engine and AssetMgr, a GameConfig, then a temporary Assets folder whose Resources the test fills.</summary>
	static void Fresh(bool useUpdate)
	{
		TestEnv.Fresh();
		TestEnv.Main(null);
		AssetMgr.instance.Clear();
		// The tests show the two modes: false reads everything from Resources, while true loads
		// Test/Box from a cached bundle and only MAIN paths from Resources.
		AssetMgr.useUpdate = useUpdate;
		string assets = Path.Combine(Application.persistentDataPath, "Assets");
		_res = Path.Combine(assets, "Resources");
		Application.dataPath = assets;
	}

	/// <summary>
	/// xUnit builds a new instance for each test and calls Dispose after it, so this resets the
	/// AssetMgr singleton and its mode before the next test runs.
	/// </summary>
	public void Dispose()
	{
		AssetMgr.instance.Clear();
		AssetMgr.useUpdate = false;
	}

	static void Res(string path, byte[] data) { TestEnv.Write(_res, path, data); }

	static byte[] Utf8(string s) { return Encoding.UTF8.GetBytes(s); }

	/// <summary>
	/// Writes a bundle holding Box.prefab to Test/Box.unity3d in the local cache, where update mode
	/// finds Test/Box.
	/// </summary>
	static void CacheBox() { TestEnv.Write(AssetConst.localCacheURI, "Test/Box.unity3d", UpdateData.Bundle("Box.prefab", BOX)); }

	/// <summary>8x8 cells of 0.5; a wall at grid column 4 with one gap at row 7.</summary>
	internal static byte[] Terrain()
	{
		// A 16-byte header is followed by one byte per row: width 8 at offset 0, height 8 at
		// offset 4, and bytes 8 to 15 left zero.
		byte[] data = new byte[16 + 8];
		BitConverter.GetBytes(8).CopyTo(data, 0);
		BitConverter.GetBytes(8).CopyTo(data, 4);
		for (int row = 0; row < 8; row++)
		{
			// Each byte is a row of 8 cells, one bit per column. 0xEF is 0xFF with only bit 4
			// (0x10) clear, which is the wall cell, while row 7 keeps every bit set and so holds
			// the gap.
			data[16 + row] = (byte)(row == 7 ? 0xFF : 0xEF);
		}
		return data;
	}

	[Fact]
	public void LocalMode_LoadsPrefabTextTerrainAndLuaFromResources()
	{
		Fresh(false);
		Res("Test/Box.prefab", BOX);
		Res("Test/Note.txt", Utf8("hello"));
		Res("Terrains/Test_map.bytes", Terrain());
		Res("Lua/Common/Test.lua", Utf8("x = 1"));
		// Finding Lid shows the prefab JSON was built together with its child.
		Assert.NotNull(AssetMgr.instance.GetAsset<GameObject>("Test/Box", AssetType.def).transform.Find("Lid"));
		Assert.Equal("hello", AssetMgr.instance.GetAsset<TextAsset>("Test/Note", AssetType.def).text);
		Assert.Equal(Terrain(), Resourcer.GetBytes("Terrains", "Test_map"));
		// A terrain name with no file yields null rather than throwing.
		Assert.Null(Resourcer.GetBytes("Terrains", "Test_none"));
		// The Lua loader resolves names under Resources/Lua, so Common/Test.lua reads the file
		// written as Lua/Common/Test.lua.
		Assert.Equal("x = 1", Encoding.UTF8.GetString(new LuaLoadFileMTJ().ReadFile("Common/Test.lua")));
	}

	[Fact]
	public void UpdateMode_LoadsBundleFromCache_MainFromResources_UnloadsOnlyWhenLastUserLetsGo()
	{
		Fresh(true);
		CacheBox();
		Res("MAIN/Test_Panel.prefab", Utf8("{\"name\":\"Panel\"}"));
		GameObject a = AssetMgr.instance.GetAsset<GameObject>("Test/Box", AssetType.def);
		// Asking twice returns the same object. The first UnLoadAsset below leaves the bundle
		// loaded and the second frees it, matching these two GetAsset calls.
		Assert.Same(a, AssetMgr.instance.GetAsset<GameObject>("Test/Box", AssetType.def));
		Assert.NotNull(a.transform.Find("Lid"));
		// In update mode only MAIN paths come from Resources, and the object is expected to take
		// the file's name, Test_Panel, not the Panel name inside its JSON.
		Assert.Equal("Test_Panel", Resourcer.GetAsset<GameObject>("MAIN/Test_Panel").name);
		Assert.Null(Resourcer.GetAsset<GameObject>("Test/None"));
		List<string> logs = TestEnv.Logs();
		// GC(true) is expected to log a line naming the loaded Test/Box.
		AssetMgr.instance.GC(true);
		Assert.Contains(logs, l => l.Contains("Test/Box:"));
		AssetMgr.instance.UnLoadAsset("Test/Box", true);
		// Assert.True(a) relies on Unity's object-to-bool conversion, which turns false once the
		// object is destroyed.
		Assert.True(a);
		Assert.NotNull(AssetMgr.instance.GetAssetsAB("Test/Box"));
		AssetMgr.instance.UnLoadAsset("Test/Box", true);
		Assert.False(a);
		Assert.Null(AssetMgr.instance.GetAssetsAB("Test/Box"));
		GameObject kept = new GameObject("Kept");
		Assert.True(AssetMgr.instance.RegisterDontDestroyObject("kept", kept));
		// Clear is expected to destroy even an object registered to survive. Destruction happens
		// at frame end, hence the Step before the check.
		AssetMgr.instance.Clear();
		FrameLoop.Step();
		Assert.False(kept);
	}

	[Fact]
	public void Resourcer_GetsUnderParent_PooledInstanceHandedOutAgain_RecycleAndDestroyLetGo()
	{
		Fresh(true);
		CacheBox();
		Transform parent = new GameObject("Parent").transform;
		GameObject a = Resourcer.Get("Test", "Box");
		// Recycle with true deactivates the instance and keeps it for reuse.
		Resourcer.Recycle(a, true);
		Assert.False(a.activeSelf);
		// The pooled instance is handed out again, reactivated and moved under the given parent.
		Assert.Same(a, Resourcer.Get("Test", "Box", parent));
		Assert.True(a.activeSelf);
		Assert.Same(parent, a.transform.parent);
		Assert.NotNull(a.transform.Find("Lid"));
		// With the pool empty again, a second request must build a new instance.
		GameObject b = Resourcer.Get("Test", "Box", parent);
		Assert.NotSame(a, b);
		// Recycle with false destroys the instance instead of pooling it; the bundle stays loaded
		// because b still uses it.
		Resourcer.Recycle(a, false);
		FrameLoop.Step();
		Assert.False(a);
		Assert.NotNull(AssetMgr.instance.GetAssetsAB("Test/Box"));
		UnityEngine.Object.Destroy(b);
		FrameLoop.Step();
		// Destroying b and letting Resourcer.Step run releases the last use, so the bundle is gone
		// afterwards.
		Resourcer.Step();
		Assert.Null(AssetMgr.instance.GetAssetsAB("Test/Box"));
	}

	[Fact]
	public void MapTerrain_FindsPathAroundWall_ObstacleClosesAndOpensPassage()
	{
		Fresh(false);
		Res("Terrains/Test_map.bytes", Terrain());
		// Four Int32 values, 16 bytes in the machine's byte order, written as the obstacle file
		// for Test_map.
		Res("Terrains/Test_map_obstacle.bytes", new[] { 1, 1, 4, 7 }.SelectMany(BitConverter.GetBytes).ToArray());
		// InitObstacle takes no map name, so the private current-map id of the SceneManager
		// singleton is set to Test_map through reflection, without a scene change.
		typeof(SceneManager).GetField("_curMapSceneId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(SceneManager.GetIns(), "Test_map");
		MapTerrain terrain = MapTerrain.GetInstance();
		terrain.InitTerrain("Test_map");
		terrain.InitObstacle();
		Vector3 from = new Vector3(0.5f, 0, 0.5f);
		Vector3 to = new Vector3(0.5f, 0, 3.5f);

		// The straight line from (0.5, 0, 0.5) to (0.5, 0, 3.5) must count as blocked, while the
		// one to (3, 0, 0.5) must not.
		Assert.False(terrain.IsWalkPath(from, to));
		Assert.True(terrain.IsWalkPath(from, new Vector3(3f, 0, 0.5f)));
		string path = terrain.FindPath(from, to);
		// Path points are written as x,y,z times 100, so the target (0.5, 0, 3.5) appears as
		// 50,0,350, and the route must pass (3.5, 0, 2.0) to get round the wall.
		Assert.EndsWith("50,0,350", path);
		Assert.Contains("350,0,200", path);
		// Closing obstacle 1 leaves no route and gives an empty string; reopening it must restore
		// the identical path.
		terrain.ChangeObstacleState(1, false);
		Assert.Equal(string.Empty, terrain.FindPath(from, to));
		terrain.ChangeObstacleState(1, true);
		Assert.Equal(path, terrain.FindPath(from, to));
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
		// There is one report per entry, each giving the uncompressed bytes of the entries before
		// it out of 13 (3 + 5 + 5). The escaping ../out.txt counts toward the total but is never
		// written.
		Assert.Equal(new[] { "0/13", "3/13", "8/13" }, progress);
		Assert.Equal("abc", File.ReadAllText(dir + "a.txt"));
		Assert.Equal("12345", File.ReadAllText(dir + "sub/b.txt"));
		// An entry whose name climbs out with .. must not land outside dir.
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
		// Decrypt is expected to throw NotSupportedException rather than return data.
		Assert.Throws<NotSupportedException>(() => UtResOB.Instance.Decrypt("x"));
	}
}
