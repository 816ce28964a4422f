/*
 * Filters log calls by a global verbosity level before passing them to Unity's console. Warnings,
 * errors, exceptions and asserts are also written to one file per log type. A threaded log
 * callback, registered when the component wakes, queues pooled entries under a lock. OnGUI, on the
 * main thread, writes those entries out, returns them to the pool and removes them. The class also
 * keeps a simple stopwatch that records labelled gaps between calls.
 */
using System;
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Core;
using System.Text;

public class Logger : MonoBehaviour
{
    /// <summary>
    /// Levels compare by number, and higher means more verbose. A call is emitted when level is at
    /// least its threshold, so INFO (4) keeps warnings and errors but drops Log, which needs DEBUG
    /// (5).
    /// </summary>
    public static LogLevel level = Debug.isDebugBuild ? LogLevel.DEBUG : LogLevel.INFO;
    private static string _logPath = Path.Combine(Application.persistentDataPath, "log");
    private static List<LogData> _logs = new List<LogData>();
    /// <summary>
    /// Only these types reach HandleLog's queue, so plain Log messages never go to a file.
    /// </summary>
    private static List<LogType> _enableLogs = new List<LogType>() { LogType.Warning, LogType.Error, LogType.Exception, LogType.Assert };
	private static bool _initLogged = false;
    private static int _sentErrorCount = 0;

    private StringBuilder _screenLog = new StringBuilder();

    public static bool isDebugBuild { get { return Debug.isDebugBuild; } }

    public static void LogFatal(object obj)
    {
        if (level >= LogLevel.FATAL)
        {
            Debug.LogError(obj);
        }
    }
    public static void LogFatal(string format, params object[] obj)
    {
        if (level >= LogLevel.FATAL)
        {
            Debug.LogError(string.Format(format, obj));
        }
    }

    public static void LogError(object obj)
    {
        if (level >= LogLevel.ERROR)
        {
            Debug.LogError(obj);
        }
    }
    public static void LogError(string format, params object[] obj)
    {
        if (level >= LogLevel.ERROR)
        {
            Debug.LogError(string.Format(format, obj));
        }
    }

    /// <summary>
    /// Warnings use the INFO threshold because the enum has no separate warning level.
    /// </summary>
    public static void LogWarning(object obj)
    {
        if (level >= LogLevel.INFO)
        {
            Debug.LogWarning(obj);
        }
    }
    public static void LogWarning(string format, params object[] obj)
    {
        if (level >= LogLevel.INFO)
        {
            Debug.LogWarning(string.Format(format, obj));
        }
    }

    public static void Log(object obj)
    {
        if (level >= LogLevel.DEBUG)
        {
            Debug.Log(obj);
        }
    }

    public static void Log(string str)
    {
        if (level >= LogLevel.DEBUG)
        {
                Debug.Log(str);
        }
    }

    public static void Log(string format, params object[] obj)
    {
        if (level >= LogLevel.DEBUG)
        {
            Debug.Log(string.Format(format, obj));
        }
    }

	public static void InitLog()
	{
        // A static flag guards this, so later Awake calls skip the size check.
        if (_initLogged) return;
        _initLogged = true;
        foreach (var type in _enableLogs)
        {
            var path = Path.Combine(_logPath, type.ToString());
            // Files larger than 512000 bytes are deleted here, which limits how much each type's
            // log builds up across sessions.
            if (FileTool.GetFileSize(path) > 512000)
            {
                FileTool.DeleteFile(path);
            }
        }
	}

