/*
 * Exercises engine startup, the Lua bridge, frame ticking, the Android exit panel and logging,
 * where each FrameLoop.Step runs one frame. Every test begins with TestEnv.Fresh and then StartUp,
 * whose boolean shows up in Lua as mainDebugFlg. Lua state is read by redefining one global
 * function and calling it from C#.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AlvaNia.Utils;
using Core.Interface;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class TickLuaTests
{
	class Counter : ITickObject
	{
		public List<float> ticks = new List<float>();
		public void Tick(float deltaTime) { ticks.Add(deltaTime); }
	}

	/// <summary>
	/// Redefines the global probe on every call, replacing the previous chunk; the chunk reads its
	/// arguments through ..., and at most two are forwarded, missing ones as null.
	/// </summary>
	static object[] Lua(string chunk, params object[] args)
	{
		LuaClient.GetMainState().DoString("function probe(...) " + chunk + " end");
		return LuaClientMTJ.CallLuaFunction("probe", args.Length > 0 ? args[0] : null, args.Length > 1 ? args[1] : null);
	}

	[Fact]
	public void StartUp_RunsGlobalThenMainWithDebugFlg_ReStartGameClearsThenRunsMainAgain()
	{
		TestEnv.Fresh();
		Engine engine = TestEnv.StartUp(true);
		LuaClient first = LuaClient.Instance;
		Assert.IsType<LuaClientMTJ>(first);
		Assert.Equal(new object[] { true, true }, Lua("return globalLoaded, mainDebugFlg"));

		// A restart spans two frames: after the first the client is gone and Main cannot be
		// called, and after the second a new LuaClientMTJ has rerun both scripts.
		engine.ReStartGame();
		FrameLoop.Step();
		Assert.Null(LuaClient.Instance);
		Assert.Null(LuaClientMTJ.CallLuaFunction("Main"));
		FrameLoop.Step();
		Assert.True(LuaClient.Instance);
		Assert.NotSame(first, LuaClient.Instance);
		Assert.Equal(new object[] { true, true }, Lua("return globalLoaded, mainDebugFlg"));
	}

	[Fact]
	public void CallLuaFunction_PassesArgumentsReturnsResults_UndefinedGivesNull()
	{
		TestEnv.Fresh();
		TestEnv.StartUp();
		object[] r = Lua("local a, b = ... return a + b, mainDebugFlg", 2, 3);
		Assert.Equal(5.0, Convert.ToDouble(r[0]));
		Assert.Equal(false, r[1]);
		Assert.Null(LuaClientMTJ.CallLuaFunction("undefinedFunction"));
	}

	[Fact]
	public void VideoPlayer_FromLua_CallsBackWhenTheMovieEnds()
	{
		TestEnv.Fresh();
		TestEnv.StartUp();
		// The callback does not run at once; it is expected one frame later.
		LuaClient.GetMainState().DoString("VideoPlayer.PlayVideo('intro.mp4', {r=0,g=0,b=0,a=1}, 2, function() videoDone = true end)");
		Assert.Equal(new object[] { null }, Lua("return videoDone"));
		FrameLoop.Step();
		Assert.Equal(new object[] { true }, Lua("return videoDone"));
	}

	[Fact]
	public void Engine_TicksTimersAndItsTickObjectsEachFrame_NotOnRestartFrames()
	{
		TestEnv.Fresh();
		Engine engine = TestEnv.StartUp();
		Counter counter = new Counter();
		// Registering the same object twice still gives one tick per frame, so there are 4 ticks
		// after four frames.
		Engine.AddTickObject(counter);
		Engine.AddTickObject(counter);
		int fired = 0;
		// The second argument bounds the firings: both happen within the first four frames and
		// none in the next four.
		new Timer(0.05f, 2).timerHandler = dt => fired++;
		for (int i = 0; i < 4; i++) FrameLoop.Step();
		Assert.Equal(4, counter.ticks.Count);
		Assert.Equal(Time.deltaTime, counter.ticks[0]);
		Assert.Equal(2, fired);
		for (int i = 0; i < 4; i++) FrameLoop.Step();
		Assert.Equal(2, fired);

		// The two restart frames tick nothing, but the counter stays registered and goes from 8 to
		// 9 on the third frame; after RemoveTickObject it stops.
		engine.ReStartGame();
		FrameLoop.Step();
		FrameLoop.Step();
		Assert.Equal(8, counter.ticks.Count);
		FrameLoop.Step();
		Engine.RemoveTickObject(counter);
		FrameLoop.Step();
		Assert.Equal(9, counter.ticks.Count);
	}

	[Fact]
	public void Android_EscapeOpensExitPanel_CancelClosesIt_OkQuits()
	{
		TestEnv.Fresh();
		Application.platform = RuntimePlatform.Android;
		TestEnv.BuildScene();
		TestEnv.StartUp();
		ExitPanel panel = Escape();
		Assert.Same(panel, Escape());
		// Cancel destroys the panel by the next frame without quitting, while OK sets isQuitting
		// at once.
		UICamera.Notify(panel.btnCancle.gameObject, "OnClick", null);
		FrameLoop.Step();
		Assert.False(panel);
		Assert.False(Application.isQuitting);
		panel = Escape();
		UICamera.Notify(panel.btnOk.gameObject, "OnClick", null);
		Assert.True(Application.isQuitting);
	}

	/// <summary>
	/// Holds Escape for one frame, releases it on the next, then requires exactly one ExitPanel.
	/// </summary>
	static ExitPanel Escape()
	{
		Input.SetKey(KeyCode.Escape, true);
		FrameLoop.Step();
		Input.SetKey(KeyCode.Escape, false);
		FrameLoop.Step();
		ExitPanel[] panels = Object.FindObjectsOfType<ExitPanel>();
		Assert.Single(panels);
		return panels[0];
	}

	[Fact]
	public void Logger_WritesWarningsAndErrorsToPerTypeFiles_EngineStillKeepsErrors_AlsoPastADuplicate()
	{
		TestEnv.Fresh();
		Engine engine = TestEnv.StartUp();
		// The random tag keeps these lines apart from any written earlier to the same files in
		// _logPath.
		string dir = (string)typeof(Logger).GetField("_logPath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		string tag = Guid.NewGuid().ToString("N");
		Debug.Log("log " + tag);
		Debug.LogWarning("warning " + tag);
		Debug.LogError("error " + tag);
		FrameLoop.Step();
		string warnings = File.ReadAllText(Path.Combine(dir, "Warning"));
		Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\nwarning " + tag, warnings);
		Assert.DoesNotContain("error " + tag, warnings);
		Assert.Contains("error " + tag, File.ReadAllText(Path.Combine(dir, "Error")));
		Assert.False(File.Exists(Path.Combine(dir, "Log")));
		Assert.Contains("error " + tag, engine.GetLogError());
		Assert.DoesNotContain("warning " + tag, engine.GetLogError());

		// A second Engine component must not stop the first engine from collecting errors.
		new GameObject("Engine2").AddComponent<Engine>();
		FrameLoop.Step();
		Debug.LogError("again " + tag);
		Assert.Contains("again " + tag, engine.GetLogError());
	}
}
