// Stand-in for ToLua's LuaBaseRef, LuaFunction and LuaTable: registry references to Lua values, called in protected mode.
using System;
using KeraLua;

namespace LuaInterface
{
	public abstract class LuaBaseRef : IDisposable
	{
		internal int reference;
		internal LuaState state;

		protected LuaBaseRef(int reference, LuaState state)
		{
			this.reference = reference;
			this.state = state;
		}

		public virtual void Dispose()
		{
			if (state != null && state.lua != null)
			{
				state.lua.Unref(LuaRegistry.Index, reference);
			}
			state = null;
		}
	}

	public class LuaFunction : LuaBaseRef
	{
		int _oldTop = -1;

		public LuaFunction(int reference, LuaState state) : base(reference, state) { }

		public void BeginPCall()
		{
			Lua l = state.lua;
			_oldTop = l.GetTop();
			state.PushTrace();
			l.RawGetInteger(LuaRegistry.Index, reference);
		}

		public void Push(bool b)
		{
			state.lua.PushBoolean(b);
		}

		public void PCall()
		{
			Lua l = state.lua;
			if (l.PCall(l.GetTop() - _oldTop - 2, -1, _oldTop + 1) != LuaStatus.OK)
			{
				state.Throw(_oldTop);
			}
		}

		public void EndPCall()
		{
			state.lua.SetTop(_oldTop);
		}

		/// <summary>Calls the function with the arguments and returns its results (null when it returns none).</summary>
		public object[] Call(params object[] args)
		{
			Lua l = state.lua;
			int top = l.GetTop();
			args = args ?? new object[0];
			state.PushTrace();
			l.RawGetInteger(LuaRegistry.Index, reference);
			foreach (object arg in args)
			{
				state.Push(l, arg);
			}
			if (l.PCall(args.Length, -1, top + 1) != LuaStatus.OK)
			{
				state.Throw(top);
			}
			int n = l.GetTop() - top - 1;
			object[] results = n > 0 ? new object[n] : null;
			for (int i = 0; i < n; i++)
			{
				results[i] = state.ToObject(l, top + 2 + i);
			}
			l.SetTop(top);
			return results;
		}
	}

	public class LuaTable : LuaBaseRef
	{
		public LuaTable(int reference, LuaState state) : base(reference, state) { }

		public int Length
		{
			get
			{
				Lua l = state.lua;
				l.RawGetInteger(LuaRegistry.Index, reference);
				int n = (int)l.RawLen(-1);
				l.Pop(1);
				return n;
			}
		}

		/// <summary>
		/// This indexer only reads, and the table offers no string key. ToLua's LuaTable also has
		/// setters and a string indexer.
		/// </summary>
		public object this[int key]
		{
			get
			{
				Lua l = state.lua;
				l.RawGetInteger(LuaRegistry.Index, reference);
				l.RawGetInteger(-1, key);
				object o = state.ToObject(l, -1);
				l.Pop(2);
				return o;
			}
		}
	}
}
