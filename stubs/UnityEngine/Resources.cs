// Stand-in for Unity 4's Resources, TextAsset, Texture/Texture2D, ScriptableObject; assets are plain files (prefabs as JSON).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public sealed class Resources
    {
        static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var full = Path.Combine(Application.dataPath, "Resources", path);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (var f in Directory.GetFiles(dir, Path.GetFileName(full) + ".*").Where(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full)).OrderBy(f => f))
            {
                Object o;
                if (!_cache.TryGetValue(f, out o) || !o)
                {
                    o = AssetFile.Read(Path.GetFileName(full), Path.GetExtension(f), () => File.ReadAllBytes(f), systemTypeInstance);
                    if (o) _cache[f] = o;
                }
                if (o is GameObject && typeof(Component).IsAssignableFrom(systemTypeInstance)) o = ((GameObject)o).GetComponent(systemTypeInstance);
                if (systemTypeInstance.IsInstanceOfType(o)) return o;
            }
            return null;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest { _asset = Load<T>(path) }; }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var k in _cache.Where(kv => kv.Value == assetToUnload).Select(kv => kv.Key).ToArray()) _cache.Remove(k);
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        internal static void ResetState() { _cache.Clear(); }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object _asset;
        internal ResourceRequest() { }
        public Object asset { get { return _asset; } }
    }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public byte[] bytes { get { return _bytes; } }
        public string text { get { return Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF'); } }
    }

    public class ScriptableObject : Object { }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            if (data.Length > 24 && data[0] == 0x89 && data[1] == 'P')
            {
                width = BE(data, 16, 4);
                height = BE(data, 20, 4);
            }
            for (int i = 2; data[0] == 0xFF && i + 9 < data.Length && data[i] == 0xFF; i += 2 + BE(data, i + 2, 2))
                if (data[i + 1] >= 0xC0 && data[i + 1] <= 0xC3) { height = BE(data, i + 5, 2); width = BE(data, i + 7, 2); break; }
            return true;
        }

        static int BE(byte[] b, int at, int n) { int v = 0; for (int i = 0; i < n; i++) v = v << 8 | b[at + i]; return v; }
    }

    internal static class AssetFile
    {
        static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        internal static Object Read(string name, string ext, Func<byte[]> read, Type want)
        {
            Object o;
            switch (ext.ToLowerInvariant())
            {
                case ".txt": case ".bytes": case ".lua": case ".json": o = new TextAsset(read()); break;
                case ".prefab": o = Prefab(JObject.Parse(Text(read())), null, null); break;
                case ".asset":
                    var j = JObject.Parse(Text(read()));
                    var t = FindType((string)j["type"]);
                    if (t == null || !typeof(ScriptableObject).IsAssignableFrom(t) || !want.IsAssignableFrom(t)) return null;
                    o = (Object)Activator.CreateInstance(t, true);
                    Fill(o, j["fields"] as JObject, null);
                    break;
                case ".png": case ".jpg": var tex = new Texture2D(2, 2); tex.LoadImage(read()); o = tex; break;
                case ".mat": o = new Material(Text(read())); break;
                case ".anim": o = (Object)Activator.CreateInstance(typeof(AnimationClip), true); break;
                case ".wav": case ".ogg": o = (Object)Activator.CreateInstance(typeof(AudioClip), true); break;
                case ".controller": o = (Object)Activator.CreateInstance(typeof(RuntimeAnimatorController), true); break;
                default: return null;
            }
            o.name = name;
            return o;
        }

        static string Text(byte[] b) { return Encoding.UTF8.GetString(b).TrimStart('\uFEFF'); }

        internal static Type FindType(string name)
        {
            Type t;
            lock (_types)
            {
                if (_types.TryGetValue(name, out t)) return t;
                foreach (var n in new[] { name, "UnityEngine." + name, "UnityEngine.UI." + name })
                    if ((t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(n)).FirstOrDefault(x => x != null)) != null) break;
                if (t != null) _types[name] = t;
                return t;
            }
        }

        static float F(JToken a, int i, float d) { return a != null && a.Count() > i ? (float)a[i] : d; }
        static Vector3 V(JToken a, float d) { return new Vector3(F(a, 0, d), F(a, 1, d), F(a, 2, d)); }

        static GameObject Prefab(JObject n, Transform parent, List<KeyValuePair<Object, JObject>> fields)
        {
            bool top = fields == null;
            if (top) fields = new List<KeyValuePair<Object, JObject>>();
            var go = new GameObject((string)n["name"] ?? "GameObject", true)
            {
                _active = (bool?)n["active"] ?? true, tag = (string)n["tag"] ?? "Untagged", layer = (int?)n["layer"] ?? 0
            };
            var t = go.transform;
            t._lp = V(n["position"], 0);
            t._ls = V(n["scale"], 1);
            if (n["rotation"] != null) t._lr = Quaternion.Euler(V(n["rotation"], 0));
            if (parent != null) { t._parent = parent; parent._children.Add(t); }
            foreach (JObject c in n["components"] ?? new JArray())
            {
                var ct = FindType((string)c["type"]);
                if (ct == null) { Debug.LogWarning("prefab " + go.name + ": unknown component " + c["type"]); continue; }
                var comp = ct == typeof(Transform) ? t : go.AddComponent(ct);
                if (comp != null && c["fields"] != null) fields.Add(new KeyValuePair<Object, JObject>(comp, (JObject)c["fields"]));
            }
            foreach (JObject ch in n["children"] ?? new JArray()) Prefab(ch, t, fields);
            if (top) foreach (var kv in fields) Fill(kv.Key, kv.Value, go);
            return go;
        }

        static void Fill(object target, JObject fields, GameObject root)
        {
            if (fields == null) return;
            foreach (var p in fields.Properties())
            {
                FieldInfo f = null;
                PropertyInfo pi = null;
                const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var t = target.GetType(); t != null && f == null && pi == null; t = t.BaseType)
                {
                    f = t.GetField(p.Name, all);
                    pi = f == null ? t.GetProperty(p.Name, all) : null;
                    if (pi != null && !pi.CanWrite) pi = null;
                }
                try
                {
                    if (f != null) f.SetValue(target, Value(p.Value, f.FieldType, root));
                    else if (pi != null) pi.SetValue(target, Value(p.Value, pi.PropertyType, root), null);
                    else Debug.LogWarning("asset: no member " + p.Name + " on " + target.GetType().Name);
                }
                catch (Exception e) { Debug.LogWarning("asset: cannot set " + target.GetType().Name + "." + p.Name + ": " + e.Message); }
            }
        }

        static object Value(JToken v, Type t, GameObject root)
        {
            if (v.Type == JTokenType.Null) return null;
            if (typeof(Object).IsAssignableFrom(t) && v.Type == JTokenType.String)
            {
                var s = (string)v;
                bool comp = typeof(Component).IsAssignableFrom(t);
                GameObject go;
                if (s.StartsWith("@"))
                {
                    var tr = s.Length == 1 ? root.transform : root.transform.Find(s.Substring(1));
                    go = tr == null ? null : tr.gameObject;
                }
                else
                {
                    var o = Resources.Load(s, comp ? typeof(GameObject) : t);
                    if (!comp) return o;
                    go = o as GameObject;
                }
                return go == null ? null : comp ? (object)go.GetComponent(t) : go;
            }
            if (typeof(Delegate).IsAssignableFrom(t))
            {
                Delegate d = null;
                foreach (var e in v is JArray ? (IEnumerable<JToken>)v : new[] { v })
                {
                    var tr = (string)e["target"] == "@" ? root.transform : root.transform.Find(((string)e["target"]).Substring(1));
                    var c = tr.gameObject.GetComponent((string)e["component"]);
                    var m = MonoBehaviour.Method(c.GetType(), (string)e["method"]);
                    d = Delegate.Combine(d, Delegate.CreateDelegate(t, c, m));
                }
                return d;
            }
            if (t.IsEnum) return v.Type == JTokenType.String ? Enum.Parse(t, (string)v, true) : Enum.ToObject(t, (long)v);
            if (v is JArray)
            {
                var a = (JArray)v;
                if (t.IsArray)
                {
                    var r = Array.CreateInstance(t.GetElementType(), a.Count);
                    for (int i = 0; i < a.Count; i++) r.SetValue(Value(a[i], t.GetElementType(), root), i);
                    return r;
                }
                if (typeof(IList).IsAssignableFrom(t) && t.IsGenericType)
                {
                    var l = (IList)Activator.CreateInstance(t);
                    foreach (var e in a) l.Add(Value(e, t.GetGenericArguments()[0], root));
                    return l;
                }
                if (t.IsValueType) return Activator.CreateInstance(t, a.Select(x => (object)(float)x).ToArray());
            }
            if (v is JObject && !t.IsPrimitive && t != typeof(string))
            {
                var o = Activator.CreateInstance(t, true);
                Fill(o, (JObject)v, root);
                return o;
            }
            return v.ToObject(t);
        }
    }
}
