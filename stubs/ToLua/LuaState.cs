// Stand-in for ToLua's LuaInterface.LuaState: a real Lua 5.4 state (KeraLua) that reads scripts through LuaFileUtils,
// registers C# classes (BeginModule/BeginClass/RegFunction) and hands C# objects to Lua as userdata.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using KeraLua;

namespace LuaInterface
{
	public class LuaException : Exception
	{
		public LuaException(string message) : base(message) { }
	}

	public class LuaState : IDisposable
	{
		// A C# function never raises a Lua error itself (a longjmp must not cross managed frames): it returns this tag
		// and the message, and the Lua closure that wraps every C# function raises the error.
		internal static readonly IntPtr ErrorTag = new IntPtr(0x7E57);
		// Also installs print (to Debugger.Log) and the require searcher that reads through LuaFileUtils.
		const string Boot = @"local tag, err, print, loader = ...
local function ret(a, ...) if rawequal(a, tag) then err((...), 2) end return a, ... end
local function wrap(f) return function(...) return ret(f(...)) end end
_G.print = wrap(print)
table.insert(package.searchers, 2, wrap(loader))
return wrap, debug.traceback, setmetatable({}, { __mode = 'v' })";
		static readonly Dictionary<IntPtr, LuaState> _states = new Dictionary<IntPtr, LuaState>();
		static readonly List<KeraLua.LuaFunction> _alive = new List<KeraLua.LuaFunction>();

		internal Lua lua;
		readonly List<object> _objs = new List<object>();
		readonly Stack<int> _free = new Stack<int>();
		readonly Dictionary<object, int> _slots = new Dictionary<object, int>(RefComparer.Instance);
		readonly Dictionary<Type, int> _classes = new Dictionary<Type, int>();
		readonly int _wrap, _trace, _ubox, _objMeta;

		public LuaState()
		{
			lua = new Lua(true);
			lua.Encoding = Encoding.UTF8;
			_states[lua.Handle] = this;
			lua.LoadString(Boot, "=tolua");
			lua.PushLightUserData(ErrorTag);
			lua.GetGlobal("error");
			lua.PushCFunction(Guard(Print));
			lua.PushCFunction(Guard(Loader));
			lua.Call(4, 3);
			_ubox = lua.Ref(LuaRegistry.Index);
			_trace = lua.Ref(LuaRegistry.Index);
			_wrap = lua.Ref(LuaRegistry.Index);
			lua.NewTable();
			SetMeta();
			_objMeta = lua.Ref(LuaRegistry.Index);
		}

		internal static LuaState Get(IntPtr L)
		{
			LuaState state;
			if (!_states.TryGetValue(L, out state))
			{
				_states.TryGetValue(Lua.FromIntPtr(L).MainThread.Handle, out state);
			}
			return state;
		}

		public void DoFile(string fileName)
		{
			byte[] buffer = LuaFileUtils.Instance.ReadFile(fileName);
			if (buffer == null)
			{
				throw new LuaException("cannot open " + fileName);
			}
			DoBuffer(buffer, "@" + fileName);
		}

		public void DoString(string chunk)
		{
			DoBuffer(Encoding.UTF8.GetBytes(chunk), "LuaState.cs");
		}

		void DoBuffer(byte[] buffer, string chunkName)
		{
			int top = lua.GetTop();
			lua.RawGetInteger(LuaRegistry.Index, _trace);
			if (lua.LoadBuffer(buffer, chunkName) != LuaStatus.OK || lua.PCall(0, 0, top + 1) != LuaStatus.OK)
			{
				Throw(top);
			}
			lua.SetTop(top);
		}

		internal void Throw(int top)
		{
			string message = lua.ToString(-1);
			lua.SetTop(top);
			throw new LuaException(message);
		}

