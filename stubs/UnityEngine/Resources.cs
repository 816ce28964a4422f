// Stand-in for Unity 4's Resources, TextAsset, Texture/Texture2D, ScriptableObject; assets are plain files (prefabs as JSON).
using System;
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

		static Object Load(string path, Type systemTypeInstance)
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
				if (systemTypeInstance.IsInstanceOfType(o)) return o;
			}
			return null;
		}

		/// <summary>
		/// The asset is loaded at once, so the request is already complete on return. Unity loads
		/// it in the background and fills asset when done.
		/// </summary>
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest { _asset = Load<T>(path) }; }

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var k in _cache.Where(kv => kv.Value == assetToUnload).Select(kv => kv.Key).ToArray()) _cache.Remove(k);
		}

		/// <summary>
		/// Nothing is unloaded here, whereas Unity frees the assets that no object references.
		/// </summary>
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

		/// <summary>
		/// Only the width and height are read from the image header, and no pixels are kept. Data
		/// whose header is not recognised keeps the current size and still gives true, whereas
		/// Unity decodes the image and returns false when it cannot.
		/// </summary>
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
				// Animation, audio and controller files give empty objects of their type and read
				// none of the file, unlike Unity, which loads the clip or controller data.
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
				t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(x => x != null);
				if (t != null) _types[name] = t;
				return t;
			}
		}

		static GameObject Prefab(JObject n, Transform parent, List<KeyValuePair<Object, JObject>> fields)
		{
			bool top = fields == null;
			if (top) fields = new List<KeyValuePair<Object, JObject>>();
			var go = new GameObject((string)n["name"], true);
			var t = go.transform;
			var p = n["position"];
			if (p != null) t._lp = new Vector3((float)p[0], (float)p[1], (float)p[2]);
			if (parent != null) { t._parent = parent; parent._children.Add(t); }
			foreach (JObject c in n["components"] ?? new JArray())
			{
				var ct = FindType((string)c["type"]);
				if (ct == null) { Debug.LogWarning("prefab " + go.name + ": unknown component " + c["type"]); continue; }
				var comp = go.AddComponent(ct);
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

		/// <summary>"@" is the prefab's root, "@a/b" the object at that path under it.</summary>
		static Transform At(GameObject root, string path) { return path == "@" ? root.transform : root.transform.Find(path.Substring(1)); }

		static object Value(JToken v, Type t, GameObject root)
		{
			if (v.Type == JTokenType.Null) return null;
			if (typeof(Object).IsAssignableFrom(t))
			{
				var tr = At(root, (string)v);
				return tr == null ? null : typeof(Component).IsAssignableFrom(t) ? (object)tr.gameObject.GetComponent(t) : tr.gameObject;
			}
			if (typeof(Delegate).IsAssignableFrom(t))
			{
				var c = At(root, (string)v["target"]).gameObject.GetComponent((string)v["component"]);
				return Delegate.CreateDelegate(t, c, MonoBehaviour.Method(c.GetType(), (string)v["method"]));
			}
			if (t.IsEnum) return Enum.Parse(t, (string)v, true);
			if (t.IsArray)
			{
				var a = (JArray)v;
				var r = Array.CreateInstance(t.GetElementType(), a.Count);
				for (int i = 0; i < a.Count; i++) r.SetValue(Value(a[i], t.GetElementType(), root), i);
				return r;
			}
			if (v is JObject)
			{
				var o = Activator.CreateInstance(t, true);
				Fill(o, (JObject)v, root);
				return o;
			}
			return v.ToObject(t);
		}
	}
}
