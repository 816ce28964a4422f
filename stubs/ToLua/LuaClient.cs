// Stand-in for ToLua's LuaClient and LuaLooper (global namespace, as in ToLua): the MonoBehaviour that opens the Lua
// state, binds the C# wraps, runs Main.lua and calls Main, and the looper that drives Lua's Update/LateUpdate.
using LuaInterface;
using UnityEngine;

public class LuaClient : MonoBehaviour
{
	public static LuaClient Instance { get; protected set; }

	protected LuaState luaState;
	protected LuaLooper loop;

	public static LuaState GetMainState()
	{
		return Instance.luaState;
	}

	protected virtual void Awake()
	{
		Instance = this;
		Init();
	}

	protected virtual void Init()
	{
		InitLoader();
		luaState = new LuaState();
		OpenLibs();
		Bind();
		StartLooper();
		StartMain();
	}

	protected virtual LuaFileUtils InitLoader()
	{
		return LuaFileUtils.Instance;
	}

	// ToLua opens its native extras (pb, lpeg, socket, ...) here; this build has none of them.
	protected virtual void OpenLibs()
	{
	}

	protected void OpenCJson()
	{
		luaState.OpenCJson();
	}

	protected virtual void Bind()
	{
		LuaBinder.Bind(luaState);
		DelegateFactory.Init();
	}

	protected virtual void StartLooper()
	{
		loop = gameObject.AddComponent<LuaLooper>();
		loop.luaState = luaState;
	}

	protected virtual void StartMain()
	{
		luaState.DoFile("Main.lua");
		CallMain();
	}

	protected virtual void CallMain()
	{
		LuaFunction main = luaState.GetFunction("Main");
		main.Call();
		main.Dispose();
	}

	public virtual void Destroy()
	{
		if (luaState != null)
		{
			LuaState state = luaState;
			luaState = null;
			if (Instance == this)
			{
				Instance = null;
			}
			state.Dispose();
		}
	}

	protected void OnDestroy()
	{
		Destroy();
	}

	protected void OnApplicationQuit()
	{
		Destroy();
	}
}

public class LuaLooper : MonoBehaviour
{
	public LuaState luaState;
	LuaFunction _update, _lateUpdate;

	// Main has run by now (it runs in LuaClient.Awake), so the global Update/LateUpdate it defines are found.
	void Start()
	{
		_update = luaState.GetFunction("Update", false);
		_lateUpdate = luaState.GetFunction("LateUpdate", false);
	}

	void Update()
	{
		if (luaState != null && _update != null)
		{
			// The engine has no unscaled clock: deltaTime stands for both arguments.
			_update.Call(Time.deltaTime, Time.deltaTime);
		}
	}

	void LateUpdate()
	{
		if (luaState != null && _lateUpdate != null)
		{
			_lateUpdate.Call();
		}
	}

	public void Destroy()
	{
		luaState = null;
		_update = _lateUpdate = null;
	}

	void OnDestroy()
	{
		Destroy();
	}
}
