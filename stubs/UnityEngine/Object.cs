// Stand-in for UnityEngine.Object (Unity 4): alive/destroyed semantics, Instantiate (deep tree copy), Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string _name;
		internal bool _destroyed;

		public virtual string name { get { return _name; } set { _name = value; } }
		public HideFlags hideFlags { get; set; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static implicit operator bool(Object exists) { return !ReferenceEquals(exists, null) && !exists._destroyed; }
		public static bool operator ==(Object x, Object y) { bool a = !x, b = !y; return a || b ? a && b : ReferenceEquals(x, y); }
		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static void Destroy(Object obj)
		{
			// A Transform is skipped silently here. Unity also refuses to destroy it, but logs an
			// error telling the caller to destroy the GameObject instead.
			if (obj && !(obj is Transform) && !FrameLoop.destroyQueue.Contains(obj)) FrameLoop.destroyQueue.Add(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!obj || obj is Transform) return;
			var go = obj as GameObject;
			if (go != null) { DestroyTree(go); return; }
			var c = obj as Component;
			if (c != null)
			{
				var mb = c as MonoBehaviour;
				if (mb != null) { mb.SetOn(false); if (mb._awoken) mb.Call("OnDestroy"); mb.Forget(); }
				c._go._comps.Remove(c);
			}
			obj._destroyed = true;
		}

		static void DestroyTree(GameObject root)
		{
			var all = root.transform.Tree().Select(t => t.gameObject).ToList();
			foreach (var g in all) foreach (var mb in g._comps.OfType<MonoBehaviour>().ToArray()) mb.SetOn(false);
			foreach (var g in all) foreach (var mb in g._comps.OfType<MonoBehaviour>().ToArray()) if (mb._awoken && !mb._destroyed) mb.Call("OnDestroy");
			var p = root.transform._parent;
			if (p != null) { p._children.Remove(root.transform); root.transform._parent = null; }
			foreach (var g in all)
			{
				foreach (var c in g._comps) { c._destroyed = true; var mb = c as MonoBehaviour; if (mb != null) mb.Forget(); }
				g._destroyed = true;
				FrameLoop.objects.Remove(g);
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target is Component ? ((Component)target)._go : null);
			if (go != null) go.transform.root.gameObject._keep = true;
		}

		public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var r = new List<T>();
			foreach (var g in FrameLoop.objects.ToArray())
			{
				if (!g.activeInHierarchy) continue;
				if (g is T) r.Add(g as T);
				foreach (var c in g._comps) if (c is T) r.Add(c as T);
			}
			return r.ToArray();
		}

		public static Object Instantiate(Object original)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			// Only a GameObject can be cloned here, and any other Object fails this cast with an
			// InvalidCastException. Unity also clones a component (with its whole GameObject) or
			// an asset such as a material.
			var go = (GameObject)original;
			var map = new Dictionary<object, object>();
			var copy = Clone(go, null, map);
			foreach (var kv in map.ToArray())
				if (kv.Key is Component && !(kv.Key is Transform)) CopyFields(kv.Key, kv.Value, map);
			copy.name = go.name + "(Clone)";
			copy.GoLive();
			return copy;
		}

		static GameObject Clone(GameObject s, Transform parent, Dictionary<object, object> map)
		{
			var g = new GameObject(s.name, true) { _active = s._active, tag = s.tag };
			map[s] = g;
			var st = s.transform;
			var t = g.transform;
			map[st] = t;
			t._lp = st._lp; t._lr = st._lr; t._ls = st._ls;
			if (parent != null) { t._parent = parent; parent._children.Add(t); }
			foreach (var c in s._comps.Skip(1))
			{
				var n = GameObject.Construct(c.GetType());
				n._go = g;
				var b = c as Behaviour;
				if (b != null) ((Behaviour)n)._enabled = b._enabled;
				g._comps.Add(n);
				map[c] = n;
			}
			foreach (var ch in st._children) Clone(ch.gameObject, t, map);
			return g;
		}

		static void CopyFields(object s, object d, Dictionary<object, object> map)
		{
			for (var t = s.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// All instance fields are copied, private ones included, except readonly,
					// [NonSerialized] and non-public delegate fields. Unity's Instantiate copies
					// only serialized fields and leaves the rest at their initial values.
					if (f.IsInitOnly || f.IsNotSerialized || !f.IsPublic && typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					bool ok;
					var v = CopyValue(f.GetValue(s), f.FieldType, map, out ok);
					if (ok) f.SetValue(d, v);
				}
			}
		}

		static object CopyValue(object v, Type type, Dictionary<object, object> map, out bool ok)
		{
			ok = true;
			if (v == null || type.IsValueType || v is string) return v;
			object r;
			if (v is Object) return map.TryGetValue(v, out r) ? r : v;
			if (map.TryGetValue(v, out r)) return r;
			var del = v as Delegate;
			if (del != null)
				return Delegate.Combine(del.GetInvocationList().Select(x => x.Target is Object && map.ContainsKey(x.Target)
					? Delegate.CreateDelegate(x.GetType(), map[x.Target], x.Method) : x).ToArray());
			var vt = v.GetType();
			var arr = v as Array;
			if (arr != null)
			{
				var a = Array.CreateInstance(vt.GetElementType(), arr.Length);
				map[v] = a;
				for (int i = 0; i < arr.Length; i++) a.SetValue(CopyValue(arr.GetValue(i), vt.GetElementType(), map, out ok), i);
				ok = true;
				return a;
			}
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
			{
				var l = (IList)Activator.CreateInstance(vt);
				map[v] = l;
				var et = vt.GetGenericArguments()[0];
				foreach (var e in (IList)v) l.Add(CopyValue(e, et, map, out ok));
				ok = true;
				return l;
			}
			if (vt.Assembly == typeof(object).Assembly || vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
			{
				ok = false;
				return v;
			}
			var o = Activator.CreateInstance(vt, true);
			map[v] = o;
			CopyFields(v, o, map);
			return o;
		}
	}
}
