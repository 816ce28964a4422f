/*
 * Sets the shared LuaFileUtils loader to one that reads Lua scripts through Resourcer from the lua
 * asset directory; Instance creates it on first use if no loader is set.
 */
using Core.Utilities;
using LuaInterface;


public class LuaLoadFileMTJ : LuaFileUtils

{
    public static LuaFileUtils Instance
    {
        get
        {
            if (LuaFileUtils.instance == null)
            {
                LuaFileUtils.instance = new LuaLoadFileMTJ();
            }
            return LuaFileUtils.instance;
        }
        protected set { LuaFileUtils.instance = value; }
    }

    public override byte[] ReadFile(string fileName)
    {
        return Resourcer.GetLua(AssetConst.GetAssetDir(AssetType.lua), fileName);
    }
}
