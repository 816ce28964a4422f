/// <summary>
/// Exposes VideoPlayer's two static play calls and a no-argument constructor to Lua through the
/// ToLua binding layer. Register has to run against a LuaState before Lua can call these functions,
/// because it builds the class table and binds each name to a callback. Each callback reads its
/// arguments from the Lua stack by position and calls into VideoPlayer. It then returns how many
/// values it pushed back. An exception thrown inside a callback is passed to toluaL_exception
/// instead of propagating out of the callback.
/// </summary>
public class VideoPlayerWrap
{
	public static void Register(LuaInterface.LuaState L)
	{
		L.BeginClass(typeof(VideoPlayer), typeof(System.Object));
		L.RegFunction("PlayVideo", PlayVideo);
		L.RegFunction("DoPlayVideo", DoPlayVideo);
		L.RegFunction("New", _CreateVideoPlayer);
		L.RegFunction("__tostring", LuaInterface.ToLua.op_ToString);
		L.EndClass();
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int _CreateVideoPlayer(System.IntPtr L)
	{
		try
		{
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			// Only a call with no arguments constructs; any argument raises a Lua error.
			if (count == 0)
			{
				VideoPlayer obj = new VideoPlayer();
				LuaInterface.ToLua.PushObject(L, obj);
				return 1;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to ctor method: VideoPlayer.New");
			}
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int PlayVideo(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 4);
			System.String arg0 = LuaInterface.ToLua.CheckString(L, 1);
			UnityEngine.Color arg1 = LuaInterface.ToLua.ToColor(L, 2);
			// Lua numbers arrive as doubles, and the cast truncates toward zero, so 2.9 becomes 2.
			int arg2 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 3);
			System.Action arg3 = null;
			LuaInterface.LuaTypes funcType4 = LuaInterface.LuaDLL.lua_type(L, 4);

			// A plain Lua function is wrapped into a System.Action by DelegateFactory; any other
			// value goes through CheckObject as an Action.
			if (funcType4 != LuaInterface.LuaTypes.LUA_TFUNCTION)
			{
				arg3 = (System.Action)LuaInterface.ToLua.CheckObject(L, 4, typeof(System.Action));
			}
			else
			{
				LuaInterface.LuaFunction func = LuaInterface.ToLua.ToLuaFunction(L, 4);
				arg3 = DelegateFactory.CreateDelegate(typeof(System.Action), func) as System.Action;
			}

			VideoPlayer.PlayVideo(arg0, arg1, arg2, arg3);
			// Zero results, since nothing is pushed back to Lua.
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int DoPlayVideo(System.IntPtr L)
	{
		try
		{
			// Arguments are read exactly as in PlayVideo.
			LuaInterface.ToLua.CheckArgsCount(L, 4);
			System.String arg0 = LuaInterface.ToLua.CheckString(L, 1);
			UnityEngine.Color arg1 = LuaInterface.ToLua.ToColor(L, 2);
			int arg2 = (int)LuaInterface.LuaDLL.luaL_checknumber(L, 3);
			System.Action arg3 = null;
			LuaInterface.LuaTypes funcType4 = LuaInterface.LuaDLL.lua_type(L, 4);

			if (funcType4 != LuaInterface.LuaTypes.LUA_TFUNCTION)
			{
				arg3 = (System.Action)LuaInterface.ToLua.CheckObject(L, 4, typeof(System.Action));
			}
			else
			{
				LuaInterface.LuaFunction func = LuaInterface.ToLua.ToLuaFunction(L, 4);
				arg3 = DelegateFactory.CreateDelegate(typeof(System.Action), func) as System.Action;
			}

			System.Collections.IEnumerator o = VideoPlayer.DoPlayVideo(arg0, arg1, arg2, arg3);
			// The enumerator is the single return value.
			LuaInterface.ToLua.Push(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}
}
