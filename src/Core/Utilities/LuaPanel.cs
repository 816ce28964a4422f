using LuaInterface;
using UnityEngine;

namespace Core.Utilities
{
    /// <summary>
    /// A UI panel driven from Lua. canPool lets UIUtil.RecycleUI keep it for reuse; onRecycle (set by the
    /// panel's script) hears when it is given back.
    /// </summary>
    public class LuaPanel : MonoBehaviour
    {
        public bool canPool;
        public LuaFunction onRecycle;

        public void OnRecycle()
        {
            if (onRecycle != null)
            {
                onRecycle.Call(gameObject);
            }
        }
    }
}
