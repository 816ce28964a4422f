// Stand-in for ToLua's LuaDLL/ToLua helpers, LuaTypes, LuaCSFunction, its attributes and Debugger, over KeraLua (Lua 5.4).
// A failed check throws LuaException; the guard around every registered C# function turns it into a Lua error.
using System;
using System.Collections;
using KeraLua;
using UnityEngine;

namespace LuaInterface
{
	public delegate int LuaCSFunction(IntPtr luaState);

	public enum LuaTypes
	{
		LUA_TFUNCTION = 6
	}

	public sealed class MonoPInvokeCallbackAttribute : Attribute
	{
		public MonoPInvokeCallbackAttribute(Type type) { }
	}

	public sealed class NoToLuaAttribute : Attribute
	{
	}

	public static class Debugger
	{
		public static bool useLog = true;

		public static void Log(string str)
		{
			if (useLog)
			{
				Debug.Log(str);
			}
		}

		public static void LogWarning(string str)
		{
			if (useLog)
			{
				Debug.LogWarning(str);
			}
		}

		public static void LogError(object message)
		{
			Debug.LogError(message);
		}

		public static void LogError(string str, params object[] args)
		{
			Debug.LogError(args.Length == 0 ? str : string.Format(str, args));
		}
	}

	public static class LuaDLL
	{
		public static int lua_gettop(IntPtr luaState)
		{
			return Lua.FromIntPtr(luaState).GetTop();
		}

		public static LuaTypes lua_type(IntPtr luaState, int index)
		{
			return (LuaTypes)Lua.FromIntPtr(luaState).Type(index);
		}

		public static double luaL_checknumber(IntPtr luaState, int stackPos)
		{
			Lua l = Lua.FromIntPtr(luaState);
			if (!l.IsNumber(stackPos))
			{
				throw ToLua.ArgError(l, stackPos, "number");
			}
			return l.ToNumber(stackPos);
		}

		public static int luaL_throw(IntPtr L, string message)
		{
			Lua l = Lua.FromIntPtr(L);
			l.SetTop(0);
			l.PushLightUserData(LuaState.ErrorTag);
			l.PushString(message);
			return 2;
		}

		public static int toluaL_exception(IntPtr L, Exception e)
		{
			return luaL_throw(L, e.Message);
		}
	}

	public static class ToLua
	{
		internal static LuaException ArgError(Lua l, int stackPos, string expected)
		{
			// Lua's own luaL_argerror also names the called function, as in bad argument #1 to 'f'
			// (number expected, got nil). Messages built here leave that part out.
			return new LuaException(string.Format("bad argument #{0} ({1} expected, got {2})", stackPos, expected, l.TypeName(stackPos)));
		}

		public static void CheckArgsCount(IntPtr L, int count)
		{
			int n = LuaDLL.lua_gettop(L);
			if (n != count)
			{
				throw new LuaException(string.Format("no overload for method takes '{0}' arguments", n));
			}
		}

		public static object CheckObject(IntPtr L, int stackPos, Type type)
		{
			Lua l = Lua.FromIntPtr(L);
			if (l.IsNil(stackPos))
			{
				return null;
			}
			object o = l.Type(stackPos) == LuaType.UserData ? LuaState.Get(L).ObjectAt(l, stackPos) : null;
			if (!type.IsInstanceOfType(o))
			{
				throw ArgError(l, stackPos, type.FullName);
			}
			return o;
		}

		public static string CheckString(IntPtr L, int stackPos)
		{
			Lua l = Lua.FromIntPtr(L);
			if (l.IsNil(stackPos))
			{
				return null;
			}
			if (!l.IsString(stackPos))
			{
				throw ArgError(l, stackPos, "string");
			}
			return l.ToString(stackPos, false);
		}

		public static int op_ToString(IntPtr L)
		{
			Lua l = Lua.FromIntPtr(L);
			object o = LuaState.Get(L).ToObject(l, 1);
			l.PushString(o == null ? "null" : o.ToString());
			return 1;
		}

		public static void Push(IntPtr L, IEnumerator iter)
		{
			PushObject(L, iter);
		}

		public static void PushObject(IntPtr L, object o)
		{
			LuaState.Get(L).PushObject(Lua.FromIntPtr(L), o);
		}

		/// <summary>A Lua Color is a table with the fields r, g, b and a.</summary>
		public static Color ToColor(IntPtr L, int stackPos)
		{
			Lua l = Lua.FromIntPtr(L);
			if (!l.IsTable(stackPos))
			{
				throw ArgError(l, stackPos, "Color");
			}
			float[] c = new float[4];
			string[] keys = { "r", "g", "b", "a" };
			for (int i = 0; i < 4; i++)
			{
				l.PushString(keys[i]);
				l.RawGet(stackPos < 0 ? stackPos - 1 : stackPos);
				c[i] = (float)l.ToNumber(-1);
				l.Pop(1);
			}
			return new Color(c[0], c[1], c[2], c[3]);
		}

		public static LuaFunction ToLuaFunction(IntPtr L, int stackPos)
		{
			Lua l = Lua.FromIntPtr(L);
			if (l.IsNil(stackPos))
			{
				return null;
			}
			l.PushCopy(stackPos);
			return new LuaFunction(l.Ref(LuaRegistry.Index), LuaState.Get(L));
		}
	}
}
