using LuaInterface;
using UnityEngine;

namespace Core.Utilities
{
    /// <summary>
    /// Passes the NGUI click and press of its object to Lua functions.
    /// </summary>
    public class LuaUIEventListener : MonoBehaviour
    {
        public LuaFunction onClick;
        public LuaFunction onPress;

        void OnClick()
        {
            if (onClick != null)
            {
                onClick.Call(gameObject);
            }
        }

        void OnPress(bool isPressed)
        {
            if (onPress != null)
            {
                onPress.Call(gameObject, isPressed);
            }
        }
    }
}
