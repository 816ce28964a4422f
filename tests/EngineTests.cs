using System.IO;
using UnityEngine;
using Xunit;

public class EngineTests
{
	[Fact]
	public void GameConfigAwake_LoadsNumberedBackgroundsByWWW_UntilTheFirstMissingOne()
	{
		string dir = TestEnv.Fresh();
		LanguageConfigs lang = Resources.Load<LanguageConfigs>("LanguageConfigs");
		byte[] jpg = File.ReadAllBytes(Path.Combine(TestEnv.assets, "StreamingAssets/loadingbg.jpg"));
		string streaming = Path.Combine(dir, "Assets/StreamingAssets");
		Directory.CreateDirectory(streaming);
		foreach (string name in new string[] { "loadingbg.jpg", "loadingbg1.jpg", "loadingbg3.jpg" })
		{
			File.WriteAllBytes(Path.Combine(streaming, name), jpg);
		}
		Application.dataPath = Path.Combine(dir, "Assets");

		GameObject go = new GameObject("Main");
		go.SetActive(false);
		GameConfig c = go.AddComponent<GameConfig>();
		c.languageConfig = lang;
		c.platformData = new PlatformData { language = PlatformDataAll.all[0].language };
		go.SetActive(true);

		Assert.Same(c, GameConfig.instance);
		Assert.True(FrameLoop.RunUntil(() => c.listLoadBG.Count == 2, 3000));
		for (int i = 0; i < 100; i++)
		{
			FrameLoop.Step();
		}
		Assert.Equal(new string[] { "loadingbg", "loadingbg1" }, c.listLoadBG.ConvertAll(t => t.name).ToArray());
	}
}