		// A raw lookup: a strict-mode __index on _G must not raise an error outside a protected call.
		public LuaFunction GetFunction(string name, bool beLogMiss = true)
		{
			// This looks up only a plain global name and makes a new registry reference on every
			// call. ToLua's GetFunction also resolves dotted paths such as "a.b.f" and returns a
			// cached LuaFunction for a name it has already seen.
			lua.PushGlobalTable();
			lua.PushString(name);
			LuaType type = lua.RawGet(-2);
			lua.Remove(-2);
			if (type != LuaType.Function)
			{
				lua.Pop(1);
				if (beLogMiss)
				{
					Debugger.LogWarning("Lua function " + name + " not exists");
				}
				return null;
			}
			return new LuaFunction(lua.Ref(LuaRegistry.Index), this);
		}

		internal void PushTrace()
		{
			lua.RawGetInteger(LuaRegistry.Index, _trace);
		}

		/// <summary>Only the global module: the generated binder passes null.</summary>
		public void BeginModule(string name)
		{
			lua.PushGlobalTable();
		}

		public void EndModule()
		{
			lua.Pop(1);
		}

		/// <summary>
		/// baseType is ignored, so a class table does not fall back to its base class's functions.
		/// ToLua chains the new class's metatable to the base type's. Pushed objects still get a
		/// registered base's metatable through MetaFor.
		/// </summary>
		public void BeginClass(Type t, Type baseType)
		{
			lua.GetSubTable(-1, t.Name);
			lua.PushCopy(-1);
			_classes[t] = lua.Ref(LuaRegistry.Index);
		}

		public void RegFunction(string name, LuaCSFunction func)
		{
			PushFunction(lua, func);
			lua.SetField(-2, name);
		}

		public void EndClass()
		{
			SetMeta();
			lua.Pop(1);
		}

		// Marks a table as the metatable of pushed C# objects: lookups fall back to the table itself.
		void SetMeta()
		{
			lua.PushCopy(-1);
			lua.SetField(-2, "__index");
			PushFunction(lua, Collect);
			lua.SetField(-2, "__gc");
			lua.PushBoolean(true);
			lua.SetField(-2, "__cs");
		}

		/// <summary>
		/// This registers only "cjson", holding encode, decode and null. ToLua's LuaClient also
		/// registers "cjson.safe". lua-cjson's own table carries more functions as well, such as
		/// encode_sparse_array.
		/// </summary>
		internal void OpenCJson()
		{
			lua.GetSubTable((int)LuaRegistry.Index, "_LOADED");
			lua.NewTable();
			PushFunction(lua, CJson.Encode);
			lua.SetField(-2, "encode");
			PushFunction(lua, CJson.Decode);
			lua.SetField(-2, "decode");
			lua.PushLightUserData(IntPtr.Zero);
			lua.SetField(-2, "null");
			lua.SetField(-2, "cjson");
			lua.Pop(1);
		}

		internal void PushFunction(Lua l, LuaCSFunction func)
		{
			l.RawGetInteger(LuaRegistry.Index, _wrap);
			l.PushCFunction(Guard(func));
			l.Call(1, 1);
		}

		static KeraLua.LuaFunction Guard(LuaCSFunction func)
		{
			KeraLua.LuaFunction f = L =>
			{
				try
				{
					return func(L);
				}
				catch (Exception e)
				{
					return LuaDLL.toluaL_exception(L, e);
				}
			};
			_alive.Add(f);
			return f;
		}

		internal void Push(Lua l, object o)
		{
			if (o == null)
			{
				l.PushNil();
				return;
			}
			switch (Type.GetTypeCode(o.GetType()))
			{
				case TypeCode.Boolean: l.PushBoolean((bool)o); return;
				case TypeCode.String: l.PushString((string)o); return;
				case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal: l.PushNumber(Convert.ToDouble(o)); return;
				case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16: case TypeCode.Int32:
				case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64: l.PushInteger(Convert.ToInt64(o)); return;
			}
			LuaBaseRef r = o as LuaBaseRef;
			if (r != null)
			{
				l.RawGetInteger(LuaRegistry.Index, r.reference);
			}
			else
			{
				PushObject(l, o);
			}
		}

