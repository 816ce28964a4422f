// Stand-in for ToLua's LuaFileUtils: the loader that LuaState asks for script bytes (DoFile, require).
using System.IO;
using UnityEngine;

namespace LuaInterface
{
	public class LuaFileUtils
	{
		protected static LuaFileUtils instance;

		public static LuaFileUtils Instance
		{
			get { return instance ?? (instance = new LuaFileUtils()); }
		}

		/// <summary>Reads Assets/Lua/&lt;fileName&gt;; null when there is no such file.</summary>
		public virtual byte[] ReadFile(string fileName)
		{
			string path = Path.Combine(Application.dataPath + "/Lua", fileName.EndsWith(".lua") ? fileName : fileName + ".lua");
			return File.Exists(path) ? File.ReadAllBytes(path) : null;
		}
	}
}
