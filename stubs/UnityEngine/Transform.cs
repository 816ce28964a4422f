// Stand-in for UnityEngine.Transform (Unity 4): hierarchy, local and world position/rotation/scale.
using System;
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

        public Transform parent { get { return _parent; } set { SetParent(value, true); } }
        public Transform root { get { return _parent == null ? this : _parent.root; } }
        public int childCount { get { return _children.Count; } }
        public Transform GetChild(int index) { return _children[index]; }
        public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == _parent) return;
            for (var p = parent; p != null; p = p._parent) if (p == this) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool was = _go.activeInHierarchy;
            if (_parent != null) _parent._children.Remove(this);
            _parent = parent;
            if (parent != null) parent._children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = parent == null ? new Vector3(1, 1, 1) : parent.lossyScale;
                _ls = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (was != _go.activeInHierarchy) GameObject.Activate(_go, !was);
        }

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
        public Vector3 localEulerAngles { get { return Euler(_lr); } set { _lr = Quaternion.Euler(value); } }
        public Vector3 eulerAngles { get { return Euler(rotation); } set { rotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return _parent == null ? _lp : _parent.TransformPoint(_lp); }
            set { _lp = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _lr : Mul(_parent.rotation, _lr); }
            set { _lr = _parent == null ? value : Mul(Inv(_parent.rotation), value); }
        }

        public Vector3 lossyScale
        {
            get { var p = _parent == null ? new Vector3(1, 1, 1) : _parent.lossyScale; return new Vector3(p.x * _ls.x, p.y * _ls.y, p.z * _ls.z); }
        }

        public void Translate(Vector3 translation) { position = Add(position, Rot(rotation, translation)); }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = Add(_lp, Rot(_lr, new Vector3(p.x * _ls.x, p.y * _ls.y, p.z * _ls.z)));
            return _parent == null ? v : _parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (_parent != null) p = _parent.InverseTransformPoint(p);
            var v = Rot(Inv(_lr), new Vector3(p.x - _lp.x, p.y - _lp.y, p.z - _lp.z));
            return new Vector3(Div(v.x, _ls.x), Div(v.y, _ls.y), Div(v.z, _ls.z));
        }

        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }
        static Vector3 Add(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        static Quaternion Inv(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

        static Quaternion Mul(Quaternion a, Quaternion b)
        {
            return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        static Vector3 Rot(Quaternion q, Vector3 v)
        {
            var r = Mul(Mul(q, new Quaternion(v.x, v.y, v.z, 0)), Inv(q));
            return new Vector3(r.x, r.y, r.z);
        }

        static Vector3 Euler(Quaternion q)
        {
            const float d = (float)(180 / Math.PI);
            float sx = Math.Max(-1f, Math.Min(1f, 2 * (q.w * q.x - q.y * q.z)));
            float x = (float)Math.Asin(sx) * d;
            float y = (float)Math.Atan2(2 * (q.w * q.y + q.x * q.z), 1 - 2 * (q.x * q.x + q.y * q.y)) * d;
            float z = (float)Math.Atan2(2 * (q.w * q.z + q.x * q.y), 1 - 2 * (q.x * q.x + q.z * q.z)) * d;
            return new Vector3((x + 360) % 360, (y + 360) % 360, (z + 360) % 360);
        }
    }
}
