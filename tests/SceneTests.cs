/*
 * Checks scene-side behaviour: pinch and drag on CameraZoom, view culling by CameraActiveMgr,
 * ScreenEffect fade timing, and Scene's touch lock, camera masks and skybox. Input is fed through
 * Input.SetTouches with one FrameLoop step per change. The camera values are read back from the
 * GameConfig the zoom writes to and from PlayerPrefs. Static managers are cleared before use, and
 * CameraActiveMgr is also restored in a finally block.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;
using Xunit;

public class SceneTests
{
	static GameConfig Config()
	{
		// The object is left inactive and never activated, so the GameConfig only holds the camera
		// values.
		GameObject go = new GameObject("Config");
		go.SetActive(false);
		return go.AddComponent<GameConfig>();
	}

	static CameraZoom Zoom(GameConfig cfg)
	{
		CameraZoom zoom = new GameObject("Zoom").AddComponent<CameraZoom>();
		zoom.gameConfig = cfg;
		// One frame so CameraZoom's start reads PlayerPrefs into cfg, as the second test checks.
		FrameLoop.Step();
		return zoom;
	}

	/// <summary>
	/// Floats are taken as x, y pairs, and finger ids follow the pair index; calling with no
	/// arguments lifts every finger.
	/// </summary>
	static void Touch(params float[] xy)
	{
		var ts = new Touch[xy.Length / 2];
		for (int i = 0; i < ts.Length; i++) ts[i] = new Touch { fingerId = i, position = new Vector2(xy[i * 2], xy[i * 2 + 1]) };
		Input.SetTouches(ts);
		FrameLoop.Step();
	}

	[Fact]
	public void CameraZoom_PinchZoomsWithinLimits_DragTurns_UiTouchesIgnored_ResetRestores()
	{
		TestEnv.Fresh();
		GameConfig cfg = Config();
		Zoom(cfg);
		// The start values are distance 12 and angle 39; widening the spread from 100 to 110
		// pixels lowers both by 10 × 0.13, to 10.7 and 37.7.
		Touch(600, 360, 700, 360);
		Touch(595, 360, 705, 360);
		Assert.Equal(12 - 10 * 0.13f, cfg.cameraDistance, 3);
		Assert.Equal(39 - 10 * 0.13f, cfg.cameraAngle, 3);
		// A 500-pixel spread clamps at the near limits 8 and 32; a 1-pixel spread then clamps at
		// the far limits 14 and 38, and the distance is saved.
		Touch(400, 360, 900, 360);
		Assert.Equal(8f, cfg.cameraDistance);
		Assert.Equal(32f, cfg.cameraAngle);
		Touch(640, 360, 641, 360);
		Assert.Equal(14f, cfg.cameraDistance);
		Assert.Equal(38f, cfg.cameraAngle);
		Assert.Equal(14f, PlayerPrefs.GetFloat(CameraZoom.CAMERQ_ZOOM_DISTANCE));
		// Lifting all fingers starts a one-finger drag; the move of (+10, -4) is expected to turn
		// the lens by 14 × 0.2, from -45 to -42.2, and the rotation is saved.
		Touch();
		Touch(100, 100);
		Touch(110, 96);
		Assert.Equal(-45 + 14 * 0.2f, cfg.cameraLensRotation, 3);
		Assert.Equal(cfg.cameraLensRotation, PlayerPrefs.GetFloat(CameraZoom.CAMERQ_ZOOM_ANGLE_Y));

		// With a UICamera and a UIWidget present, the one-finger drag is ignored. In the
		// two-finger step the distance stays 14, and only the second finger's 100-pixel x move
		// turns the lens, by 100 × 0.2 = 20.
		GameObject ui = new GameObject("UI");
		ui.AddComponent<UICamera>();
		new GameObject("Button").AddComponent<UIWidget>();
		Touch();
		Touch(640, 360);
		Touch(700, 300);
		Assert.Equal(-45 + 14 * 0.2f, cfg.cameraLensRotation, 3);
		Touch(640, 360, 900, 100);
		Touch(640, 360, 1000, 100);
		Assert.Equal(14f, cfg.cameraDistance);
		Assert.Equal(-45 + 14 * 0.2f + 100 * 0.2f, cfg.cameraLensRotation, 3);

		// Reset sets distance 11, angle 35 and rotation -45, and saves at least the angle, which
		// is checked here.
		CameraZoom.CameraResetDefault();
		Assert.Equal(new[] { 11f, 35f, -45f }, new[] { cfg.cameraDistance, cfg.cameraAngle, cfg.cameraLensRotation });
		Assert.Equal(35f, PlayerPrefs.GetFloat(CameraZoom.CAMERQ_ZOOM_ANGLE));
	}

	[Fact]
	public void CameraZoom_ReadsSavedValuesAtStart()
	{
		TestEnv.Fresh();
		// Saved values replace the start values, while the rotation default used by reset stays
		// -45.
		PlayerPrefs.SetFloat(CameraZoom.CAMERQ_ZOOM_ANGLE, 33);
		PlayerPrefs.SetFloat(CameraZoom.CAMERQ_ZOOM_DISTANCE, 9);
		PlayerPrefs.SetFloat(CameraZoom.CAMERQ_ZOOM_ANGLE_Y, 10);
		GameConfig cfg = Config();
		CameraZoom zoom = Zoom(cfg);
		Assert.Equal(new[] { 9f, 33f, 10f }, new[] { cfg.cameraDistance, cfg.cameraAngle, cfg.cameraLensRotation });
		Assert.Equal(-45f, zoom.ameraLensRotationDefault);
	}

	[Fact]
	public void CameraActiveMgr_ShowsWhatTheCameraSees_FollowsMovers_DropsDestroyed()
	{
		TestEnv.Fresh();
		CameraActiveMgr.Clear();
		GameObject cam = new GameObject("Cam");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		// InitScene takes the camera tagged MainCamera; front sits at z 10 and is shown, back at z
		// -10 is hidden.
		CameraActiveMgr.InitScene();
		GameObject front = new GameObject("Front"), back = new GameObject("Back"), mover = new GameObject("Mover");
		front.transform.position = new Vector3(0, 0, 10);
		back.transform.position = new Vector3(0, 0, -10);
		mover.transform.position = new Vector3(0, 0, 10);
		var seen = new List<bool>();
		CameraActiveMgr.SetHandler(2, (go, v) => seen.Add(v));
		int max = CameraActiveMgr.maxActive;
		CameraActiveMgr.maxActive = 3;
		try
		{
			CameraActiveMgr.AddActive(front, 1, false);
			CameraActiveMgr.AddActive(back, 1, false);
			// Only the mover is in group 2 with a handler and the true flag, so Update(2) tests it
			// again after it moves behind, and the handler sees true then false.
			CameraActiveMgr.AddActive(mover, 2, true);
			CameraActiveMgr.UpdateAll();
			Assert.True(front.activeSelf);
			Assert.False(back.activeSelf);
			Assert.True(mover.activeSelf);
			mover.transform.position = new Vector3(0, 0, -10);
			CameraActiveMgr.Update(2);
			Assert.Equal(new[] { true, false }, seen);

			// With three objects tracked and maxActive 3, late at x 50 stays active; once front is
			// destroyed, UpdateAll drops it, and adding late again now hides it.
			GameObject late = new GameObject("Late");
			late.transform.position = new Vector3(50, 0, 0);
			CameraActiveMgr.AddActive(late, 1, false);
			CameraActiveMgr.UpdateAll();
			Assert.True(late.activeSelf);
			Object.DestroyImmediate(front);
			CameraActiveMgr.UpdateAll();
			CameraActiveMgr.AddActive(late, 1, false);
			CameraActiveMgr.UpdateAll();
			Assert.False(late.activeSelf);
		}
		finally
		{
			// maxActive, the group-2 handler and the tracked list are static and would leak into
			// other tests.
			CameraActiveMgr.maxActive = max;
			CameraActiveMgr.SetHandler(2, null);
			CameraActiveMgr.Clear();
		}
	}

	[Fact]
	public void ScreenEffect_Fade_CallsMiddleThenCompletionAfterItsTimes()
	{
		TestEnv.Fresh();
		float middle = -1, done = -1;
		// Arguments are completion, middle, color, then 0.2, 0.2 and 0.1 seconds: middle comes
		// after the first 0.2, and completion 0.2 + 0.1 = 0.3 later, with margins for frame steps.
		ScreenEffect.instance.Fade(() => done = Time.time, () => middle = Time.time, Color.black, 0.2f, 0.2f, 0.1f);
		// Nothing is called synchronously.
		Assert.Equal(-1f, middle);
		Assert.True(FrameLoop.RunUntil(() => done >= 0, 60));
		Assert.InRange(middle, 0.19f, 0.28f);
		Assert.InRange(done - middle, 0.29f, 0.41f);
	}

	[Fact]
	public void Scene_DisableTouchCounts_CamerasRevert_SkyBoxLoadsAndRecycles()
	{
		TestEnv.Fresh();
		AssetMgr.instance.Clear();
		// The lock count is static, so it is reset before and after.
		Scene.ResetDisableTouch();
		Scene scene = TestEnv.BuildScene();
		UICamera events = scene.uiCamera2D.GetComponent<UICamera>();
		// disableTouch counts: two locks need two releases, and a release at zero is not banked,
		// so the next lock disables again.
		Scene.disableTouch = true;
		Scene.disableTouch = true;
		Scene.disableTouch = false;
		Assert.False(events.enabled);
		Scene.disableTouch = false;
		Assert.True(events.enabled);
		Scene.disableTouch = false;
		Scene.disableTouch = true;
		Assert.False(events.enabled);
		Scene.ResetDisableTouch();

		scene.mainCamera.cullingMask = 5;
		scene.uiCamera2D.cullingMask = 7;
		// ClearCamera zeroes both culling masks, and RevertCamera brings back 5 and 7.
		scene.ClearCamera();
		Assert.Equal(0, scene.mainCamera.cullingMask | scene.uiCamera2D.cullingMask);
		scene.RevertCamera();
		Assert.Equal(new[] { 5, 7 }, new[] { scene.mainCamera.cullingMask, scene.uiCamera2D.cullingMask });

		Skybox sky = scene.mainCamera.GetComponent<Skybox>();
		// The skybox material is loaded by path; setting the first path again gives a new material
		// object rather than the first one, and null removes it.
		scene.SetSkyBox("Test/sky");
		Material first = sky.material;
		Assert.Equal("Test/Sky", first.shader.name);
		scene.SetSkyBox("Test/sky2");
		Assert.Equal("sky2", sky.material.name);
		scene.SetSkyBox("Test/sky");
		Assert.False(ReferenceEquals(first, sky.material));
		scene.SetSkyBox(null);
		Assert.Null(sky.material);
	}
}
