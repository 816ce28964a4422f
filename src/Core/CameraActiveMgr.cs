/*
 * Turns registered scene objects on and off by whether their bounds fall inside the camera's view
 * frustum. Each registered object gets a pooled ActiveInfo holding its bounds, type and enabled
 * flag. _actives and _gos are parallel lists kept index-aligned, so every removal takes the same
 * index out of both. UpdateAll or Update(type) recompute the frustum planes and either set each
 * object's active state or pass the visibility result to a handler registered for its type.
 * Destroyed objects are dropped and their info pooled during these passes, and Clear empties
 * everything except the handlers.
 */
using LuaInterface;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core {
    public class CameraActiveMgr
    {
        private static Camera _camera;
        /// <summary>
        /// Object cap: AddActive refuses new objects once the count reaches it, while AddActives
        /// only logs when it is exceeded.
        /// </summary>
        public static int maxActive = 512;

        /// <summary>
        /// Same order and length as _actives, so index i in one matches index i in the other.
        /// </summary>
        private static List<GameObject> _gos = new List<GameObject>();
        private static List<ActiveInfo> _actives = new List<ActiveInfo>();
        /// <summary>
        /// Per-type callbacks that receive the visibility result in place of the default SetActive
        /// toggling.
        /// </summary>
        private static Dictionary<int, Action<GameObject, bool>> _handlers =
            new Dictionary<int, Action<GameObject, bool>>();

        public static void InitScene()
        {
            if (_camera == null)
            {
                SetCamera(Camera.main);
            }

            // Without a main camera, the search runs from the end of the found cameras and takes
            // the first one that clears to the skybox.
            if (_camera == null)
            {
                Camera[] cs = GameObject.FindObjectsOfType<Camera>();
                for (int i = cs.Length - 1; i >= 0; i--)
                {
                    if (cs[i].clearFlags == CameraClearFlags.Skybox)
                    {
                        SetCamera(cs[i]);
                        break;
                    }
                }
            }
        }

        public static void SetCamera(Camera c)
        {
            _camera = c;
        }

        public static void SetHandler(int type, Action<GameObject, bool> handler)
        {
            // A null handler unregisters the type, so its objects fall back to SetActive.
            if (handler == null)
            {
                _handlers.Remove(type);
                return;
            }
            if (_handlers.ContainsKey(type))
            {
                _handlers[type] = handler;
            }
            else
            {
                _handlers.Add(type, handler);
            }
        }

        public static void AddActives(LuaTable gs, int type, bool canMove)
        {
            var list = _actives;
            var gol = _gos;
            // The Lua table is 1-based, so indices run from its length down to 1.
            for (int i = gs.Length; i > 0; i--)
            {
                GameObject go = gs[i] as GameObject;
                // On a duplicate the whole call stops with an error, keeping the entries already
                // added from higher indices.
                if (gol.Contains(go))
                {
                    Debug.LogError(string.Format("AddActives Exists, go={0}", go));
                    return;
                }

                ActiveInfo info = GetActiveInfo(go, type, canMove);
                list.Add(info);
                gol.Add(go);
            }

            // Going over the cap only logs name counts; every entry just added stays registered.
            if (gol.Count > maxActive)
            {
                Debug.LogError(string.Format("AddActives max,outprintGos={0}", outprintGos(gol)));
                return;
            }
        }

        private static string outprintGos(List<GameObject> gs)
        {
            var ss = new Dictionary<string, int>();
            // Counts objects per name; the result reads like "Tree-3,Rock-1," with names in
            // reverse of the dictionary's key order.
            for (int i = gs.Count - 1; i >= 0; i--)
            {
                GameObject go = gs[i];
                var count = 0;
                var name = go.name;
                if (ss.TryGetValue(name, out count))
                {
                    ss[name] = count + 1;
                }
                else
                {
                    ss.Add(name, 1);
                }
            }

            var builder = new System.Text.StringBuilder();
            var keys = new List<string>(ss.Keys);
            for (int i = keys.Count - 1; i >= 0; i--)
            {
                builder.Append(keys[i]).Append('-').Append(ss[keys[i]]).Append(',');
            }

            return builder.ToString();
        }

        public static void AddActive(GameObject go, int type, bool canMove)
        {
            if (!go)
            {
                return;
            }

            if (_gos.Contains(go))
            {
                return;
            }

            // Registration stops once exactly maxActive objects are held.
            if (_gos.Count == maxActive)
            {
                return;
            }

            ActiveInfo info = GetActiveInfo(go, type, canMove);
            _actives.Add(info);
            _gos.Add(go);
        }

        public static void RemoveActive(GameObject go)
        {
            if (!go)
            {
                return;
            }

            var list = _actives;
            // Scanning from the end keeps indices valid after RemoveAt; only the first match is
            // removed, from both lists, and its info returned to the pool.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                ActiveInfo info = list[i];
                if (info.go == go)
                {
                    list.RemoveAt(i);
                    _gos.RemoveAt(i);
                    ObjectPool.ReturnInstance(info);
                    break;
                }
            }
        }

        private static ActiveInfo GetActiveInfo(GameObject go, int type, bool canMove)
        {
            ActiveInfo info = ObjectPool.GetInstance<ActiveInfo>();
            info.bounds = GetBounds(go);
            info.enable = true;
            info.type = type;
            info.canMove = canMove;
            if (canMove)
            {
                // Only movable objects keep their transform, which the update passes use to
                // re-center the bounds.
                info.trf = go.transform;
            }
            info.go = go;
            return info;
        }

        public static Bounds GetBounds(GameObject go)
        {
            Bounds bounds;
            Renderer r = go.GetComponent<Renderer>();
            if (!r)
            {
                r = go.GetComponentInChildren<Renderer>();
            }
            if (r)
            {
                bounds = r.bounds;
                // Renderer bounds are used unless their center or their size is zero; otherwise
                // the BoxCollider or a unit box decides.
                if (bounds.center != Vector3.zero && bounds.size != Vector3.zero) //能直接拿到render信息的
                {
                    return bounds;
                }
            }

            BoxCollider bc = go.GetComponent<BoxCollider>();
            if (bc)
            {
                Transform trf = go.transform;
                // The collider's center offset is added unrotated and unscaled while its size is
                // scaled per axis: position (5,0,5), center (0,1,0), size (2,2,2) and lossyScale
                // (1,2,1) give center (5,1,5) and size (2,4,2).
                Vector3 center = trf.position + bc.center;
                Vector3 size = bc.size;
                Vector3 scale = trf.lossyScale;
                size.x *= scale.x;
                size.y *= scale.y;
                size.z *= scale.z;
                bounds = new Bounds(center, size);
                return bounds;
            }
            // With neither a usable renderer nor a box collider, a 1x1x1 box at the object's
            // position is used.
            bounds = new Bounds(go.transform.position, Vector3.one);
            return bounds;
        }

        public static void EnableType(int type, bool val)
        {
            List<ActiveInfo> list = _actives;
            GameObject go;
            ActiveInfo info;
            Action<GameObject, bool> handler = null;
            bool isHandler = _handlers.TryGetValue(type, out handler);
            for (int i = list.Count - 1; i >= 0; i--)
            {
                info = list[i];
                if (info.type != type)
                {
                    continue;
                }

                go = info.go;
                if (go)
                {
                    // UpdateAll and Update skip disabled entries, so disabling a type also takes
                    // its objects out of frustum checks until it is enabled again.
                    info.enable = val;

                    if (isHandler)
                    {
                        handler(go, val);
                    }
                    else if (go.activeSelf != val)
                    {
                        go.SetActive(val);
                    }
                }
                else
                {
                    // A destroyed object is dropped from both lists at the same index and its info
                    // returned to the pool.
                    list.RemoveAt(i);
                    _gos.RemoveAt(i);
                    ObjectPool.ReturnInstance(info);
                    continue;
                }
            }
        }
        /// <summary>
        /// Frustum planes from the last UpdateAll or Update call, shared by the TestPlanesAABB
        /// helpers; null before the first pass.
        /// </summary>
        static Plane[] planes;
        /**得到场景所有物品AABB相对于planes的是否在planes里面*/
        public static void UpdateAll()
        {
            // Needs a camera set by InitScene or SetCamera.
            planes = GeometryUtility.CalculateFrustumPlanes(_camera);
            bool state;
            ActiveInfo info;
            GameObject go;
            var list = _actives;
            Action<GameObject, bool> handler = null;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                info = list[i];
                if (!info.enable)
                {
                    continue;
                }

                go = info.go;
                if (go)
                {
                    if (info.canMove)
                    {
                        // Only the center follows the transform; the size stays as measured at
                        // registration.
                        info.bounds.center = info.trf.position;
                    }

                    state = GeometryUtility.TestPlanesAABB(planes, info.bounds);

                    // The handler is looked up per entry here, since entries of several types are
                    // mixed.
                    if (_handlers.TryGetValue(info.type, out handler))
                    {
                        handler(info.go, state);
                    }
                    else if (go.activeSelf != state)
                    {
                        go.SetActive(state);
                    }
                }
                else
                {
                    list.RemoveAt(i);
                    _gos.RemoveAt(i);
                    ObjectPool.ReturnInstance(info);
                    continue;
                }
            }
        }

        public static void Update(int type)
        {
            planes = GeometryUtility.CalculateFrustumPlanes(_camera);
            bool state;
            ActiveInfo info;
            GameObject go;
            var list = _actives;
            Action<GameObject, bool> handler = null;
            bool isHandler = _handlers.TryGetValue(type, out handler);
            for (int i = list.Count - 1; i >= 0; i--)
            {
                info = list[i];
                if (!info.enable || info.type != type)
                {
                    continue;
                }

                go = info.go;
                if (go)
                {
                    if (info.canMove)
                    {
                        info.bounds.center = info.trf.position;
                    }

                    state = GeometryUtility.TestPlanesAABB(planes, info.bounds);

                    if (isHandler)
                    {
                        handler(go, state);
                    }
                    else if (go.activeSelf != state)
                    {
                        go.SetActive(state);
                    }
                }
                else
                {
                    list.RemoveAt(i);
                    _gos.RemoveAt(i);
                    ObjectPool.ReturnInstance(info);
                    continue;
                }
            }
        }

        public static bool TestPlanesAABB(GameObject go)
        {
            if (!go)
            {
                return false;
            }
            // Bounds are measured afresh from the object but tested against the planes of the last
            // update pass.
            return GeometryUtility.TestPlanesAABB(planes, GetBounds(go));
        }

        public static bool TestPlanesAABB(Bounds bounds)
        {
            return GeometryUtility.TestPlanesAABB(planes, bounds);
        }

        public static void Clear()
        {
            // Handlers stay registered; only the camera and the tracked objects are released.
            _camera = null;
            var list = _actives;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                ObjectPool.ReturnInstance(list[i]);
            }

            list.Clear();
            _gos.Clear();
        }

        /// <summary>
        /// Pooled per-object record; Clear drops its object references when it goes back to the
        /// pool.
        /// </summary>
        class ActiveInfo : IClear
        {
            internal Bounds bounds;
            internal bool enable;
            internal int type;
            internal bool canMove;
            internal GameObject go;
            internal Transform trf;

            public void Clear()
            {
                go = null;
                trf = null;
            }
        }
    }
}
