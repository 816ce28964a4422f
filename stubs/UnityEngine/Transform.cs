// Stand-in for UnityEngine.Transform (Unity 4): hierarchy, local and world position/rotation/scale.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		internal Vector3 _lp, _ls = new Vector3(1, 1, 1);
		internal Quaternion _lr = new Quaternion(0, 0, 0, 1);

		internal Transform() { }

		internal IEnumerable<Transform> Tree() { return new[] { this }.Concat(_children.ToArray().SelectMany(c => c.Tree())); }

		public Transform parent
		{
			get { return _parent; }
			set
			{
				if (value == _parent) return;
				for (var p = value; p != null; p = p._parent) if (p == this) return;
				Vector3 pos = position, scale = lossyScale;
				Quaternion rot = rotation;
				bool was = _go.activeInHierarchy;
				if (_parent != null) _parent._children.Remove(this);
				_parent = value;
				if (value != null) value._children.Add(this);
				position = pos;
				rotation = rot;
				var ps = value == null ? Vector3.one : value.lossyScale;
				_ls = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
				if (was != _go.activeInHierarchy) GameObject.Activate(_go, !was);
			}
		}

		public Transform root { get { return _parent == null ? this : _parent.root; } }
		public int childCount { get { return _children.Count; } }
		public Transform GetChild(int index) { return _children[index]; }
		public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }

		public Transform Find(string name)
		{
			var t = this;
			foreach (var part in name.Split('/'))
			{
				t = t._children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public Vector3 localPosition { get { return _lp; } set { _lp = value; } }
		public Quaternion localRotation { get { return _lr; } set { _lr = value; } }
		public Vector3 localScale { get { return _ls; } set { _ls = value; } }
		public Vector3 localEulerAngles { get { return _lr.eulerAngles; } set { _lr = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return _parent == null ? _lp : _parent.TransformPoint(_lp); }
			set { _lp = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? _lr : _parent.rotation * _lr; }
			set { _lr = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			// Scales are multiplied axis by axis, ignoring rotation. Unity derives lossyScale from
			// the world matrix, so a child turned 90° about z under a parent scaled (2,1,1) gets
			// (2,1,1) here but about (1,2,1) in Unity.
			get { var p = _parent == null ? Vector3.one : _parent.lossyScale; return new Vector3(p.x * _ls.x, p.y * _ls.y, p.z * _ls.z); }
		}

		public void Translate(Vector3 translation) { position = position + rotation * translation; }

		Vector3 TransformPoint(Vector3 p)
		{
			var v = _lp + _lr * new Vector3(p.x * _ls.x, p.y * _ls.y, p.z * _ls.z);
			return _parent == null ? v : _parent.TransformPoint(v);
		}

		Vector3 InverseTransformPoint(Vector3 p)
		{
			if (_parent != null) p = _parent.InverseTransformPoint(p);
			var v = Quaternion.Inverse(_lr) * (p - _lp);
			return new Vector3(Div(v.x, _ls.x), Div(v.y, _ls.y), Div(v.z, _ls.z));
		}

		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }
	}
}
