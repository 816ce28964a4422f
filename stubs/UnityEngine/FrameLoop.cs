// Stand-in for Unity's player loop (frames, coroutines, yield instructions, AsyncOperation, Time); FrameLoop is stand-in-only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
	public static class FrameLoop
	{
		public static float frameTime = 1f / 30;
		public static bool realTime = true;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static Thread mainThread = Thread.CurrentThread;
		internal static string pendingLevel;
		static bool _quitSent;

		public static void Step()
		{
			mainThread = Thread.CurrentThread;
			Time.frameCount++;
			// Here deltaTime is the fixed frameTime scaled by timeScale, not the measured length
			// of the frame as in Unity.
			Time.deltaTime = frameTime * Time.timeScale;
			Time.time += Time.deltaTime;
			foreach (var op in operations.ToArray()) op.Tick();
			foreach (var b in behaviours.ToArray()) if (b._on && !b._started) { b._started = true; b.Call("Start"); }
			// No FixedUpdate or physics step runs in this loop, unlike Unity's player loop.
			Each("Update");
			RunCoroutines(false);
			Each("LateUpdate");
			Each("OnGUI");
			RunCoroutines(true);
			EndOfFrame();
		}

		static void Each(string message)
		{
			foreach (var b in behaviours.ToArray()) if (b._on && b._started) b.Call(message);
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var c in coroutines.ToArray())
				if (!c._done && c.Ready(endOfFrame)) c.Advance();
		}

		internal static void Broadcast(string message, object arg)
		{
			foreach (var b in behaviours.ToArray()) if (b._awoken && !b._destroyed && b._go.activeInHierarchy) b.Call(message, arg);
		}

		static void EndOfFrame()
		{
			while (destroyQueue.Count > 0)
			{
				var list = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (var o in list) Object.DestroyImmediate(o);
			}
			if (pendingLevel != null)
			{
				// Loading a level here only destroys root objects not marked to keep, and
				// OnLevelWasLoaded always gets index 0. Unlike Unity, no objects of the new scene
				// are created.
				foreach (var g in objects.ToArray()) if (g.transform._parent == null && !g._keep && !g._destroyed) Object.DestroyImmediate(g);
				pendingLevel = null;
				Broadcast("OnLevelWasLoaded", 0);
			}
			if (!Application.isQuitting || _quitSent) return;
			_quitSent = true;
			Broadcast("OnApplicationQuit", null);
		}

		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			var sw = new Stopwatch();
			for (int n = 0; !done() && (maxFrames <= 0 || n < maxFrames); n++)
			{
				sw.Restart();
				Step();
				int left = (int)(frameTime * 1000 - sw.ElapsedMilliseconds);
				if (realTime && left > 0) Thread.Sleep(left);
				else if (WWW._inFlight > 0) Thread.Sleep(1);
			}
			return done();
		}

		public static void Reset()
		{
			mainThread = Thread.CurrentThread;
			Application.ResetState();
			foreach (var g in objects.ToArray()) if (g.transform._parent == null) Object.DestroyImmediate(g);
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			operations.Clear();
			destroyQueue.Clear();
			pendingLevel = null;
			_quitSent = false;
			Time.ResetState();
			Input.ResetState();
			Resources.ResetState();
			PlayerPrefs.ResetState();
		}
	}

	public sealed class WaitForEndOfFrame { }

	public sealed class WaitForSeconds
	{
		internal float _seconds;
		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public sealed class Coroutine
	{
		internal IEnumerator _routine;
		internal MonoBehaviour _owner;
		internal object _wait;
		internal int _frame;
		internal float _until;
		internal bool _done;

		internal Coroutine() { }

		internal void Finish()
		{
			_done = true;
			FrameLoop.coroutines.Remove(this);
		}

		internal bool Ready(bool endOfFrame)
		{
			if (!_owner || !_owner._go.activeInHierarchy) { Finish(); return false; }
			if (_wait is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			var www = _wait as WWW;
			if (www != null) return www.isDone && Time.frameCount > _frame;
			var op = _wait as AsyncOperation;
			if (op != null) return op.isDone;
			var co = _wait as Coroutine;
			if (co != null) return co._done;
			return Time.frameCount > _frame && Time.time >= _until;
		}

		internal void Advance()
		{
			try
			{
				if (!_routine.MoveNext()) { Finish(); return; }
			}
			catch (Exception e)
			{
				Finish();
				Debug.LogException(e);
				return;
			}
			_wait = _routine.Current;
			_frame = Time.frameCount;
			var w = _wait as WaitForSeconds;
			_until = w != null ? Time.time + w._seconds : 0;
		}
	}

	public class AsyncOperation
	{
		internal bool _done, _level;
		internal float _progress;

		internal AsyncOperation() { allowSceneActivation = true; FrameLoop.operations.Add(this); }

		public bool isDone { get { return _done; } }
		public float progress { get { return _progress; } }
		public bool allowSceneActivation { get; set; }

		internal void Tick()
		{
			if (_level && !allowSceneActivation) { _progress = 0.9f; return; }
			_progress = 1;
			_done = true;
			FrameLoop.operations.Remove(this);
			if (_level) FrameLoop.Broadcast("OnLevelWasLoaded", 0);
		}
	}

	public class Time
	{
		static readonly Stopwatch _clock = Stopwatch.StartNew();

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1;
		public static float realtimeSinceStartup { get { return (float)_clock.Elapsed.TotalSeconds; } }

		internal static void ResetState()
		{
			time = deltaTime = 0;
			frameCount = 0;
			timeScale = 1;
			_clock.Restart();
		}
	}
}
