/*
 * Checks the data, persistence, download, time and threading helpers one at a time, mostly through
 * public calls. Reflection with the Any flags is used where a singleton or private field must be
 * reset or an internal type reached. Each test starts from TestEnv.Fresh, whose returned folder is
 * where UserConfig and IOStream files land. Download tests serve files from a local HttpServer
 * (Serve) or a one-shot raw socket (Raw), and drive WebLoader either on its own thread or by
 * calling Step, so every wait is bounded by SpinWait timeouts or loop counts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Core;
using Core.IO;
using Core.Manager;
using Core.Utilities;
using UnityEngine;
using Xunit;

public class DataTests
{
	/// <summary>
	/// Covers private and static members alike, so singleton fields and private state can be
	/// reached below.
	/// </summary>
	const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

	[Fact]
	public void UserConfig_SavesUnderUser_NewInstanceReadsBack_EntryHoldingSeparatorDropped()
	{
		string dir = TestEnv.Fresh();
		// UserConfig keeps its singleton in a static field. Nulling it forces GetInstance to build
		// a new object, which must then load from disk.
		FieldInfo instance = typeof(UserConfig).GetField("instance", Any);
		instance.SetValue(null, null);
		UserConfig cfg = UserConfig.GetInstance();
		Assert.Equal("", cfg.GetValue("music"));
		cfg.SetConfig("music", "1");
		// Setting the same key twice keeps the last value, 0.
		cfg.SetConfig("music", "0");
		cfg.SetConfig("server", "127.0.0.1:8080");
		cfg.Save();
		Assert.True(File.Exists(dir + "/User/user_config.bytes"));
		instance.SetValue(null, null);
		UserConfig back = UserConfig.GetInstance();
		Assert.NotSame(cfg, back);
		Assert.Equal("0", back.GetValue("music"));
		// The value containing ':' is not read back, so server comes back empty while music
		// survives.
		Assert.Equal("", back.GetValue("server"));
	}

	[Fact]
	public void GamePrefs_StoresUnderPrefix_DeleteKeyThere_DeleteAllClearsEveryKey()
	{
		TestEnv.Fresh();
		GamePrefs.SetInt("lv", 3);
		GamePrefs.SetString("name", "a");
		// GamePrefs stores each key with a leading underscore, so lv lands in PlayerPrefs as _lv.
		Assert.Equal(3, PlayerPrefs.GetInt("_lv"));
		Assert.False(PlayerPrefs.HasKey("lv"));
		Assert.Equal("a", GamePrefs.GetString("name"));
		GamePrefs.DeleteKey("lv");
		Assert.False(PlayerPrefs.HasKey("_lv"));
		PlayerPrefs.SetInt("zoom", 1);
		// DeleteAll is expected to wipe every PlayerPrefs key, including zoom, which was set
		// without the prefix.
		GamePrefs.DeleteAll();
		Assert.False(PlayerPrefs.HasKey("zoom") || GamePrefs.HasKey("name"));
	}

	[Fact]
	public void VersionData_RoundTrip_NextVersionAndSizes_UpdateVersionAndAppShowVersion()
	{
		TestEnv.Fresh();
		// Semicolon-separated fields. The fourth lists version=size pairs, here versions 3, 4 and
		// 5 with sizes 120, 80 and 50.
		const string line = "default;2;1.1;3=120,4=80,5=50;1.1.2;7;";
		VersionData v = new VersionData().SetData(line);
		Assert.Equal(line, v.GetData());
		Assert.False(v.initVersioned);
		// updateVersion is the last listed version, 5. The next after 3 is 4, and after 5 there is
		// none, which gives -1.
		Assert.Equal(5, v.updateVersion);
		Assert.Equal(4, v.GetNextVersion(3));
		Assert.Equal(-1, v.GetNextVersion(5));
		// The size still to fetch from version 3 is that of the versions after it, 80 + 50 = 130;
		// an unknown version gives 0.
		Assert.Equal(130, v.GetUpdateVersionSize(3));
		Assert.Equal(0, v.GetUpdateVersionSize(9));

		VersionData patch = new VersionData();
		// Deriving from v with both flags false bumps updateVersion from 5 to 6 and the last part
		// of the show version from 1.1.2 to 1.1.3.
		patch.UpdateVersion(v, false, false);
		Assert.Equal(6, patch.updateVersion);
		Assert.Equal("1.1.3", patch.updateShowVersion);
		patch.AddVersionSize(6, 40);
		// Adding size 40 for version 6 through patch makes v report 6 as the next after 5, so
		// patch writes into the same size table that v reads.
		Assert.Equal(6, v.GetNextVersion(5));

		VersionData app = v.Clone();
		app.UpdateAppVersion(v);
		app.UpdateAppShowVersion(v);
		// The expected line shows the app bump: the second field goes from 2 to 3, 1.1 becomes
		// 1.2, and the show version restarts at 1.2.0.
		app.UpdateVersion(v, true, true);
		Assert.Equal("default;3;1.2;6;1.2.0;7;", app.GetData());

		VersionData first = new VersionData();
		// A fresh object counts as never versioned and round-trips through its defaults.
		Assert.True(first.initVersioned);
		Assert.Equal("default;1;1.0;1=0;1.0.0;1;", new VersionData().SetData(first.GetData()).GetData());
	}

	[Fact]
	public void AssetFileInfo_ParseLine_LoadFromText_SaveAndLoadAssetFileList()
	{
		TestEnv.Fresh();
		AssetFileInfo a = AssetFileInfo.ParseLine("ui/a.unity3d;s1;a1;120");
		Assert.Equal("ui/a.unity3d", a.MapFile);
		Assert.Equal(120, a.AssetSize);
		Assert.Equal("obb/main", AssetFileInfo.ParseLine("x;s;a;5;obb/main").MapFile);
		// A size that is not a number makes ParseLine return null, while too few fields still give
		// an object, with a null FileName.
		Assert.Null(AssetFileInfo.ParseLine("x;s;a;big"));
		Assert.Null(AssetFileInfo.ParseLine("x;s").FileName);
		Assert.Empty(AssetFileInfo.LoadAssetFileList());

		// Blank lines are expected to be skipped, with CRLF and LF endings both accepted.
		List<AssetFileInfo> list = AssetFileInfo.LoadFromText("ui/a.unity3d;s1;a1;120\r\n\r\nx;s;a;5;obb/main\n");
		AssetFileInfo.Save(list, AssetConst.localCacheURI + "md5.txt");
		// md5.txt in the local cache is the file LoadAssetFileList reads, so saving there
		// round-trips both entries, keeping the optional fifth field.
		Assert.Equal(new[] { "ui/a.unity3d;s1;a1;120", "x;s;a;5;obb/main" }, AssetFileInfo.LoadAssetFileList().Select(i => i.ParseToString()));
	}

	[Fact]
	public void VersionFileInfo_RepeatedPathSkipped_CloneIndependent_ToDic()
	{
		TestEnv.Fresh();
		List<string> logs = TestEnv.Logs();
		VersionFileInfo f = new VersionFileInfo();
		f.AddItem("a", "m1");
		f.AddItem("b", "m2");
		// A repeated path keeps the first value, m1, and logs path exist:a instead of replacing
		// it.
		f.AddItem("a", "m3");
		Assert.Contains("path exist:a", logs);
		Assert.Equal("m1", f.GetVersionSize("a"));
		Assert.Null(f.GetVersionSize("c"));
		VersionFileInfo c = f.Clone();
		c.AddItem("c", "m4");
		// Adding to the clone leaves the original with only a and b.
		Assert.Equal(new Dictionary<string, string> { { "a", "m1" }, { "b", "m2" } }, f.ToDic());
		Assert.Equal("m4", c.ToDic()["c"]);
	}

	[Fact]
	public void VersionManager_LoadConfig_CachedList_ThenBuiltIn_ThenDownload()
	{
		string data = Path.Combine(TestEnv.Fresh(), "Assets");
		Directory.CreateDirectory(data + "/Resources/MAIN");
		TestEnv.Main(c => Application.dataPath = data, typeof(Engine));
		List<string> logs = TestEnv.Logs();

		VersionManager vm = VersionManager.instance;
		// Each case sets the private _version and the cached or built-in config, then checks which
		// outcome LoadConfig reports.
		typeof(VersionManager).GetField("_version", Any).SetValue(vm, new VersionConfig { version = "1.1" });
		string cache = GameConfig.instance.cachePath + "version_config.dat";
		string ok = null;
		// ok is reset before each run, so null means no callback has fired yet.
		Action load = () => { ok = null; vm.LoadConfig(() => ok = "ok", () => ok = "error"); };

		// With no cached or built-in config, LoadConfig fails at once and logs the failure.
		load();
		Assert.Equal("error", ok);
		Assert.Contains("读取本地config文件失败", logs);

		File.WriteAllText(cache, "{\"version\":\"1.2\",\"bundles\":[{\"id\":\"c\",\"url\":\"u\"}]}");
		// A cache at 1.2, not behind the expected 1.1, is used directly and synchronously.
		load();
		Assert.Equal("ok", ok);
		Assert.Equal("u", vm.GetVersionBundle("c").url);

		File.WriteAllText(cache, "{\"version\":\"1.0\",\"bundles\":[]}");
		File.WriteAllText(data + "/Resources/MAIN/config.txt", "{\"version\":\"1.1\",\"bundles\":[{\"id\":\"b\"}]}");
		// A cache at 1.0 is behind 1.1, so the built-in 1.1 config is used, and the cache file
		// keeps its old 1.0 content.
		load();
		Assert.Equal("ok", ok);
		Assert.NotNull(vm.GetVersionBundle("b"));
		Assert.Contains("1.0", File.ReadAllText(cache));

		typeof(VersionManager).GetField("_version", Any).SetValue(vm, new VersionConfig { version = "1.2" });
		// With 1.2 expected, both the cache and the built-in config are behind, so a download
		// starts. Nothing serves it, and the failure arrives only after frames run.
		load();
		Assert.True(FrameLoop.RunUntil(() => ok != null, 300));
		Assert.Equal("error", ok);

		File.WriteAllText(cache, "{\"version\":\"1.10\",\"bundles\":[]}");
		typeof(VersionManager).GetField("_version", Any).SetValue(vm, new VersionConfig { version = "2.0" });
		// A cache at 1.10 is still behind 2.0, so the download path runs and fails again.
		load();
		Assert.True(FrameLoop.RunUntil(() => ok != null, 300));
		Assert.Equal("error", ok);
	}

	static string Serve(out HttpServer server, byte[] file)
	{
		// A unique folder under the system temp path keeps runs from sharing files.
		string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		File.WriteAllBytes(dir + "/f.bin", file);
		int port = TestEnv.FreePort();
		server = new HttpServer(port, dir, 0, null);
		server.Start();
		return "http://127.0.0.1:" + port + "/";
	}

	/// <summary>Answers one request, whatever it asks, with "HTTP/1.1 " + head and body, then closes.</summary>
	static string Raw(string head, byte[] body)
	{
		System.Net.Sockets.TcpListener l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		l.Start();
		new Thread(() =>
		{
			using (System.Net.Sockets.TcpClient c = l.AcceptTcpClient())
			{
				Stream s = c.GetStream();
				// A single read of up to 4096 bytes takes the request off the socket without
				// parsing it.
				s.Read(new byte[4096], 0, 4096);
				byte[] h = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 " + head + "\r\nConnection: close\r\n\r\n");
				// Head and body go out in one write. The body need not match the Content-Length in
				// head, which the cut-short case relies on.
				s.Write(h.Concat(body).ToArray(), 0, h.Length + body.Length);
			}
			l.Stop();
		}) { IsBackground = true }.Start();
		return "http://127.0.0.1:" + ((System.Net.IPEndPoint)l.LocalEndpoint).Port + "/f.bin";
	}

	[Fact]
	public void WebLoader_DownloadsWithProgressOnThreadRun_ResumesPartialFile_ReportsFailure()
	{
		string dir = TestEnv.Fresh();
		byte[] file = new byte[5000];
		new System.Random(1).NextBytes(file);
		HttpServer server;
		string url = Serve(out server, file);
		try
		{
			var progress = new List<int>();
			bool? done = null;
			// Here the loader runs on its own thread through ThreadRun. At least five progress
			// reports, rising to 5000, are expected for the 5000-byte file.
			WebLoader loader = new WebLoader { readSleep = 1 };
			// Reports come from the loader thread, so the list is locked.
			loader.OnUpdateProcess = (cur, count) => { lock (progress) progress.Add(cur); };
			loader.LoadAssets(url + "f.bin", dir + "/dl/f.bin", ok => done = ok, 1);
			Thread t = new Thread(loader.ThreadRun);
			t.Start();
			SpinWait.SpinUntil(() => done != null, 10000);
			// Clear is expected to let ThreadRun end, so the join below returns.
			loader.Clear();
			t.Join(2000);
			Assert.True(done);
			Assert.True(progress.Count >= 5 && progress.Last() == 5000);
			Assert.Equal(progress.OrderBy(p => p), progress);
			Assert.Equal(file, File.ReadAllBytes(dir + "/dl/f.bin"));

			// 3000 of the 5000 bytes are already on disk. Every report must show more than 3000
			// received out of a total of 5000, proving the download resumed rather than restarted.
			File.WriteAllBytes(dir + "/part.bin", file.Take(3000).ToArray());
			progress.Clear();
			done = null;
			loader = new WebLoader();
			loader.OnUpdateProcess = (cur, count) => progress.Add(cur > 3000 && count == 5000 ? 1 : 0);
			loader.LoadAssets(url + "f.bin", dir + "/part.bin", ok => done = ok, 1);
			// Without ThreadRun, each Step drives the loader; 20 steps bound the wait.
			for (int i = 0; i < 20 && done == null; i++) loader.Step();
			Assert.True(done);
			Assert.True(progress.Count >= 2 && progress.All(p => p == 1));
			Assert.Equal(file, File.ReadAllBytes(dir + "/part.bin"));

			done = null;
			string error = null;
			loader = new WebLoader();
			loader.OnUpdateError = e => error = e;
			// Nothing listens on this port. With the extra argument 2, two Steps fail without
			// finishing, and the third reports false along with an error.
			loader.LoadAssets("http://127.0.0.1:" + TestEnv.FreePort() + "/f.bin", dir + "/x.bin", ok => done = ok, 1, 2);
			for (int i = 0; i < 2; i++) loader.Step();
			Assert.Null(done);
			loader.Step();
			Assert.False(done);
			Assert.NotNull(error);

			// A missing file, a resume answered by the whole file, a body cut short.
			Func<string, string, bool?> load = (from, to) =>
			{
				done = null;
				loader = new WebLoader();
				loader.LoadAssets(from, to, ok => done = ok, 1, 0);
				for (int i = 0; i < 20 && done == null; i++) loader.Step();
				return done;
			};
			Assert.False(load(url + "none.bin", dir + "/none.bin"));
			File.WriteAllBytes(dir + "/whole.bin", file.Take(3000).ToArray());
			// A plain 200 carrying the whole file in answer to a resume must replace the 3000
			// bytes on disk, not append to them.
			Assert.True(load(Raw("200 OK\r\nContent-Length: 5000", file), dir + "/whole.bin"));
			Assert.Equal(file, File.ReadAllBytes(dir + "/whole.bin"));
			// Content-Length promises 5000 but only 3000 bytes arrive, so the load must fail.
			Assert.False(load(Raw("200 OK\r\nContent-Length: 5000", file.Take(3000).ToArray()), dir + "/cut.bin"));
		}
		finally
		{
			server.Stop();
		}
	}

	[Fact]
	public void TimeManager_AfterSetStartupTime_CountsFromServerTime()
	{
		TestEnv.Fresh();
		const long t = 1700000100123;
		TimeManager tm = TimeManager.instance;
		tm.SetStartupTime(t);
		// nowMillisecond counts on from t with elapsed time, hence the 1000 ms window.
		Assert.InRange(tm.nowMillisecond, t, t + 1000);
		// This is t / 1000 truncated. It holds only while fewer than 877 ms pass after
		// SetStartupTime, since t ends in 123 ms.
		Assert.Equal(1700000100, tm.nowSecond);
		// 5999 ms gives 5 whole seconds.
		Assert.Equal(5, tm.GetSecondSinceStartup(t + 5999));
		Assert.Equal(5999, tm.GetMillisecondSinceStartup(t + 5999));
		Assert.InRange(tm.GetNowSecondSince(t - 60000), 60, 61);
		DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		// GetDateTime gives local time; converted back to UTC, it must equal t milliseconds after
		// the Unix epoch.
		Assert.Equal(epoch.AddMilliseconds(t), tm.GetDateTime(t).ToUniversalTime());
		Assert.InRange((tm.GetServerDateTime().ToUniversalTime() - epoch.AddMilliseconds(t)).TotalSeconds, 0, 1);
	}

	[Fact]
	public void Threader_RunsQueuedFunctionsInOrderOnWorker_ClearStopsIt()
	{
		TestEnv.Fresh();
		var ran = new List<int>();
		var ev = new ManualResetEvent(false);
		int main = Thread.CurrentThread.ManagedThreadId, worker = main;
		Threader.RunFunc(() => ran.Add(1));
		// Queued functions run in order on a thread other than the caller's; the event marks that
		// the second one has run.
		Threader.RunFunc(() => { ran.Add(2); worker = Thread.CurrentThread.ManagedThreadId; ev.Set(); });
		Assert.True(ev.WaitOne(3000));
		Assert.Equal(new[] { 1, 2 }, ran);
		Assert.NotEqual(main, worker);

		int alone = 0, shared = 0;
		// These loops never return. Both counters passing 2 shows that the loop queued with true
		// does not block the one queued with false, and Clear must then stop both.
		Threader.RunFunc(() => { while (true) { alone++; Thread.Sleep(5); } }, true);
		Threader.RunFunc(() => { while (true) { shared++; Thread.Sleep(5); } }, false);
		Assert.True(SpinWait.SpinUntil(() => alone > 2 && shared > 2, 3000));
		Threader.Clear();
		// After a settle time, neither counter may move for another 100 ms.
		Thread.Sleep(50);
		int a = alone, s = shared;
		Thread.Sleep(100);
		Assert.Equal(a, alone);
		Assert.Equal(s, shared);
	}

	[Fact]
	public void Utils_MathUtil_StringUtil_EncryptFileHelper_IOStream_NetUtil()
	{
		string dir = TestEnv.Fresh();
		Assert.Equal(12, MathUtil.Int("12"));
		Assert.Equal(2, MathUtil.Int(2.5));
		Assert.Equal(3.14f, MathUtil.Float(3.14159));
		Assert.Equal(1L << 40, MathUtil.Long("1099511627776"));
		Assert.True(MathUtil.IsNumeric("123"));
		// IsNumeric accepts digits only: a sign, a decimal point or an empty string each fail.
		Assert.False(MathUtil.IsNumeric("-1") || MathUtil.IsNumeric("1.5") || MathUtil.IsNumeric(""));
		// The upper bound 3 is exclusive.
		Assert.InRange(MathUtil.Random(0, 3), 0, 2);
		// null arguments are skipped when joining.
		Assert.Equal("ab", StringUtil.Append("a", null, "b"));
		Assert.Equal("1x", StringUtil.Append(1, null, "x"));

		// EncryptFileHelper is reached by name in GameConfig's assembly, and its static methods
		// are invoked through reflection.
		Type helper = typeof(GameConfig).Assembly.GetType("EncryptFileHelper");
		byte[] buf = { 1, 2, 255 };
		object[] args = { buf, new EncryptKeys { EncryptKey = 3, Length = 2 } };
		// Encrypt changes the array in place, adding key 3 to the first Length = 2 bytes, so 1, 2,
		// 255 becomes 4, 5, 255. DecryptFile reverses this when reading the file.
		helper.GetMethod("Encrypt").Invoke(null, args);
		Assert.Equal(new byte[] { 4, 5, 255 }, (byte[])args[0]);
		File.WriteAllBytes(dir + "/e.bin", (byte[])args[0]);
		Assert.Equal(new byte[] { 1, 2, 255 }, (byte[])helper.GetMethod("DecryptFile").Invoke(null, new object[] { dir + "/e.bin", args[1] }));

		// A path with a leading slash is placed under the Fresh folder, as GetPath confirms.
		IOStream io = IOStream.OpenStream("/io/a.bin", FileMode.Create);
		io.WriteBool(true);
		io.WriteInt(-7);
		io.WriteFloat(1.5f);
		// The non-ASCII string checks the string encoding round trip.
		io.WriteString("héllo");
		io.Close();
		io = IOStream.OpenStream("/io/a.bin", FileMode.Open);
		Assert.Equal(dir + "/io/a.bin", io.GetPath());
		Assert.True(io.ReadBool());
		Assert.Equal(-7, io.ReadInt());
		Assert.Equal(1.5f, io.ReadFloat());
		Assert.Equal("héllo", io.ReadString());
		io.Close();
		// Files holding a single bool or a single int check that short files read back too.
		io = IOStream.OpenStream("/io/b.bin", FileMode.Create);
		io.WriteBool(true);
		io.Close();
		io = IOStream.OpenStream("/io/b.bin", FileMode.Open);
		Assert.True(io.ReadBool());
		io.Close();
		io = IOStream.OpenStream("/io/c.bin", FileMode.Create);
		io.WriteInt(-7);
		io.Close();
		io = IOStream.OpenStream("/io/c.bin", FileMode.Open);
		Assert.Equal(-7, io.ReadInt());
		io.Close();
		// Opening a missing file gives null instead of throwing.
		Assert.Null(IOStream.OpenStream("/io/none.bin", FileMode.Open));

		string ip = NetUtil.GetAddressIP();
		// Either no address or an IPv4 one is accepted.
		Assert.True(ip == "" || System.Net.IPAddress.Parse(ip).AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
	}

	[Fact]
	public void DownloadManager_SavesIntoTheCache_ReportsProgress_CallsBackOnce_MissingFails_UrlAskedAgain()
	{
		string dir = TestEnv.Fresh();
		string served = Path.Combine(dir, "served");
		Directory.CreateDirectory(served);
		byte[] data = new byte[150000];
		// The fixed seed 1 makes every run serve the same bytes.
		new System.Random(1).NextBytes(data);
		File.WriteAllBytes(Path.Combine(served, "pack.bin"), data);
		int port = TestEnv.FreePort();
		HttpServer server = new HttpServer(port, served, 0, null);
		server.Start();
		string url = "http://127.0.0.1:" + port + "/pack.bin", missing = "http://127.0.0.1:" + port + "/none.bin";
		DownloadManager dm = DownloadManager.instance;
		dm.Init();
		try
		{
			ConcurrentQueue<string> calls = new ConcurrentQueue<string>();
			// Both downloads run at once. Each callback must fire once: true for pack and false
			// for the missing file.
			dm.Download(url, ok => calls.Enqueue("pack " + ok));
			dm.Download(missing, ok => calls.Enqueue("none " + ok));
			Assert.True(SpinWait.SpinUntil(() => calls.Count == 2, 10000));
			DownloadManager.DownloadData progress = dm.GetDownloadData(url);
			Assert.True(SpinWait.SpinUntil(() => progress.bytesReceived == data.Length, 2000));
			// Progress for the finished URL must show the full size and 100 percent.
			Assert.Equal(new object[] { (long)data.Length, 100 }, new object[] { progress.totalBytesToReceive, progress.progressPercentage });
			// The file is saved into the local cache under the URL's file name.
			Assert.Equal(data, File.ReadAllBytes(AssetConst.localCacheURI + "pack.bin"));

			dm.Download(url, ok => calls.Enqueue("again " + ok));
			Assert.True(SpinWait.SpinUntil(() => calls.Count == 3, 10000));
			// Waiting a little longer catches any repeated callback, so exactly three entries, in
			// this order, must remain.
			Thread.Sleep(100);
			Assert.Equal(new[] { "pack True", "none False", "again True" }, calls.ToArray());
		}
		finally
		{
			dm.Dispose();
			server.Stop();
		}
	}
}