	/// <param name="logString">Log string.</param>
	/// <param name="stackTrace">Stack trace.</param>
	/// <param name="type">LogType   0:Error,1:Assert,2:Warning,3:Log,4:Exception</param>
    private static void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (!_enableLogs.Contains(type)) return;
        var data = ObjectPool.GetInstance<LogData>();
        data.type = type;
        data.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        // Concatenating with an empty string turns a null message into an empty one.
        data.msg = logString+ string.Empty;
        data.stackTrace = stackTrace;
        // The threaded callback runs on whichever thread logs, while OnGUI flushes on the main thread.
        lock (_logs)
        {
            _logs.Add(data);
        }
    }

    //instance    
    void Awake()
    {
        InitLog();
        // Nothing is queued or written to file until this component has woken in a scene.
        Application.RegisterLogCallbackThreaded(HandleLog);
    }

    void OnGUI()
    {
        bool show = true;
        show = false;
        if (show)
        {
            GUIStyle style = new GUIStyle();
			style.normal.textColor = new Color(0, 0, 0.5f);
			style.normal.textColor = new Color(1, 1, 0);
			style.fontSize = 22;
			GUI.Label(new Rect(0, 0, Screen.width, Screen.height), _screenLog.ToString(), style);
        }

        bool sendError = _sentErrorCount < 5;
        int count = _logs.Count;
        if (count < 1) return;
        for (int i = 0; i < count; i++)
        {
            var logData = _logs[i];
            try
            {
                // Each entry is written as its time, message and stack trace lines to the file
                // named after its type, for example log/Error. Write failures are swallowed so
                // that one bad entry does not stop the flush.
                FileTool.WriteAllText(_logPath + "/" + logData.type.ToString(), logData.time + "\n" + logData.msg + "\n" + logData.stackTrace, null, true);
            }
            catch (Exception e)
            {
            }
            if (show)
            {

                _screenLog.Insert(0, logData.type + ":" + logData.msg);
                if (_screenLog.Length > 2000)
                {
                    _screenLog = _screenLog.Remove(2000, _screenLog.Length - 2000);
                }
            }

            if (sendError && logData.type != LogType.Error && logData.type == LogType.Exception)
            {
            }

            // The entry goes back to the pool here, so it must not be used after this point.
            ObjectPool.ReturnInstance<LogData>(logData);
        }

        // Only the entries written above are removed; those another thread queued meanwhile wait for the next call.
        lock (_logs)
        {
            _logs.RemoveRange(0, count);
        }
    }

    /// <summary>
    /// Clear drops the strings before the pool hands the instance out again.
    /// </summary>
    class LogData : IClear
    {
        public LogType type;
        public string msg;
        public string stackTrace;
        public string time;

        public void Clear()
        {
            msg = stackTrace = time = null;
        }
    }

    public enum LogLevel
    {
        OFF = 1,
        FATAL = 2,
        ERROR = 3,
        INFO = 4,
        DEBUG = 5
    }

    private static long _lastTime = 0;
    private static long _startTime = 0;
    private static StringBuilder times = new StringBuilder();
    /// <summary>
    /// Compares milliseconds since startup with the previous call. The first call (_lastTime 0)
    /// only marks the start and returns the raw time as the gap. Later calls append "label:gap,":
    /// calls at 1000 and 1250 ms with "load" append "load:250,".
    /// </summary>
    static public long SetTimeGap(string dec = null)
    {
        var time = (long)(Time.realtimeSinceStartup * 1000);
        var gap = time - _lastTime;
        if (_lastTime == 0)
        {
            _startTime = time;
        }
        else
            times.Append(string.Format("{0}:{1},", dec, gap));
        _lastTime = time;
        return gap;
    }

    static public string GetTimes()
    {
        var time = (long)(Time.realtimeSinceStartup * 1000);
        // Example: after those calls, a read at 1400 ms ends with
        // "startTime=1000,endTime=1400,useSumTime:400". The stopwatch then resets for the next
        // run.
        var str = string.Format("{0},startTime={1},endTime={2},useSumTime:{3}", times.ToString(), _startTime, time,time-_startTime);
        times.Length = 0;
        _lastTime = _startTime = 0;
        return str;
    }

    static public void TimesShow()
    {
        LogWarning(GetTimes());
    }
}
