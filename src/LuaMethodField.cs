/*
 * Value pairs binding a Lua-visible name to C# callbacks: one function for a method, a getter and
 * setter for a field.
 */
using UnityEngine;

using LuaInterface;

public struct LuaMethod
{

    public string name;
    public LuaCSFunction func;
    public LuaMethod(string str, LuaCSFunction f)
    {
        name = str;
        func = f;
    }


}

public struct LuaField
{
    public string name;
    public LuaCSFunction getter;
    public LuaCSFunction setter;

    public LuaField(string str, LuaCSFunction g, LuaCSFunction s)
    {
        name = str;
        getter = g;
        setter = s;
    }
}
