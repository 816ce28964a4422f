/*
 * Adapts the Lua client: files come through LuaLoadFileMTJ, the cjson library is opened, and
 * Global.lua runs before the base start-up. Main receives GameConfig's debug flag, and the static
 * CallLuaFunction lets C# call a global Lua function by name.
 */
using UnityEngine;
using LuaInterface; 


public class LuaClientMTJ : LuaClient {
	override protected LuaFileUtils InitLoader()
	{
        return LuaLoadFileMTJ.Instance;
	}
    protected override void OpenLibs()
    {
        base.OpenLibs();
        this.OpenCJson();
    }
    /// <summary>
    /// Calls the Lua global Main in protected mode with the debug flag as its only argument, then
    /// releases the function.
    /// </summary>
    protected override void CallMain()
    {
        LuaFunction func = luaState.GetFunction("Main");
        func.BeginPCall();
        func.Push(GameConfig.instance.debugFlg);
        func.PCall();
        func.EndPCall();
        func.Dispose();
        func = null;
    }
    protected override void StartMain()
    {
        luaState.DoFile("Common/Global.lua");
        base.StartMain();
    }

    /// <summary>
    /// Returns null when no client exists or the global is missing; unused arguments go to Lua as
    /// null, and the results are whatever the function returns.
    /// </summary>
    static public object [] CallLuaFunction(string funcName,object p1=null,object p2 = null,object p3 = null,object p4 = null,object p5 = null,object p6 = null,object p7 = null,object p8 = null,object p9 = null)
    {
        if (LuaClient.Instance == null)
        {
            return null;
        }
        LuaFunction luaFunc = LuaClient.GetMainState().GetFunction(funcName);
        if (luaFunc == null)
        {
            return null;
        }

        object[] results;
        try
        {
            results = luaFunc.Call(p1, p2, p3, p4, p5, p6, p7, p8, p9);
        }
        finally
        {
            // The function reference is released after every call, also when the function raises an error.
            luaFunc.Dispose();
        }
        luaFunc = null;
        return results;
    }
    /// <summary>
    /// DisposeGame reaches Lua first, while the state is still open; then the loop object and the
    /// base client are torn down.
    /// </summary>
    public override void Destroy()
    {
        CallLuaFunction("DisposeGame");
        if (loop != null)
        {
            loop.Destroy();
            GameObject.DestroyImmediate(loop);
            loop = null;
        }
        base.Destroy();
    }
}
