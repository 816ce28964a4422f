using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

public class SlipTests
{
	[Fact]
	public void PayFaild_ReachesOnlyTheFailureCallbacks_SuccessPathUnchanged()
	{
		TestEnv.Fresh();
		SDKHelper sdk = TestEnv.Main(null, typeof(SDKHelper)).GetComponent<SDKHelper>();
		List<string> seen = new List<string>();
		sdk.SetCallBackP(d => seen.Add("platform ok " + d), d => seen.Add("platform fail " + d));
		sdk.Pay("order", () => seen.Add("ok"), d => seen.Add("fail " + d));
		Assert.Equal(new[] { "ok" }, seen);

		sdk.PayFaild("declined");
		Assert.Equal(new[] { "ok", "platform fail declined", "fail declined" }, seen);
		sdk.PaySuccess("paid");
		Assert.Equal("ok", seen.Last());
		Assert.Equal(4, seen.Count);
	}

	[Fact]
	public void DownloadManager_SavesIntoTheCache_ReportsProgress_CallsBackOnce_MissingFails_UrlAskedAgain()
	{
		string dir = TestEnv.Fresh();
		string served = Path.Combine(dir, "served");
		Directory.CreateDirectory(served);
		byte[] data = new byte[150000];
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
			dm.Download(url, ok => calls.Enqueue("pack " + ok));
			dm.Download(missing, ok => calls.Enqueue("none " + ok));
			Assert.True(SpinWait.SpinUntil(() => calls.Count == 2, 10000));
			DownloadManager.DownloadData progress = dm.GetDownloadData(url);
			Assert.True(SpinWait.SpinUntil(() => progress.bytesReceived == data.Length, 2000));
			Assert.Equal(new object[] { (long)data.Length, 100 }, new object[] { progress.totalBytesToReceive, progress.progressPercentage });
			Assert.Equal(data, File.ReadAllBytes(AssetConst.localCacheURI + "pack.bin"));

			dm.Download(url, ok => calls.Enqueue("again " + ok));
			Assert.True(SpinWait.SpinUntil(() => calls.Count == 3, 10000));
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
