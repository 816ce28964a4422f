// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity 4): life-cycle messages by reflection, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject _go;

		public GameObject gameObject { get { return _go; } }
		public Transform transform { get { return _go.transform; } }
		public override string name { get { return _go.name; } set { _go.name = value; } }

		public T GetComponent<T>() { return _go.GetComponent<T>(); }
		public Component GetComponent(string type) { return _go.GetComponent(type); }
		public T[] GetComponentsInChildren<T>() { return _go.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				var mb = this as MonoBehaviour;
				if (mb != null && mb._awoken && _go.activeInHierarchy) mb.SetOn(value);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken, _started, _on;
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> _methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		internal void SetOn(bool on)
		{
			if (_destroyed) return;
			if (!on)
			{
				if (_on) { _on = false; Call("OnDisable"); }
				return;
			}
			if (!_awoken)
			{
				_awoken = true;
				Call("Awake");
			}
			if (_enabled && !_on && !_destroyed && _go.activeInHierarchy) { _on = true; Call("OnEnable"); }
		}

		internal void Forget()
		{
			StopAllCoroutines();
			FrameLoop.behaviours.Remove(this);
			_on = false;
			_destroyed = true;
		}

		internal static MethodInfo Method(Type type, string name)
		{
			var key = new KeyValuePair<Type, string>(type, name);
			MethodInfo m;
			lock (_methods)
			{
				if (_methods.TryGetValue(key, out m)) return m;
				for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
				_methods[key] = m;
			}
			return m;
		}

		internal void Call(string message, object arg = null)
		{
			var m = Method(GetType(), message);
			if (m == null) return;
			try
			{
				var ps = m.GetParameters();
				var r = m.Invoke(this, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
				var ie = r as IEnumerator;
				// Here any message whose method returns an IEnumerator is run as a coroutine,
				// while Unity allows this only for some messages such as Start and not for Update.
				if (ie != null) StartCoroutine(ie);
			}
			catch (Exception e) { Debug.LogException(e is TargetInvocationException ? e.InnerException : e); }
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!_go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { _routine = routine, _owner = this };
			FrameLoop.coroutines.Add(c);
			c.Advance();
			return c;
		}

		public void StopAllCoroutines()
		{
			foreach (var c in FrameLoop.coroutines.Where(c => c._owner == this).ToArray()) c.Finish();
		}
	}
}
