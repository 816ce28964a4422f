using System.Collections.Generic;
using UnityEngine;

namespace Core.Utilities
{
    /// <summary>
    /// The game's way to assets, over AssetMgr: an asset's path is "{dir}/{name}". Every instance from Get
    /// holds one count of its prefab until Recycle; an instance destroyed directly gives its count back in
    /// the next Step. Pooled instances keep their count and are handed out again by Get.
    /// </summary>
    public static class Resourcer
    {
        private static readonly Dictionary<GameObject, string> _instances = new Dictionary<GameObject, string>();
        private static readonly Dictionary<string, Stack<GameObject>> _pool = new Dictionary<string, Stack<GameObject>>();
        private static readonly List<GameObject> _dead = new List<GameObject>();

        public static T GetAsset<T>(string path) where T : Object
        {
            return AssetMgr.instance.GetAsset<T>(path, (AssetType)AssetConst.GetAssetType(path));
        }

        /// <summary>
        /// An instance of the prefab under parent, keeping the prefab's local position, rotation and scale.
        /// </summary>
        public static GameObject Get(string dir, string name, Transform parent = null)
        {
            string path = Join(dir, name);
            GameObject go = TakePooled(path);
            if (go == null)
            {
                GameObject prefab = GetAsset<GameObject>(path);
                if (prefab == null)
                {
                    return null;
                }
                go = Object.Instantiate(prefab) as GameObject;
                _instances.Add(go, path);
            }
            Transform t = go.transform;
            Vector3 pos = t.localPosition;
            Quaternion rot = t.localRotation;
            Vector3 scale = t.localScale;
            t.parent = parent;
            t.localPosition = pos;
            t.localRotation = rot;
            t.localScale = scale;
            go.SetActive(true);
            return go;
        }

        /// <summary>
        /// Lua source of "{dir}{fileName}", with or without ".lua"; null when missing.
        /// </summary>
        public static byte[] GetLua(string dir, string fileName)
        {
            if (fileName.EndsWith(".lua"))
            {
                fileName = fileName.Substring(0, fileName.Length - 4);
            }
            return GetBytes(dir, fileName);
        }

        /// <summary>
        /// Bytes of a text asset, which is let go at once; null when missing.
        /// </summary>
        public static byte[] GetBytes(string dir, string file)
        {
            string path = Join(dir, file);
            TextAsset ta = GetAsset<TextAsset>(path);
            if (ta == null)
            {
                return null;
            }
            byte[] bytes = ta.bytes;
            Recycle(path);
            return bytes;
        }

        public static Material GetMaterial(string path)
        {
            return GetAsset<Material>(path);
        }

        public static Texture GetTexture(string dir, string name)
        {
            return GetAsset<Texture>(Join(dir, name));
        }

        /// <summary>
        /// Clip "Animations/{type}/{animDir}/{name}"; animDir defaults to "Animation".
        /// </summary>
        public static AnimationClip GetAnim(string type, string name, string animDir)
        {
            return GetAsset<AnimationClip>(string.Format("Animations/{0}/{1}/{2}", type, string.IsNullOrEmpty(animDir) ? "Animation" : animDir, name));
        }

        /// <summary>
        /// Lets go of one count of an asset taken by path.
        /// </summary>
        public static void Recycle(string path)
        {
            AssetMgr.instance.UnLoadAsset(path, true);
        }

        /// <summary>
        /// Gives back an instance from Get: pooled (hidden, left where it is) or destroyed with its count let go.
        /// </summary>
        public static void Recycle(GameObject go, bool canPool)
        {
            string path;
            if (!_instances.TryGetValue(go, out path))
            {
                Object.Destroy(go);
                return;
            }
            if (canPool)
            {
                Stack<GameObject> stack;
                if (!_pool.TryGetValue(path, out stack))
                {
                    stack = new Stack<GameObject>();
                    _pool.Add(path, stack);
                }
                if (!stack.Contains(go))
                {
                    go.SetActive(false);
                    stack.Push(go);
                }
                return;
            }
            _instances.Remove(go);
            Object.Destroy(go);
            Recycle(path);
        }

        /// <summary>
        /// Lets go of the counts of instances that were destroyed without Recycle.
        /// </summary>
        public static void Step()
        {
            foreach (KeyValuePair<GameObject, string> kv in _instances)
            {
                if (!kv.Key)
                {
                    _dead.Add(kv.Key);
                }
            }
            for (int i = 0; i < _dead.Count; i++)
            {
                Recycle(_instances[_dead[i]]);
                _instances.Remove(_dead[i]);
            }
            _dead.Clear();
        }

        /// <summary>
        /// Destroys the pooled instances and forgets all; AssetMgr.Clear unloads the assets.
        /// </summary>
        public static void Clear()
        {
            foreach (Stack<GameObject> stack in _pool.Values)
            {
                foreach (GameObject go in stack)
                {
                    if (go)
                    {
                        Object.Destroy(go);
                    }
                }
            }
            _pool.Clear();
            _instances.Clear();
        }

        private static GameObject TakePooled(string path)
        {
            Stack<GameObject> stack;
            if (_pool.TryGetValue(path, out stack))
            {
                while (stack.Count > 0)
                {
                    GameObject go = stack.Pop();
                    if (go)
                    {
                        return go;
                    }
                }
            }
            return null;
        }

        private static string Join(string dir, string name)
        {
            return dir.Length == 0 ? name : dir.TrimEnd('/') + "/" + name;
        }
    }
}
