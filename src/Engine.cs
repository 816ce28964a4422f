/*
 * Unity component kept as a single persistent instance that handles global startup, a per-frame
 * tick loop, a restart spread over two frames, delayed callbacks and the capture of error logs.
 * Awake keeps the first instance and destroys any later copy. StartUp installs the log callback,
 * applies platform settings and calls InitGame, which adds the Lua client and enables the
 * component so that Update starts running. Update ticks TickManager and the registered
 * ITickObjects every frame unless a restart is under way. The static members reach the live object
 * through _instance, so Awake must have run before they are used.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Core.Interface;
using Core.Utilities;
using LuaInterface;
using AlvaNia.Net;
using AlvaNia.Utils;

public class Engine : MonoBehaviour
{
    private static Engine _instance = null;
    private bool _isQuitting = false;

    public static event LogCallBack logCallBack;

    public static Engine instance
    {
        get { return _instance; }
    }

    public static bool isQuitting
    {
        get
        {
            // Needs an existing instance, because _instance is null until Awake runs.
            return _instance._isQuitting;
        }
    }

    /// <summary>
    /// 时间缩放
    /// </summary>
    public static float mTimeScale
    {
        get
        {
            return Time.timeScale;
        }
        set
        {
            Time.timeScale = value;
        }
    }

    public static void AddTickObject(ITickObject tickObject)
    {
        if (tickObject == null)
        {
            Debugger.Log("Warning: Don't add the null object to tick object list");
            return;
        }
        // Duplicates are detected by reference equality, so one object is ticked at most once per
        // frame.
        if (_instance._tickObjects.Exists((ITickObject t) => { return t == tickObject; }))
        {
            Debugger.Log("Warning: Don't add the same tick object twice.");
            return;
        }
        _instance._tickObjects.Add(tickObject);
    }

    public static void RemoveTickObject(ITickObject tickObject)
    {
        if (tickObject == null)
        {
            Debugger.Log("Warning: Can not remove the null object from the tick object list");
            return;
        }

        // List.Remove returns false when the object is not in the list; that case is only logged.
        if (!_instance._tickObjects.Remove(tickObject))
        {
            Debugger.Log("Warning: Remove tick object error. May be the tick object is not in list.");
        }
    }

    void Awake()
    {
        if (_instance != null)
        {
            // Destroy(this) removes only this component, not its GameObject.
            Destroy(this);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(this);
        // The component stays disabled until InitGame, so Update, and with it the tick loop, does
        // not run before startup.
        enabled = false;

        gameObject.AddComponent<SDKHelper>();

        Application.backgroundLoadingPriority = ThreadPriority.Low;
        Debug.Log(Application.persistentDataPath);
    }

    void Start()
    {

    }

    /// <summary>
    /// 应用程序播放暂停
    /// </summary>
    /// <param name="isPause"></param>
    void OnApplicationPause(bool isPause)
    {
        if (isPause)
        {
            if(GameConfig.instance.isIosCheck)
                UtResOB.Instance.syncMapDic();

        }
    }
    void OnDestroy()
    {
        // A duplicate destroyed in Awake leaves the live instance's client and log callback alone.
        if (_instance != this) return;
        TcpGameClient.GetIns().Clear();
        Application.RegisterLogCallback(null);
        strBuilder.Clear();
    }

    /// <summary>
    /// 全局启动
    /// </summary>
    public void StartUp()
    {
        Application.RegisterLogCallback(_OnLogError);

        Application.targetFrameRate = GameConfig.instance.frameRate;
        RenderSettings.fogMode = FogMode.Linear;
        Input.multiTouchEnabled = true;
        //移动平台屏幕不休眠
        if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
        
        SoundManager.instance.Init();

        InitGame();
    }

    /// <summary>
    /// 重启游戏
    /// </summary>
    public void ReStartGame()
    {
        // Update acts on this one frame later. Step 1 calls ClearGame(2), and on the following
        // frame step 2 calls InitGame, which sets the step back to 0.
        restartStep = 1;
    }

    public void InitGame()
    {
        Debug.LogWarning("InitGame() ");

        //加载lua客户端管理器
        gameObject.AddComponent<LuaClientMTJ>();
        enabled = true;

        restartStep = 0;
    }

    public void ClearGame(int restartStep = 0)
    {
        if (LuaClient.Instance)
        {
            // DestroyImmediate removes the Lua client at once instead of at the end of the frame.
            DestroyImmediate(LuaClient.Instance);
        }

        ClearUICamera();

        // The default of 0 leaves no restart pending; Update's step 1 passes 2 so that the next
        // frame runs InitGame.
        this.restartStep = restartStep;
    }

    void ClearUICamera()
    {
        // Setting every static UICamera callback to null detaches handlers that the previous
        // session registered.
        UICamera.onClick = null;
        UICamera.onDoubleClick = null;
        UICamera.onHover = null;
        UICamera.onPress = null;
        UICamera.onSelect = null;
        UICamera.onScroll = null;
        UICamera.onDrag = null;
        UICamera.onDragStart = null;
        UICamera.onDragOver = null;
        UICamera.onDragOut = null;
        UICamera.onDragEnd = null;
        UICamera.onDrop = null;
        UICamera.onKey = null;
        UICamera.onNavigate = null;
        UICamera.onPan = null;
        UICamera.onTooltip = null;
        UICamera.onMouseMove = null;
    }

    //判断是否在重启过程中
    private int restartStep = 0;

    /// <summary>
    /// 重新游戏过程更新(游戏中)
    /// </summary>
    void Update()
    {
        if (restartStep != 0)
        {
            if (restartStep == 1)
            {
                ClearGame(2);
            }
            else if (restartStep == 2)
            {
                InitGame();
            }

            return;
        }

        TickManager.GetIns().Update(Time.deltaTime);
        // Ticks a snapshot of the list, so a Tick may add or remove tick objects without
        // disturbing the loop. An object added during the round is first ticked next frame. An
        // object removed during the round is still ticked in this frame.
        Array.ForEach(_tickObjects.ToArray(), t => t.Tick(Time.deltaTime));
    }

    /// <summary>
    /// 场景加载完成回调
    /// </summary>
    void OnLevelWasLoaded()
    {
        mTimeScale = 1.0f;

    }

    /// <summary>
    /// 当程序退出的时候
    /// </summary>
    void OnApplicationQuit()
    {
        TcpGameClient.GetIns().Close();

        // Unity calls OnDestroy after this, and OnDestroy also calls Clear on the client.
        _isQuitting = true;
    }

    #region 协程相关

    /// <summary>
    /// 延迟执行参数帧时间后执行
    /// </summary>
    /// <param name="frame"></param>
    /// <param name="action"></param>
    public void DoAfter(int frame, Action action)
    {
        StartCoroutine(_DoAfter(frame, action));
    }

    /// <summary>
    /// 延迟指定时间后执行
    /// </summary>
    /// <param name="action"></param>
    /// <param name="time"></param>
    public void DoAfter(float time, Action action)
    {
        StartCoroutine(_DoAfter(time, action));
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so changing mTimeScale stretches the delay, and a scale of
    /// 0 stalls it.
    /// </summary>
    public IEnumerator _DoAfter(float time, System.Action onComplete)
    {
        yield return new WaitForSeconds(time);
        if (onComplete != null) onComplete();
    }

    public IEnumerator _DoAfter(int frame, System.Action onComplete)
    {
        // Each yield of null waits one frame. With frame 0 or less, onComplete runs inside the
        // DoAfter call itself, because StartCoroutine executes up to the first yield straight
        // away.
        for (int i = 0; i < frame; i++)
            yield return null;

        if (onComplete != null) onComplete();
    }

    #endregion

    #region 错误捕获

    private void _OnLogError(string condition, string stackTrace, LogType type)
    {
        // Only errors and exceptions are kept; ordinary logs, warnings and asserts are ignored.
        if (type == LogType.Exception || type == LogType.Error)
        {
            // tempStrBuilder is reused for each entry: the condition and stack trace are joined
            // with no separator and ended with a newline. strBuilder gathers every entry until
            // OnDestroy clears it.
            tempStrBuilder.Clear();
            tempStrBuilder.Append(condition);
            tempStrBuilder.Append(stackTrace);
            tempStrBuilder.Append("\n");
            string str = tempStrBuilder.ToString();
            if (logCallBack != null)
            {
                logCallBack(str);
            }
            strBuilder.Append(str);
        }
    }

    public string GetLogError()
    {
        return strBuilder.ToString();
    }

    /// <summary>
    /// 日志窗口
    /// </summary>
    public LogPanel _logPanel;
    /// <summary>
    /// 日志面板
    /// </summary>
    public void ShowLogPanel()
    {
        // Unity's bool test on an Object also treats a destroyed panel as missing, so in that case
        // the panel is loaded again.
        if (!_logPanel)
        {
            GameObject go = Resourcer.Get("MAIN", "UI_LogPanel", Scene.instance.uiLayer2D);
            _logPanel = go.GetComponent<LogPanel>();
        }
    }

    public StringBuilder strBuilder = new StringBuilder();

    public static bool isShowingExitPanel = false;

    #endregion

    public delegate void LogCallBack(string str);

    List<ITickObject> _tickObjects = new List<ITickObject>();

    StringBuilder tempStrBuilder = new StringBuilder();
}