		// The same C# object comes back as the same userdata while Lua holds it (a weak table of slots).
		internal void PushObject(Lua l, object o)
		{
			if (o == null)
			{
				l.PushNil();
				return;
			}
			int slot;
			l.RawGetInteger(LuaRegistry.Index, _ubox);
			if (_slots.TryGetValue(o, out slot))
			{
				if (l.RawGetInteger(-1, slot) == LuaType.UserData)
				{
					l.Remove(-2);
					return;
				}
				l.Pop(1);
			}
			if (_free.Count > 0)
			{
				slot = _free.Pop();
				_objs[slot] = o;
			}
			else
			{
				slot = _objs.Count;
				_objs.Add(o);
			}
			_slots[o] = slot;
			Marshal.WriteInt32(l.NewUserData(4), slot);
			l.RawGetInteger(LuaRegistry.Index, MetaFor(o.GetType()));
			l.SetMetaTable(-2);
			l.PushCopy(-1);
			l.RawSetInteger(-3, slot);
			l.Remove(-2);
		}

		int MetaFor(Type t)
		{
			int reference;
			for (; t != null; t = t.BaseType)
			{
				if (_classes.TryGetValue(t, out reference))
				{
					return reference;
				}
			}
			return _objMeta;
		}

		internal object ToObject(Lua l, int index)
		{
			switch (l.Type(index))
			{
				case LuaType.Boolean: return l.ToBoolean(index);
				case LuaType.Number: return l.ToNumber(index);
				case LuaType.String: return l.ToString(index, false);
				case LuaType.Table: l.PushCopy(index); return new LuaTable(l.Ref(LuaRegistry.Index), this);
				case LuaType.Function: l.PushCopy(index); return new LuaFunction(l.Ref(LuaRegistry.Index), this);
				case LuaType.UserData: return ObjectAt(l, index);
				default: return null;
			}
		}

		internal object ObjectAt(Lua l, int index)
		{
			if (l.GetMetaField(index, "__cs") == LuaType.Nil)
			{
				return null;
			}
			l.Pop(1);
			return _objs[Marshal.ReadInt32(l.ToUserData(index))];
		}

		int Collect(IntPtr L)
		{
			int slot = Marshal.ReadInt32(Lua.FromIntPtr(L).ToUserData(1));
			object o = _objs[slot];
			int current;
			if (_slots.TryGetValue(o, out current) && current == slot)
			{
				_slots.Remove(o);
			}
			_objs[slot] = null;
			_free.Push(slot);
			return 0;
		}

		static int Print(IntPtr L)
		{
			Lua l = Lua.FromIntPtr(L);
			StringBuilder sb = new StringBuilder();
			for (int i = 1, n = l.GetTop(); i <= n; i++)
			{
				sb.Append(i > 1 ? "\t" : "").Append(l.ToString(i));
			}
			Debugger.Log(sb.ToString());
			return 0;
		}

		// package.searchers[2]: require "a.b" reads "a/b.lua" through LuaFileUtils.
		static int Loader(IntPtr L)
		{
			Lua l = Lua.FromIntPtr(L);
			string name = l.ToString(1, false);
			string fileName = (name.EndsWith(".lua") ? name.Substring(0, name.Length - 4) : name).Replace('.', '/') + ".lua";
			byte[] buffer = LuaFileUtils.Instance.ReadFile(fileName);
			if (buffer == null)
			{
				l.PushString("\n\tno file '" + fileName + "' in LuaFileUtils");
				return 1;
			}
			if (l.LoadBuffer(buffer, "@" + fileName) != LuaStatus.OK)
			{
				return LuaDLL.luaL_throw(L, l.ToString(-1));
			}
			l.PushString(fileName);
			return 2;
		}

		public void Dispose()
		{
			if (lua != null)
			{
				IntPtr handle = lua.Handle;
				lua.Close();
				_states.Remove(handle);
				lua = null;
			}
		}

		sealed class RefComparer : IEqualityComparer<object>
		{
			public static readonly RefComparer Instance = new RefComparer();
			public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
		}
	}
}
