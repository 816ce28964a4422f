/*
 * Boots the whole start flow with Player.Boot against a local HttpServer that serves version
 * files, asset packs and the first-install zip. It checks update checks, downloads, unzipping,
 * dialogs and the Lua entry point. Run gives each test a fresh data folder, a free port and a
 * capture of Console.Out, where the server's request log and the game's log lines meet, so
 * assertions match text in that output. Frames are stepped until a marker line or a UI object
 * appears; most runs end at the "[Log] Main(false)" line. Dialogs are driven through
 * UICamera.Notify on objects found by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Core;
using UnityEngine;
using Xunit;

/// <summary>The runs of the start: Player.Boot against an in-process HttpServer, frames stepped until the run shows its end.</summary>
public class StartTests
{
	/// <summary>
	/// One boot's fixture; disposing it stops the server and restores Console.Out.
	/// </summary>
	sealed class Run : IDisposable
	{
		/// <summary>
		/// Field initializers run before the constructor body, so Fresh has reset the engine and
		/// created data before files is placed under it.
		/// </summary>
		public readonly string data = TestEnv.Fresh(), files;
		public readonly int port = TestEnv.FreePort();
		readonly StringWriter _out = new StringWriter();
		readonly TextWriter _syncOut;
		readonly TextWriter _oldOut = Console.Out;
		/// <summary>
		/// _flag and _updateUrl are passed through to HttpServer; the Flag1 test uses 1 with an app
		/// URL.
		/// </summary>
		readonly int _flag;
		readonly string _updateUrl;
		HttpServer _server;

		public Run(int flag = 0, string updateUrl = null)
		{
			files = Path.Combine(data, "server");
			Directory.CreateDirectory(files);
			_flag = flag;
			_updateUrl = updateUrl;
			AssetMgr.instance.Clear();
			VersionMgr.instance.Clear();
			// A process runs one boot; the singleton's last download plan would leak into the next test's.
			foreach (string name in new[] { "_updateSize", "patchLoader" })
			{
				FieldInfo f = typeof(VersionMgr).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
				// Value-type fields go back to their default, zero for a size, and reference
				// fields to null.
				f.SetValue(VersionMgr.instance, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
			}
			// Every write to Console.Out now goes through the synchronized wrapper, and output
			// reads under the same lock.
			_syncOut = TextWriter.Synchronized(_out);
			Console.SetOut(_syncOut);
		}

		// The synchronized writer locks itself while it writes.
		public string output { get { lock (_syncOut) return _out.ToString(); } }

		public void StartServer()
		{
			// Not started in the constructor, so a test can boot first and bring the server up
			// later, as the server-down tests do.
			_server = new HttpServer(port, files, _flag, _updateUrl);
			_server.Start();
		}

		public void Boot(bool local = false, bool carrier = false)
		{
			string url = "http://127.0.0.1:" + port + "/";
			// Both the API and the update base point at this run's server.
			Player.Boot(new PlayerSettings { localAssets = local, carrier = carrier, api = url, update = url });
		}

		public bool Until(Func<bool> done)
		{
			// Up to 5000 frames, each after a 1 ms sleep so work outside the frame loop can
			// advance; it returns false if done never turns true, and callers pass output as the
			// failure message.
			return FrameLoop.RunUntil(() => { Thread.Sleep(1); return done(); }, 5000);
		}

		public bool UntilMain() { return Until(() => output.Contains("[Log] Main(false)")); }

		public void Dispose()
		{
			if (_server != null) _server.Stop();
			Console.SetOut(_oldOut);
		}
	}

	/// <summary>
	/// The dialog text expected for network and file failures in the tests below.
	/// </summary>
	static readonly string Msg = "網絡連接失敗，請點擊確定重新連接";

	static Dictionary<string, byte[]> Scripts()
	{
		// Both bundles wrap the repository's own Lua sources, so a run with them reaches the real
		// Main.
		string res = Path.Combine(TestEnv.assets, "Resources");
		return new Dictionary<string, byte[]>
		{
			{ "Lua/Main.unity3d", UpdateData.Lua("Main", File.ReadAllText(Path.Combine(res, "Lua/Main.lua"))) },
			{ "Lua/Common/Global.unity3d", UpdateData.Lua("Global", File.ReadAllText(Path.Combine(res, "Lua/Common/Global.lua"))) },
		};
	}

	/// <summary>The first active object named as path's first part, then the rest of path under it.</summary>
	static GameObject Find(string path)
	{
		// At most two parts: the first names a root found by GameObject.Find, the rest is a path
		// below it; a missing object leads to a NullReferenceException.
		string[] parts = path.Split(new[] { '/' }, 2);
		GameObject go = GameObject.Find(parts[0]);
		return parts.Length == 1 ? go : go.transform.Find(parts[1]).gameObject;
	}

	static string Text(string path) { return Find(path).GetComponent<UILabel>().text; }

	static void Click(string path) { UICamera.Notify(Find(path), "OnClick", null); }

	/// <summary>
	/// Cached files live under the data folder's And subfolder.
	/// </summary>
	static string Cache(Run r, string file) { return File.ReadAllText(Path.Combine(r.data, "And", file)); }

	[Fact]
	public void LocalAssets_BootReachesLuaMain()
	{
		using (Run r = new Run())
		{
			r.Boot(local: true);
			Assert.True(r.UntilMain(), r.output);
			// GetMainUICamera resolves to the UICamera on the UIRootPrefab's camera child.
			Assert.Same(Find("UIRootPrefab/Camera").GetComponent<UICamera>(), Core.Utilities.UIUtil.GetMainUICamera());
			GameConfig.instance.cameraDistance = 14;
			Scene.instance.CameraResetDefault();
			Assert.Equal(11f, GameConfig.instance.cameraDistance);
		}
	}

	[Fact]
	public void Update_SameVersion_ChecksPreloadsFromCacheAndPostsActivation()
	{
		using (Run r = new Run())
		{
			// Server and cache hold the same version, so nothing is downloaded, and the two listed
			// scripts are preloaded from the cache.
			UpdateData.Server(r.files, "1.0.1", Scripts());
			UpdateData.Cache(r.data, "1.0.1", "Lua/Main\nLua/Common/Global\n", Scripts());
			r.StartServer();
			r.Boot();
			Assert.True(r.UntilMain(), r.output);
			// The check query carries the channel id and the cached version.
			Assert.Contains("GET /server/checkUpdate?channel_id=803&ver=1.0.1", r.output);
			// The activation post may arrive after the Main line, so it gets its own wait.
			Assert.True(r.Until(() => r.output.Contains("POST log/activation")), r.output);
			// The state label counts against the two preload entries.
			Assert.Contains("[UILabel lbl_state] 加載資源中 1/2", r.output);
			Assert.DoesNotContain("[Error]", r.output);
		}
	}

	[Fact]
	public void Update_NewerVersion_AsksOnCarrier_DownloadsOnlyChangedPacks_UpdatesListsAndLogs()
	{
		using (Run r = new Run())
		{
			// v2 changes Global and adds a sound bundle with a 16-byte text file; Main stays as
			// cached.
			Dictionary<string, byte[]> v2 = Scripts();
			v2["Lua/Common/Global.unity3d"] = UpdateData.Lua("Global", "globalLoaded = 2");
			v2["Sound/bgm.unity3d"] = UpdateData.Bundle("bgm.ogg", new byte[600 * 1024]);
			v2["Sound/bgm.txt"] = new byte[16];
			UpdateData.Server(r.files, "1.0.2", v2);
			UpdateData.Cache(r.data, "1.0.1", "Lua/Main\nLua/Common/Global\n", Scripts());
			r.StartServer();
			// On a carrier network a dialog asks before anything is fetched; the size shown is
			// dominated by the 600 KiB sound payload, 614400 / 1048576 ≈ 0.59 MB.
			r.Boot(carrier: true);
			Assert.True(r.Until(() => GameObject.Find("btn_cancel") != null), r.output);
			Assert.Equal("發現新資源，需下載 0.59MB", Text("txt_label"));
			Assert.DoesNotContain("GET And/Sound", r.output);
			Click("btn_ok");
			Assert.True(r.UntilMain(), r.output);
			// Server files are named by the MD5 of their packed bytes; only the changed Global and
			// the new sound are fetched, not Main.
			Assert.Contains("GET And/Lua/Common/" + UpdateData.Md5(UpdateData.Pack(v2["Lua/Common/Global.unity3d"])) + ".unity3d 200", r.output);
			Assert.Contains("GET And/Sound/", r.output);
			Assert.DoesNotContain("GET And/Lua/" + UpdateData.Md5(UpdateData.Pack(v2["Lua/Main.unity3d"])), r.output);
			// The download is unpacked in place: the stored bytes equal the bundle, and no .pack
			// file is left.
			Assert.Equal(v2["Sound/bgm.unity3d"], File.ReadAllBytes(Path.Combine(r.data, "And/Sound/bgm.unity3d")));
			// version.txt and md5.txt take the server's values once the update is done.
			Assert.Equal("1.0.2", Cache(r, "version.txt"));
			Assert.Equal(UpdateData.Md5List(v2), Cache(r, "md5.txt"));
			Assert.False(File.Exists(Path.Combine(r.data, "And/Sound/bgm.unity3d.pack")));
			Assert.True(r.Until(() => r.output.Contains("update_status=1")), r.output);
			// update_status=0 is logged before update_status=1.
			Assert.True(r.output.IndexOf("update_status=0") < r.output.IndexOf("update_status=1"), r.output);
		}
	}

	[Fact]
	public void Recheck_NewerVersion_TearsDownDownloadsAndRestartsToLuaMain()
	{
		using (Run r = new Run())
		{
			UpdateData.Server(r.files, "1.0.2", Scripts());
			UpdateData.Cache(r.data, "1.0.2", "Lua/Main\nLua/Common/Global\n", Scripts());
			r.StartServer();
			r.Boot();
			Assert.True(r.UntilMain(), r.output);
			// After Main, the server moves to 1.0.3 with a changed Global; RecheckUpdate is
			// expected to take it and run Main a second time.
			Dictionary<string, byte[]> v3 = Scripts();
			v3["Lua/Common/Global.unity3d"] = UpdateData.Lua("Global", "globalLoaded = 3");
			UpdateData.Server(r.files, "1.0.3", v3);
			AssetsBehaviour.instance.RecheckUpdate(null);
			Assert.True(r.Until(() => r.output.Split('\n').Count(l => l == "[Log] Main(false)") == 2), r.output);
			Assert.Equal("1.0.3", Cache(r, "version.txt"));
		}
	}

	[Fact]
	public void FirstInstall_ResumesZip_Unzips_ThenChecksUpdate()
	{
		using (Run r = new Run())
		{
			Dictionary<string, byte[]> b = Scripts();
			// A 16 MiB sound bundle makes the first-install zip large; its first 100 bytes are
			// written beforehand as an earlier, stopped download.
			b["Sound/bgm.unity3d"] = UpdateData.Bundle("bgm.ogg", new byte[16 << 20]);
			UpdateData.FirstInstall(r.files, "1.0.1", "Lua/Main\nLua/Common/Global\n", b);
			UpdateData.Server(r.files, "1.0.1", b);
			byte[] zip = File.ReadAllBytes(Path.Combine(r.files, UpdateData.FirstInstallZip));
			TestEnv.Write(r.data, "And/And.zip", zip.Take(100).ToArray());
			r.StartServer();
			r.Boot();
			Assert.True(r.UntilMain(), r.output);
			// The server answers with 206 for the remaining bytes, from offset 100 on.
			Assert.Contains(string.Format("206 ({0} bytes from 100)", zip.Length - 100), r.output);
			Assert.Contains("[UILabel lbl_state] 解壓資源中", r.output);
			// After unzipping, the version is checked against the server, and md5md5.txt is not
			// fetched.
			Assert.Contains("GET And/version.txt", r.output);
			Assert.DoesNotContain("GET And/md5md5.txt", r.output);
			Assert.Equal("1.0.1", Cache(r, "version.txt"));
			Assert.Equal(UpdateData.Md5List(b), Cache(r, "md5.txt"));
			// The unzipped Global matches the original bundle, and neither its .pack file nor the
			// zip remains.
			Assert.Equal(Scripts()["Lua/Common/Global.unity3d"], File.ReadAllBytes(Path.Combine(r.data, "And/Lua/Common/Global.unity3d")));
			Assert.False(File.Exists(Path.Combine(r.data, "And/Lua/Common/Global.unity3d.pack")));
			Assert.False(File.Exists(Path.Combine(r.data, "And/And.zip")));

			// Started again, as the stall dialog's OK does, the loader counts only the new try's bytes and is done.
			object loader = typeof(VersionMgr).GetField("dataLoader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(VersionMgr.instance);
			loader.GetType().GetMethod("StartDownload").Invoke(loader, null);
			FieldInfo done = loader.GetType().GetField("isDone", BindingFlags.NonPublic | BindingFlags.Instance);
			// Polled with SpinWait on this thread rather than by stepping frames, for up to 5
			// seconds.
			Assert.True(SpinWait.SpinUntil(() => (bool)done.GetValue(loader), 5000));
		}
	}

	[Fact]
	public void Flag1_ConfirmOk_OpensUpdateUrlAndQuits()
	{
		// Server flag 1 with an app URL; the cache's preload list is empty.
		using (Run r = new Run(1, "http://127.0.0.1/app"))
		{
			UpdateData.Cache(r.data, "1.0.1", "", Scripts());
			r.StartServer();
			r.Boot();
			Assert.True(r.Until(() => GameObject.Find("btn_ok") != null), r.output);
			Assert.Equal("發現新版本，請更新後再進入遊戲", Text("txt_label"));
			// OK opens the URL and quits the application.
			Click("btn_ok");
			Assert.Equal("http://127.0.0.1/app", Application.lastOpenedURL);
			Assert.True(Application.isQuitting);
		}
	}

	[Fact]
	public void ServerDown_ErrorDialog_OkRetriesOnceServerIsBack()
	{
		using (Run r = new Run())
		{
			UpdateData.Server(r.files, "1.0.1", Scripts());
			UpdateData.Cache(r.data, "1.0.1", "", Scripts());
			// The server starts only after boot, so the first request fails and the error dialog
			// shows, with a cancel button that quits.
			r.Boot();
			Assert.True(r.Until(() => GameObject.Find("btn_ok") != null), r.output);
			Assert.Equal(Msg, Text("txt_label"));
			Assert.Equal("退出遊戲", Text("btn_cancel/Label"));
			r.StartServer();
			// OK retries the same step, which is now answered.
			Click("btn_ok");
			Assert.True(r.UntilMain(), r.output);
		}
	}

	[Fact]
	public void FirstInstall_ServerDown_ErrorDialog_OkDownloadsOnceServerIsBack_BrokenZipAsksRestart()
	{
		using (Run r = new Run())
		{
			UpdateData.FirstInstall(r.files, "1.0.1", "Lua/Main\nLua/Common/Global\n", Scripts());
			UpdateData.Server(r.files, "1.0.1", Scripts());
			r.Boot();
			Assert.True(r.Until(() => GameObject.Find("btn_ok") != null), r.output);
			Assert.Equal(Msg, Text("txt_label"));
			r.StartServer();
			Click("btn_ok");
			Assert.True(r.UntilMain(), r.output);
			// The zip was served once, on the retry.
			Assert.Single(r.output.Split('\n'), l => l.StartsWith("[Server] GET " + UpdateData.FirstInstallZip));
		}
		using (Run r = new Run())
		{
			// A 100-byte zero file served as the zip cannot be unzipped, which leads to the
			// restart dialog.
			TestEnv.Write(r.files, UpdateData.FirstInstallZip, new byte[100]);
			r.StartServer();
			r.Boot();
			Assert.True(r.Until(() => GameObject.Find("btn_ok") != null), r.output);
			Assert.Equal("解壓失败，請重啟遊戲", Text("txt_label"));
		}
	}

	[Theory]
	[InlineData("missing")]
	[InlineData("changed")]
	[InlineData("unpack fails")]
	public void MissingOrBadFile_ErrorDialog_CancelQuits(string fault)
	{
		using (Run r = new Run())
		{
			Dictionary<string, byte[]> v2 = Scripts();
			v2["Lua/Common/Global.unity3d"] = UpdateData.Lua("Global", "globalLoaded = 2");
			UpdateData.Server(r.files, "1.0.2", v2);
			// The served name is the MD5 of the packed changed Global, the file the update needs.
			string served = Path.Combine(r.files, "And/Lua/Common/" + UpdateData.Md5(UpdateData.Pack(v2["Lua/Common/Global.unity3d"])) + ".unity3d");
			// "missing" deletes it, "changed" replaces it with 10 bytes, and "unpack fails" turns
			// the cached Global into a folder of the same name.
			if (fault == "missing") File.Delete(served);
			if (fault == "changed") File.WriteAllBytes(served, new byte[10]);
			UpdateData.Cache(r.data, "1.0.1", "", Scripts());
			string cached = Path.Combine(r.data, "And/Lua/Common/Global.unity3d");
			if (fault == "unpack fails") { File.Delete(cached); Directory.CreateDirectory(cached); }
			r.StartServer();
			r.Boot();
			Assert.True(r.Until(() => GameObject.Find("btn_cancel") != null), r.output);
			Assert.Equal(Msg, Text("txt_label"));
			// In each case the cached version stays 1.0.1.
			Assert.Equal("1.0.1", Cache(r, "version.txt"));
			if (fault == "missing")
			{
				// The same loader, asked again once the file is there, starts afresh.
				UpdateData.Server(r.files, "1.0.2", v2);
				VersionMgr.instance.UpdateNextVersion();
				// OnLoaded:flg=True marks the second load as successful.
				Assert.True(r.Until(() => r.output.Contains("OnLoaded:flg=True")), r.output);
			}
			// Cancel on the error dialog quits.
			Click("btn_cancel");
			Assert.True(Application.isQuitting);
		}
	}

	[Fact]
	public void Alert_FiveTitleTaps_OpenLogPanel_ListsAndClearsErrors_OkRunsCallback()
	{
		using (Run r = new Run())
		{
			r.Boot(local: true);
			Assert.True(r.UntilMain(), r.output);
			Debug.LogError("first error");
			bool ok = false;
			AssetsBehaviour.Alert("title", "message", () => ok = true, true);
			// Four taps leave the log panel closed; the fifth opens it.
			for (int i = 0; i < 4; i++) Click("txt_title");
			Assert.Null(GameObject.Find("UI_LogPanel(Clone)"));
			Click("txt_title");
			UITextList list = GameObject.Find("txt_log").GetComponent<UITextList>();
			// The panel lists errors logged before it opened, adds new ones at the end, and clear
			// empties the list.
			Assert.Contains("first error", string.Concat(list.paragraphs));
			Debug.LogError("second error");
			Assert.Contains("second error", list.paragraphs.Last());
			Click("btn_clear");
			Assert.Empty(list.paragraphs);
			// OK on the alert runs its callback.
			Click("btn_ok");
			Assert.True(ok);
		}
	}
}
