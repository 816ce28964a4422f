// Stand-in for Unity 4's Application, Debug, Screen, PlayerPrefs, Input, Random and small enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
	public enum RuntimePlatform { OSXEditor = 0, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum ThreadPriority { Low = 0, Normal = 2 }
	public enum HideFlags { DontSaveInEditor = 4 }
	public enum KeyCode { Escape = 27 }

	public class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		internal static LogCallback _log, _logThreaded;
		static string _dataPath, _persistentDataPath;

		public static string dataPath
		{
			get { return _dataPath ?? (_dataPath = FindAssets(Directory.GetCurrentDirectory()) ?? FindAssets(AppDomain.CurrentDomain.BaseDirectory) ?? Path.GetFullPath("Assets")); }
			set { _dataPath = value; }
		}

		static string FindAssets(string dir)
		{
			for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
				if (Directory.Exists(Path.Combine(d.FullName, "Assets"))) return Path.Combine(d.FullName, "Assets");
			return null;
		}

		public static string persistentDataPath
		{
			get
			{
				if (_persistentDataPath == null) persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent");
				return _persistentDataPath;
			}
			set { Directory.CreateDirectory(value); _persistentDataPath = value; }
		}

		public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool isEditor { get { return platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.WindowsEditor; } }
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		/// <summary>
		/// This is always true here, while Unity gives false in the editor outside Play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static bool isQuitting { get; private set; }
		public static string lastOpenedURL { get; private set; }
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
		public static bool isLoadingLevel { get { return FrameLoop.pendingLevel != null || FrameLoop.operations.Any(o => o._level); } }

		/// <summary>
		/// Here this only marks the app as quitting. The frame loop then sends OnApplicationQuit
		/// once at the end of a frame and keeps stepping, whereas Unity shuts the player down.
		/// </summary>
		public static void Quit() { isQuitting = true; Debug.Log("Application.Quit"); }
		/// <summary>
		/// Nothing is opened here, unlike Unity, which hands the URL to the system. The URL is only
		/// logged and kept in lastOpenedURL.
		/// </summary>
		public static void OpenURL(string url) { lastOpenedURL = url; Debug.Log("Application.OpenURL " + url); }
		public static void LoadLevel(string name) { FrameLoop.pendingLevel = name; }
		/// <summary>
		/// The level name is ignored and no scene is loaded here. The operation completes on the
		/// next frame step and only sends OnLevelWasLoaded, unlike Unity, which adds the named
		/// scene's objects.
		/// </summary>
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName) { return new AsyncOperation { _level = true }; }
		public static void RegisterLogCallback(LogCallback handler) { _log = handler; }
		public static void RegisterLogCallbackThreaded(LogCallback handler) { _logThreaded = handler; }

		internal static void ResetState()
		{
			_log = _logThreaded = null;
			isQuitting = false;
			lastOpenedURL = null;
			platform = RuntimePlatform.LinuxPlayer;
			internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		}
	}

	public class Debug
	{
		public static bool isDebugBuild { get { return true; } }
		public static void Log(object message) { Write(LogType.Log, message, null); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
		public static void LogError(object message) { Write(LogType.Error, message, Environment.StackTrace); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

		static void Write(LogType type, object message, string stack)
		{
			var text = message == null ? "Null" : message.ToString();
			var tag = type == LogType.Log ? "Log" : type == LogType.Warning ? "Warning" : "Error";
			Console.WriteLine("[" + tag + "] " + text + (type == LogType.Exception ? "\n" + stack : ""));
			var main = Application._log;
			var threaded = Application._logThreaded;
			if (main != null && Thread.CurrentThread == FrameLoop.mainThread) main(text, stack ?? "", type);
			if (threaded != null) threaded(text, stack ?? "", type);
		}
	}

	public sealed class Screen
	{
		/// <summary>Set while a component is constructed: Unity forbids Screen's size in constructors and field initializers.</summary>
		[System.ThreadStatic] internal static bool inConstructor;
		/// <summary>
		/// The size is fixed at 1280 by 720 here, while Unity reports the real screen or window
		/// size.
		/// </summary>
		public static int width { get { Forbidden("get_width"); return 1280; } }
		public static int height { get { Forbidden("get_height"); return 720; } }
		static void Forbidden(string name)
		{
			if (inConstructor) throw new UnityException(name + " is not allowed to be called from a MonoBehaviour constructor (or instance field initializer), call it in Awake or Start instead.");
		}
		public static int sleepTimeout { get; set; } = -2;
	}

	public sealed class Random
	{
		static readonly System.Random _rnd = new System.Random();
		public static float Range(float min, float max) { return min + (float)_rnd.NextDouble() * (max - min); }
		public static int Range(int min, int max) { return max <= min ? min : _rnd.Next(min, max); }
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
	}

	public class Input
	{
		static Touch[] _touches = new Touch[0];
		static readonly Dictionary<KeyCode, int> _down = new Dictionary<KeyCode, int>();

		public static bool multiTouchEnabled { get; set; } = true;
		public static int touchCount { get { return _touches.Length; } }
		public static Touch GetTouch(int index) { return _touches[index]; }
		public static void SetTouches(params Touch[] touches) { _touches = touches ?? new Touch[0]; }
		public static bool GetKeyDown(KeyCode key) { int f; return _down.TryGetValue(key, out f) && f == Time.frameCount; }

		public static void SetKey(KeyCode key, bool down)
		{
			if (!down) _down.Remove(key);
			else if (!_down.ContainsKey(key)) _down[key] = Time.frameCount + 1;
		}

		internal static void ResetState() { _touches = new Touch[0]; _down.Clear(); }
	}

	public class PlayerPrefs
	{
		static Dictionary<string, object> _prefs;
		static string _file;

		static Dictionary<string, object> Prefs
		{
			get
			{
				var file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (_prefs == null || file != _file)
				{
					_file = file;
					_prefs = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)) : new Dictionary<string, object>();
				}
				return _prefs;
			}
		}

		/// <summary>
		/// Each set writes the whole JSON file at once here, unlike Unity, which keeps changes in
		/// memory until Save or quit.
		/// </summary>
		static void Set(string key, object value) { Prefs[key] = value; Save(); }
		public static void Save() { var p = Prefs; File.WriteAllText(_file, JsonConvert.SerializeObject(p)); }
		public static void SetInt(string key, int value) { Set(key, (long)value); }
		public static void SetFloat(string key, float value) { Set(key, (double)value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { Prefs.Remove(key); Save(); }
		public static void DeleteAll() { Prefs.Clear(); Save(); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is long ? (int)(long)v : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0); }
		public static float GetFloat(string key, float defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is double ? (float)(double)v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }

		internal static void ResetState() { _prefs = null; }
	}
}
