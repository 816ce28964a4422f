// Stand-in for the LuaBinder and DelegateFactory that ToLua's generator writes for a project (global namespace):
// this project's only wrap is VideoPlayerWrap, and its only Lua-made delegate type is System.Action.
using System;
using System.Collections.Generic;
using LuaInterface;

public static class LuaBinder
{
	public static void Bind(LuaState L)
	{
		L.BeginModule(null);
		VideoPlayerWrap.Register(L);
		L.EndModule();
	}
}

public static class DelegateFactory
{
	static readonly Dictionary<Type, Func<LuaFunction, Delegate>> _creators = new Dictionary<Type, Func<LuaFunction, Delegate>>();

	public static void Init()
	{
		_creators[typeof(Action)] = func => (Action)(() => func.Call());
	}

	public static Delegate CreateDelegate(Type t, LuaFunction func)
	{
		Func<LuaFunction, Delegate> create;
		if (!_creators.TryGetValue(t, out create))
		{
			throw new LuaException(string.Format("Delegate {0} not register", t.FullName));
		}
		return create(func);
	}
}
