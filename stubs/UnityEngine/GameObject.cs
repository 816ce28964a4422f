// Stand-in for UnityEngine.GameObject (Unity 4): components, activation (Awake/OnEnable/OnDisable), tag, Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> _comps = new List<Component>();
		internal bool _active = true, _asset, _keep;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			_asset = asset;
			_comps.Add(new Transform { _go = this });
			if (!asset) FrameLoop.objects.Add(this);
		}

		/// <summary>
		/// Any string is taken as a tag here, while Unity throws if the tag is not defined in the
		/// project.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public Transform transform { get { return (Transform)_comps[0]; } }
		public bool activeSelf { get { return _active; } }
		public bool activeInHierarchy
		{
			get { var p = transform._parent; return _active && !_asset && !_destroyed && (p == null || p._go.activeInHierarchy); }
		}
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }

		public bool CompareTag(string tag) { return this.tag == tag; }

		public void SetActive(bool value)
		{
			if (_active == value) return;
			bool was = activeInHierarchy;
			_active = value;
			if (was != activeInHierarchy) Activate(this, !was);
		}

		internal static void Activate(GameObject g, bool on)
		{
			foreach (var mb in g._comps.OfType<MonoBehaviour>().ToArray())
			{
				if (!on) mb.StopAllCoroutines();
				if (on != g.activeInHierarchy) return;
				mb.SetOn(on);
			}
			foreach (var t in g.transform._children.ToArray()) if (t._go._active && on == g.activeInHierarchy) Activate(t._go, on);
		}

		internal void GoLive()
		{
			foreach (var t in transform.Tree())
			{
				t._go._asset = false;
				FrameLoop.objects.Add(t._go);
				foreach (var mb in t._go._comps.OfType<MonoBehaviour>()) FrameLoop.behaviours.Add(mb);
			}
			if (activeInHierarchy) Activate(this, true);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract || componentType == typeof(Transform))
			{
				Debug.LogError("AddComponent: " + componentType + " is not a component that can be added");
				return null;
			}
			var c = Construct(componentType);
			c._go = this;
			_comps.Add(c);
			var mb = c as MonoBehaviour;
			if (mb != null && !_asset)
			{
				FrameLoop.behaviours.Add(mb);
				if (activeInHierarchy) mb.SetOn(true);
			}
			return c;
		}

		internal static Component Construct(Type type)
		{
			Screen.inConstructor = true;
			try { return (Component)Activator.CreateInstance(type, true); }
			finally { Screen.inConstructor = false; }
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return _comps.FirstOrDefault(type.IsInstanceOfType); }
		public Component GetComponent(string type) { return _comps.FirstOrDefault(c => c.GetType().Name == type); }
		public T[] GetComponents<T>() { return _comps.OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var r = new List<T>();
			Collect(this, includeInactive, r);
			return r.ToArray();
		}

		static void Collect<T>(GameObject g, bool all, List<T> r)
		{
			if (!all && !g.activeInHierarchy) return;
			r.AddRange(g._comps.OfType<T>());
			foreach (var t in g.transform._children) Collect(t._go, all, r);
		}

		/// <summary>A name with '/' is a path from a root object down its children.</summary>
		public static GameObject Find(string name)
		{
			string[] path = name.Split(new[] { '/' }, 2);
			if (path.Length == 1) return FrameLoop.objects.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
			return FrameLoop.objects.Where(g => g.transform.parent == null && g.name == path[0]).Select(g => g.transform.Find(path[1]))
				.Where(t => t != null && t._go.activeInHierarchy).Select(t => t._go).FirstOrDefault();
		}
	}
}
