/*
 * Tests UI helpers, symbol labels, avatar mesh and animation sharing, the shadow projector,
 * visibility callbacks, map debugging, mount info export and the splash screen's asset loading and
 * error alerts. Each test starts with Fresh, which resets the engine and asset manager and can
 * write fixture files under Resources. Private Unity messages and handlers are called through
 * reflection, and FrameLoop.Step advances one frame wherever deferred destruction or per-frame
 * updates must take effect.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using AlvaNia.Scene;
using Core;
using Core.Utilities;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class UITests
{
	/// <summary>Fresh engine and asset manager; files under Resources/ of an Assets folder of the test's own.</summary>
	static void Fresh(params string[] pathAndText)
	{
		string assets = Path.Combine(TestEnv.Fresh(), "Assets");
		AssetMgr.instance.Clear();
		for (int i = 0; i < pathAndText.Length; i += 2)
		{
			string f = Path.Combine(assets, "Resources", pathAndText[i]);
			Directory.CreateDirectory(Path.GetDirectoryName(f));
			File.WriteAllText(f, pathAndText[i + 1]);
		}
		if (pathAndText.Length > 0) Application.dataPath = assets;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	[Fact]
	public void UIUtil_FindsChildrenAndComponents_AddsChild_GetsAndRecyclesUI_MapsWorldToUI()
	{
		Fresh("GUI/TestPanel.prefab", "{\"name\":\"TestPanel\",\"position\":[1,2,0]}");
		GameObject parent = new GameObject("Parent");
		UIPanel uiPanel = parent.AddComponent<UIPanel>();
		for (int i = 1; i <= 3; i++) Child(parent, "item" + i).AddComponent<UILabel>();
		GameObject deep = Child(parent.transform.Find("item2").gameObject, "deep");
		deep.AddComponent<UISprite>();
		deep.SetActive(false);
		// Indices 2 to 4 give a three-slot array holding item2, item3 and null for the missing
		// item4; a start above the end gives null instead.
		Component[] items = UIUtil.GetChildrenByName(parent, "UILabel", "item", 2, 4);
		Assert.Equal(new[] { "item2", "item3", null }, items.Select(c => c ? c.name : null));
		Assert.Null(UIUtil.GetChildrenByName(parent, "UILabel", "item", 3, 1));
		// Without the trailing true, inactive children such as deep are skipped; with it they are
		// found.
		Assert.Null(UIUtil.GetChildByName(parent, "UISprite", "deep"));
		Assert.Same(deep.GetComponent<UISprite>(), UIUtil.GetChildByName(parent, "UISprite", "deep", true));
		// Only item1 and item3 count, because deep has a UISprite and no UILabel.
		Assert.Equal(2, UIUtil.GetChildrenByName(parent, "UILabel", true, "item1", "item3", "deep").Length);

		GameObject btn = new GameObject("Btn");
		// GetComponent adds the UIButton when it is missing and returns the same one afterwards,
		// while UIFont comes back null.
		Component button = UIUtil.GetComponent(btn, "UIButton");
		Assert.IsType<UIButton>(button);
		Assert.Same(button, UIUtil.GetComponent(btn, "UIButton"));
		Assert.Null(UIUtil.GetComponent(btn, "UIFont"));

		UISprite icon = new GameObject("Icon").AddComponent<UISprite>();
		icon.transform.position = new Vector3(5, 5, 5);
		FrameLoop.Step();
		// AddChild resets the world-placed icon to the parent's origin and attaches it to the
		// parent's UIPanel.
		UIUtil.AddChild(parent.transform, icon.transform);
		Assert.Equal(Vector3.zero, icon.transform.localPosition);
		Assert.Same(uiPanel, icon.panel);

		Scene scene = TestEnv.BuildScene();
		// TestPanel is built from the prefab file written by Fresh, parented under the scene's 2D
		// UI layer at the prefab's position.
		LuaPanel panel = UIUtil.GetUI("TestPanel");
		Assert.Same(scene.uiLayer2D, panel.transform.parent);
		Assert.Equal(new Vector3(1, 2, 0), panel.transform.localPosition);
		// With canPool set, recycling only deactivates the panel and the next GetUI returns it;
		// without it the panel is destroyed by the next frame and GetUI builds a new one.
		panel.canPool = true;
		UIUtil.RecycleUI(panel.gameObject);
		Assert.False(panel.gameObject.activeSelf);
		Assert.Same(panel, UIUtil.GetUI("TestPanel"));
		panel.canPool = false;
		UIUtil.RecycleUI(panel.gameObject);
		FrameLoop.Step();
		Assert.False(panel);
		Assert.True(UIUtil.GetUI("TestPanel"));

		Transform source = new GameObject("Hero").transform, target = new GameObject("Name").transform;
		source.position = new Vector3(0, 0, 10);
		// With the source 10 units along z, the target is expected at x 0 and y 2.5, to three
		// decimals.
		UIUtil.WorldToUI(target, source, 10 * Mathf.Tan(Mathf.PI / 6) / 2);
		Assert.Equal(0f, target.position.x, 3);
		Assert.Equal(2.5f, target.position.y, 3);
	}

	[Fact]
	public void SymbolLabel_AtlasCodesBecomeSpritesAtTheirPlaceholders_OtherCodesStay()
	{
		Fresh();
		UIAtlas atlas = new GameObject("Atlas").AddComponent<UIAtlas>();
		atlas.spriteList.Add(new UISpriteData { name = "01" });
		GameObject go = new GameObject("Chat");
		UILabel label = go.AddComponent<UILabel>();
		label.width = 200;
		label.height = 40;
		label.depth = 3;
		// Only #01# names a sprite in the atlas, so #99# stays as typed.
		label.text = "a#01#b#99#c#01#";
		SymbolLabel symbols = go.AddComponent<SymbolLabel>();
		symbols.label = label;
		symbols.atlas = atlas;
		Assert.True(symbols.UpdateLabel());
		// Each atlas code becomes the placeholder #00# wrapped in [00000000] and [-] tags, and a
		// 32-wide sprite is placed one depth above the label.
		Assert.Equal("a[00000000]#00#[-]b#99#c[00000000]#00#[-]", label.text);
		UISprite[] sprites = go.GetComponentsInChildren<UISprite>();
		Assert.Equal(2, sprites.Length);
		Assert.All(sprites, s => Assert.Equal(new object[] { "01", 32, 4 }, new object[] { s.spriteName, s.width, s.depth }));
		// Expected x is 8 times the index of the code's opening # in the text as displayed,
		// without the bracket tags, minus half the 200 width; y is -8 plus half the 40 height. The
		// codes sit at 1 and 11.
		Assert.Equal(new Vector3(1 * 8 - 100, -8 + 20, 0), sprites[0].transform.localPosition);
		Assert.Equal(new Vector3(11 * 8 - 100, -8 + 20, 0), sprites[1].transform.localPosition);
		// Earlier placeholders stay as they are, and only the new code at index 16 gets a sprite.
		label.text += "d#01#";
		Assert.True(symbols.UpdateLabel());
		Assert.Equal("a[00000000]#00#[-]b#99#c[00000000]#00#[-]d[00000000]#00#[-]", label.text);
		Assert.Contains(new Vector3(16 * 8 - 100, -8 + 20, 0), go.GetComponentsInChildren<UISprite>().Select(s => s.transform.localPosition));
		label.text = "plain";
		// Text without codes returns false and removes every sprite.
		Assert.False(symbols.UpdateLabel());
		Assert.Empty(go.GetComponentsInChildren<UISprite>());
		// The test assigns the atlas again after Clear before the next update succeeds.
		symbols.Clear();
		symbols.atlas = atlas;
		label.text = "#01#";
		Assert.True(symbols.UpdateLabel());
	}

	/// <summary>
	/// Builds a skinned part whose bones are named children of the part, with its mesh and one
	/// material.
	/// </summary>
	static GameObject Part(Mesh mesh, params string[] bones)
	{
		GameObject go = new GameObject("Part");
		SkinnedMeshRenderer smr = go.AddComponent<SkinnedMeshRenderer>();
		smr.bones = bones.Select(b => Child(go, b).transform).ToArray();
		smr.sharedMesh = mesh;
		smr.materials = new[] { new Material("") };
		return go;
	}

	[Fact]
	public void Avtar_BindsBonesByNameOnTheSkeleton_SharesControllersPerTypeUntilTheLastUserGoes()
	{
		Fresh("Animations/hero/Animation/idle.anim", "", "Animations/hero/Animation/hit.anim", "");
		GameObject skel = new GameObject("Skeleton");
		Transform spine = Child(Child(skel, "root"), "spine").transform, hand = Child(spine.gameObject, "hand").transform;
		Avtar avtar = new GameObject("Hero").AddComponent<Avtar>();
		avtar.SetSkeleton(skel);
		Mesh body = new Mesh();
		// Bones are matched by name to the skeleton's transforms; a single part passes its own
		// mesh through unchanged.
		avtar.ChangeSkinnedMesh("body", Part(body, "spine", "hand"), true);
		SkinnedMeshRenderer smr = skel.GetComponent<SkinnedMeshRenderer>();
		Assert.Equal(new[] { spine, hand }, smr.bones);
		Assert.Same(body, smr.sharedMesh);
		// A second part appends its bones, root included, and replaces the mesh with a combined
		// one that has both materials.
		avtar.ChangeSkinnedMesh("weapon", Part(new Mesh(), "root"), true);
		Assert.Equal(new[] { spine, hand, skel.transform.Find("root") }, smr.bones);
		Assert.NotSame(body, smr.sharedMesh);
		Assert.Equal(2, smr.materials.Length);
		Mesh combined = smr.sharedMesh;
		// Generate builds a new mesh, and the previous combined mesh is destroyed within the
		// frame.
		avtar.Generate();
		FrameLoop.Step();
		Assert.False(combined);
		// Removing the weapon leaves one part, so the body's own mesh returns.
		avtar.RemoveSkinMeshInfo("weapon", true);
		Assert.Same(body, smr.sharedMesh);

		Animator animator = avtar.gameObject.AddComponent<Animator>();
		RuntimeAnimatorController baseController = new RuntimeAnimatorController();
		animator.runtimeAnimatorController = baseController;
		// Clips load from Resources/Animations/hero/Animation; PlayAnimation swaps in an override
		// controller that wraps the original and returns false for a clip with no file.
		avtar.SetAnimation(animator, "hero", null);
		Assert.True(avtar.PlayAnimation("idle"));
		var controller = (AnimatorOverrideController)animator.runtimeAnimatorController;
		Assert.Same(baseController, controller.runtimeAnimatorController);
		Assert.Equal("idle", controller["idle"].name);
		Assert.True(avtar.PlayAnimation("hit"));
		Assert.Same(baseController, ((AnimatorOverrideController)animator.runtimeAnimatorController).runtimeAnimatorController);
		Assert.False(avtar.PlayAnimation("run"));

		Avtar other = new GameObject("Other").AddComponent<Avtar>();
		Animator otherAnimator = other.gameObject.AddComponent<Animator>();
		// A second avatar of the same type gets the same override controller, which is destroyed
		// only after its last user is.
		other.SetAnimation(otherAnimator, "hero", null);
		Assert.True(other.PlayAnimation("idle"));
		Assert.Same(controller, otherAnimator.runtimeAnimatorController);
		Object.Destroy(avtar.gameObject);
		FrameLoop.Step();
		Assert.True(controller);
		Object.Destroy(other.gameObject);
		FrameLoop.Step();
		Assert.False(controller);
	}

	[Fact]
	public void SimpleShadowProjector_FollowsItsTarget()
	{
		Fresh();
		Transform target = new GameObject("Hero").transform;
		target.position = new Vector3(5, 0, 5);
		GameObject go = new GameObject("Shadow");
		// The object stays inactive while its components are added, so trfTarget is set before the
		// component is enabled.
		go.SetActive(false);
		Projector projector = go.AddComponent<Projector>();
		projector.material = new Material("");
		go.AddComponent<SimpleShadowProjector>().trfTarget = target;
		go.SetActive(true);
		Assert.Equal(Screen.width, go.GetComponent<SimpleShadowProjector>().projectorWidth);
		FrameLoop.Step();
		target.position = new Vector3(-3, 0, 2);
		FrameLoop.Step();
		// After a frame the projector sits 10 units behind the target along the rotation 145, 45,
		// 0, within 1e-3.
		Vector3 want = target.position + Quaternion.Euler(145, 45, 0) * new Vector3(0, 0, -10);
		Assert.True((go.transform.position - want).magnitude < 1e-3f, go.transform.position + " != " + want);
		Assert.True(projector.material.HasProperty("_ShadowTex"));
	}

	[Fact]
	public void BecameVisible_ReportsWhatTheEngineSends()
	{
		Fresh();
		BecameVisible bv = new GameObject("Npc").AddComponent<BecameVisible>();
		var seen = new List<bool>();
		bv.OnVisible = seen.Add;
		foreach (string message in new[] { "OnBecameVisible", "OnBecameInvisible" })
		{
			// The private handlers are invoked directly, and each one passes its visibility to
			// OnVisible.
			typeof(BecameVisible).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bv, null);
		}
		Assert.Equal(new[] { true, false }, seen);
		// Destroying the object clears OnVisible.
		Object.DestroyImmediate(bv.gameObject);
		Assert.Null(bv.OnVisible);
	}

	[Fact]
	public void MapDebug_KeepsTheGridAndPathItIsGiven()
	{
		Fresh();
		var bytes = new List<byte>();
		foreach (int v in new[] { 2, 2, 0, 0 }) bytes.AddRange(BitConverter.GetBytes(v));
		bytes.Add(0x0B);
		Grid grid = new Grid(bytes.ToArray());
		MapObstacle obstacle = new MapObstacle().Init(grid, new[] { 1, 1, 0, 1 }.SelectMany(BitConverter.GetBytes).ToArray());
		MapDebug scene = new GameObject("MapDebug").AddComponent<MapDebug>();
		MapDebug.DrawGrid(grid, obstacle);
		// Each Vector2 becomes a point with its y as x and its x as z, so (1,2) becomes (2,0,1);
		// the null Vector3 list that follows leaves those points in place.
		MapDebug.DrawLine(new List<Vector2> { new Vector2(1, 2), new Vector2(3, 4) });
		MapDebug.DrawLine((List<Vector3>)null);
		FrameLoop.Step();
		// tester, grid, obstacle and paths are checked only after one frame.
		Assert.Same(scene, MapDebug.tester);
		Assert.Same(grid, scene.grid);
		Assert.Same(obstacle, scene.obstacle);
		Assert.Equal(new[] { new Vector3(2, 0, 1), new Vector3(4, 0, 3) }, scene.paths);
	}

	[Fact]
	public void SceneInfoGetManager_GetMountLangInfos_BuildsTheTableOfTheMounLansChildren()
	{
		Fresh();
		var mgr = new SceneInfoGetManager();
		// Without a MounLans object the result is return nil;.
		Assert.Equal("return nil;", mgr.GetMountLangInfos());
		GameObject root = new GameObject("MounLans");
		root.transform.position = new Vector3(10, 0, 0);
		GameObject a = Child(root, "a"), b = Child(root, "b");
		a.transform.localPosition = new Vector3(1, 0, 2);
		b.transform.localPosition = new Vector3(-1, 0.5f, 3);
		MonutLangInfo ia = a.AddComponent<MonutLangInfo>(), ib = b.AddComponent<MonutLangInfo>();
		ia.trigger_radius = 2.5f;
		ia.mount_id = 7;
		ib.trigger_radius = 1;
		ib.mount_id = 8;
		// Under de-DE the numbers must still use a dot, so 2.5 and 0.5 must not turn into 2,5 and
		// 0,5. Each entry's x, y and z are world positions, such as 10 + 1 = 11, and the culture
		// is restored in finally.
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Assert.Equal("return {[1]={x=11,y=0,z=2,trigger_radius=2.5,mount_id=7},[2]={x=9,y=0.5,z=3,trigger_radius=1,mount_id=8},};",
				mgr.GetMountLangInfos());
		}
		finally { CultureInfo.CurrentCulture = culture; }
	}

	[Fact]
	public void SplashPanelHelper_LoadsUiAudioAndTextFromItsBundle_FallsBackToResources()
	{
		Fresh();
		Scene scene = TestEnv.BuildScene();
		// With no bundle loaded, the panel is parented under the 2D UI camera at unit scale.
		GameObject load = SplashPanelHelper.GetUI("MAIN/UI_LoadPanel");
		Assert.Same(scene.uiCamera2D.transform, load.transform.parent);
		Assert.Equal(Vector3.one, load.transform.localScale);

		var zip = new MemoryStream();
		using (var a = new ZipArchive(zip, ZipArchiveMode.Create, true))
		{
			// Pairs the list into entry name and content by index / 2, writing the alert prefab, a
			// text file and an empty sound into the zip that serves as the bundle.
			foreach (var e in new[] { "UI_Alert.prefab", "{\"name\":\"UI_Alert\"}", "MAIN/notice.txt", "hello", "MAIN/click.wav", "" }.Select((s, i) => new { s, i }).GroupBy(x => x.i / 2))
			{
				using (var w = new StreamWriter(a.CreateEntry(e.First().s).Open())) w.Write(e.Last().s);
			}
		}
		SplashPanelHelper.Init(AssetBundle.CreateFromMemoryImmediate(zip.ToArray()));
		TextAsset notice;
		try
		{
			// UI_Alert comes from the bundle, and UI_LoadPanel, which the bundle lacks, still
			// loads. notice and click resolve to their entries under MAIN/.
			Assert.Equal("UI_Alert(Clone)", SplashPanelHelper.Get("UI_Alert").name);
			Assert.Equal("UI_LoadPanel(Clone)", SplashPanelHelper.Get("UI_LoadPanel").name);
			notice = SplashPanelHelper.GetTextAsset("notice");
			Assert.Equal("hello", notice.text);
			Assert.NotNull(SplashPanelHelper.GetAudio("click"));
			Assert.Null(SplashPanelHelper.GetAudio("none"));
		}
		finally
		{
			// Dispose runs even when an assertion fails, and the text asset loaded from the bundle
			// is destroyed along with it.
			SplashPanelHelper.Dispose();
		}
		Assert.False(notice);
	}

	[Fact]
	public void SplashPanel_ConfigAndBundleErrors_ShowTheirRetryAlerts()
	{
		// The alert prefab needs a txtContent label and a btnOK button for the error handlers to
		// fill.
		Fresh("GUI_ALERT_OK.prefab", "{\"name\":\"Alert\",\"components\":[{\"type\":\"UIPanel\",\"fields\":{}}],\"children\":[" +
			"{\"name\":\"txtContent\",\"components\":[{\"type\":\"UILabel\",\"fields\":{}}]},{\"name\":\"btnOK\",\"components\":[{\"type\":\"UIButton\",\"fields\":{}}]}]}");
		SplashPanel splash = new GameObject("Splash").AddComponent<SplashPanel>();
		foreach (string error in new[] { "_OnConfigError", "_OnBundleError" })
		{
			typeof(SplashPanel).GetMethod(error, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(splash, null);
		}
		// Each private error handler opens one alert whose label holds that error's text.
		Assert.Equal(new[] { splash.loadingConfigError_cn, splash.loadingBundleError_cn }, Object.FindObjectsOfType<UILabel>().Select(l => l.text));
	}
}
