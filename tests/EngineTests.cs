/*
 * Checks that starting the game with a GameConfig fills listLoadBG from the numbered
 * StreamingAssets images through WWW, stopping at the first missing number, so loadingbg3 is never
 * loaded after the gap at 2.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class EngineTests
{
	[Fact]
	public void GameConfigAwake_LoadsNumberedBackgroundsByWWW_UntilTheFirstMissingOne()
	{
		string assets = Path.Combine(TestEnv.Fresh(), "Assets");
		byte[] jpg = File.ReadAllBytes(Path.Combine(TestEnv.assets, "StreamingAssets/loadingbg.jpg"));
		foreach (string name in new string[] { "loadingbg.jpg", "loadingbg1.jpg", "loadingbg3.jpg" })
		{
			TestEnv.Write(assets, "StreamingAssets/" + name, jpg);
		}

		GameConfig c = TestEnv.Main(x => Application.dataPath = assets).GetComponent<GameConfig>();

		Assert.Same(c, GameConfig.instance);
		Assert.True(FrameLoop.RunUntil(() => c.listLoadBG.Count == 2, 3000));
		// Extra frames give any later load time to appear.
		for (int i = 0; i < 100; i++)
		{
			FrameLoop.Step();
		}
		Assert.Equal(new string[] { "loadingbg", "loadingbg1" }, c.listLoadBG.ConvertAll(t => t.name).ToArray());
	}
}
