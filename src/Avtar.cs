/*
 * Builds a character from swappable skinned-mesh parts on a shared skeleton, and plays animations
 * through per-clip override controllers. Parts are registered by name. Generate merges them onto
 * one SkinnedMeshRenderer on the skeleton and rebinds bones by name against the skeleton's
 * transforms, so SetSkeleton must come first. Animation controllers are cached statically per
 * animation type and shared among instances with a reference count: SetAnimation joins the cache
 * and OnDestroy leaves it. The last instance to leave releases the type's clips, unless the type
 * is in stayAnimTypes. ChangeShader swaps two reflection shaders for the hero shader on a model's
 * first renderer.
 */
using System;
using System.Collections.Generic;
using Core.Utilities;
using UnityEngine;

public class Avtar : MonoBehaviour
{
    /// <summary>
    /// A snapshot of one part: its mesh and materials plus its bone names. Bones are kept as names
    /// so Generate can rebind them to this skeleton's transforms.
    /// </summary>
    public class SkinMeshInfo
    {
        public string skinMeshName;
        public Material[] materials;
        public Mesh mesh;
        public string[] bonesName;

        public SkinMeshInfo()
        {
        }

        public void Clear()
        {
            skinMeshName = null;
            materials = null;
            mesh = null;
            bonesName = null;
        }
    }

    private const string pathFormat = "{0}/{1}";             //fbx路径
    private const string pathFormatAim = "Animations/{0}/Animation/{1}";
    /// <summary>
    /// Maps an animation type to a dictionary of clip name to controller; each controller overrides
    /// a single clip.
    /// </summary>
    private static Dictionary<string, Dictionary<string, AnimatorOverrideController>> _allControllers;
    /// <summary>
    /// Reference count per type dictionary, keyed by the dictionary object itself. SetAnimation
    /// adds one and ClearCount takes one away.
    /// </summary>
    private static Dictionary<Dictionary<string, AnimatorOverrideController>, int> _allControllersCount;
    /// <summary>
    /// Types listed here return early from Clear, so their controllers stay loaded for the whole
    /// session.
    /// </summary>
    public static readonly List<string> stayAnimTypes = new List<string>();

    static Avtar()
    {
        _allControllers = new Dictionary<string, Dictionary<string, AnimatorOverrideController>>();
        _allControllersCount = new Dictionary<Dictionary<string, AnimatorOverrideController>, int>();
        stayAnimTypes.Add("tgz_00");
        stayAnimTypes.Add("mxz_00");
        stayAnimTypes.Add("tqm_00");
        stayAnimTypes.Add("tyg_00");
        _heroShader = Shader.Find("Game-X/GameEntity/SphereReflectionHero");
        _heroCoverTexture = "hero_cover";
        _ReflectTex = "_ReflectTex";
        _AfterTex = "_AfterTex";
    }

    public static void Clear()
    {
        // The keys are copied first because each Clear call removes its entry from
        // _allControllers, which would break a live enumeration.
        List<string> types = new List<string>(_allControllers.Keys);
        foreach (var type in types)
        {
            Clear(type, _allControllers[type]);
        }
    }

    public static void Clear(string type)
    {
        Dictionary<string, AnimatorOverrideController> controllers = null;
        _allControllers.TryGetValue(type, out controllers);
        if (controllers != null)
        {
            Clear(type, controllers);
        }
    }

    private static void Clear(string type, Dictionary<string, AnimatorOverrideController> controllers)
    {
        // Kept types return before anything is removed, so their count entry stays as well. With a
        // count of zero, the next SetAnimation for the type raises it back to one.
        if (stayAnimTypes.Contains(type))
        {
            return;
        }
        foreach (var kv in controllers)
        {
            // Releases the loaded clip by its resource path before destroying the controller. For
            // example, type "abc" and clip "run" give Animations/abc/Animation/run.
            Resourcer.Recycle(string.Format(pathFormatAim, type, kv.Key));
            GameObject.Destroy(kv.Value);
        }
        controllers.Clear();
        _allControllers.Remove(type);
        // Removing by reference still finds the entry after controllers.Clear(), because the key
        // is the same dictionary object.
        _allControllersCount.Remove(controllers);
    }

    private static void ClearCount(string type, Dictionary<string, AnimatorOverrideController> controllers)
    {
        // Does nothing for an instance that never called SetAnimation, or whose type's entry is
        // already gone.
        if (type == null || controllers == null || !_allControllersCount.ContainsKey(controllers))
        {
            return;
        }
        // When the last user leaves, the type's clips and controllers are released.
        _allControllersCount[controllers]--;
        if (_allControllersCount[controllers] == 0)
        {
            Clear(type, controllers);
        }
    }

    public static BoxCollider InitBoxCollider(GameObject go, Renderer r)
    {
        // An existing box collider is reused. A renderer whose bounds have zero extents gets no
        // collider, and null is returned.
        BoxCollider bc = go.collider as BoxCollider;
        if (bc)
        {
            return bc;
        }
        if (r.bounds.extents == Vector3.zero)
        {
            return null;
        }
        return go.AddComponent<BoxCollider>();
    }

    void OnDestroy()
    {
        // Leaves the shared controller cache before the fields are nulled, since ClearCount needs
        // _type and _controllers.
        ClearCount(_type, _controllers);
        for (int i = _skmrInfos.Count - 1; i >= 0; i--)
        {
            _skmrInfos[i].Clear();
        }
        _skmrInfos.Clear();
        _skeleton = null;
        _allChildTs = null;
        _animator = null;
        _controllers = null;
        _type = null;
        onEnable = null;
    }

    /// <summary>
    /// Registered parts in registration order; this order sets the submesh and material order in
    /// Generate.
    /// </summary>
    List<SkinMeshInfo> _skmrInfos = new List<SkinMeshInfo>();
    GameObject _skeleton;
    Transform[] _allChildTs;
    Animator _animator;
    Dictionary<string, AnimatorOverrideController> _controllers;
    string _type;
    string _animDir;

    public Action onEnable;

    public void SetSkeleton(GameObject skeleton)
    {
        _skeleton = skeleton;
        // Includes inactive children so that bones under disabled objects can still be matched by
        // name.
        _allChildTs = _skeleton.GetComponentsInChildren<Transform>(true);
    }

    public void ChangeSkinnedMesh(string name, GameObject prefab, bool generate)
    {
        // A part with the same name is replaced rather than duplicated. Passing false defers the
        // rebuild, so it happens at most once below.
        RemoveSkinMeshInfo(name, false);
        _InitSkinMeshInfo(prefab, name);
        // Pass false to batch several part changes and call Generate once at the end.
        if (generate)
        {
            Generate();
        }
    }

    public void RemoveSkinMeshInfo(string name, bool generate)
    {
        SkinMeshInfo skm = GetSkinMeshInfo(name);
        // An unknown name does nothing, and Generate is skipped as well.
        if (skm != null)
        {
            skm.Clear();
            _skmrInfos.Remove(skm);
            if (generate)
            {
                Generate();
            }
        }
    }

    private SkinMeshInfo GetSkinMeshInfo(string name)
    {
        // Returns the first part with this name, or null.
        return _skmrInfos.Find(delegate(SkinMeshInfo sm)
        {
            return sm.skinMeshName == name;
        });
    }

    private void _InitSkinMeshInfo(GameObject prefab, string name)
    {
        SkinnedMeshRenderer skmr = prefab.GetComponent<SkinnedMeshRenderer>();
		if (!skmr)
        {
            // With no renderer on the root, the first one among all children (inactive included)
            // is used. With none at all, indexing the empty array throws.
            skmr = prefab.GetComponentsInChildren<SkinnedMeshRenderer>(true)[0];
        }
        _InitSkinMeshInfo(skmr, name);
    }
    
    public void SetAnimation(Animator animator, string type, string animDir)
    {
        // Only the first call binds an animator and a type, so the reference count is taken once
        // per instance.
        if (_controllers != null)
        {
            return;
        }
        _animator = animator;
        _type = type;
        _animDir = animDir;
        // Instances with the same type share one dictionary. The first instance creates it with a
        // count of 1, and each later one adds 1.
        if (!_allControllers.TryGetValue(type, out _controllers))
        {
            _controllers = new Dictionary<string, AnimatorOverrideController>();
            _allControllers.Add(type, _controllers);
            _allControllersCount.Add(_controllers, 1);
        }
        else
        {
            _allControllersCount[_controllers]++;
        }
    }

    public bool PlayAnimation(string name)
    {
        // SetAnimation must be called first, since LoadAnimation reads _controllers and _type.
        AnimatorOverrideController controller = LoadAnimation(name);
        if (controller == null)
        {
            return false;
        }
        // Assigning only on change leaves the animator alone when this controller is already
        // active.
        if (_animator.runtimeAnimatorController != controller)
        {
            _animator.runtimeAnimatorController = controller;
        }
        // Restarts the state named like the clip on layer 0 from its beginning. Update(0) applies
        // the first pose in this frame rather than the next.
        _animator.Play(name, 0, 0f);
        _animator.Update(0f);
        return true;
    }

    public AnimatorOverrideController LoadAnimation(string name)
    {
        AnimatorOverrideController controller = null;
        // Controllers are cached per type and name, so every instance of a type reuses the same
        // controller for a clip.
        if (!_controllers.TryGetValue(name, out controller))
        {
            AnimationClip clip = Resourcer.GetAnim(_type, name, _animDir);
            // A missing clip is not cached, so a later call tries to load it again.
            if (clip == null)
            {
                return null;
            }
            controller = new AnimatorOverrideController();
            _controllers.Add(name, controller);
            // While one of these controllers plays, the new one overrides its base, not the playing one.
            AnimatorOverrideController playing = _animator.runtimeAnimatorController as AnimatorOverrideController;
            controller.runtimeAnimatorController = playing != null && _controllers.ContainsValue(playing) ? playing.runtimeAnimatorController : _animator.runtimeAnimatorController;
            // Replaces the base controller's clip whose name equals the animation name, so the
            // base must contain a clip of that name.
            controller[name] = clip;
        }
        return controller;
    }

    void OnEnable()
    {
        if (onEnable != null)
        {
            onEnable();
        }
    }

    /// <summary>
    /// Resolved once in the static constructor; ChangeShader assigns the shader and sets the cover
    /// texture under _AfterTex.
    /// </summary>
    static Shader _heroShader;
    static string _heroCoverTexture;
    static string _ReflectTex;
    static string _AfterTex;

    /// <summary>
    /// Reused across Generate calls and cleared at the start of each one.
    /// </summary>
    List<Transform> bones = new List<Transform>();
    /// <summary>
    /// The mesh built by the last multi-part Generate, kept so the next rebuild can destroy it. It
    /// stays null when a single part's shared mesh is in use.
    /// </summary>
    Mesh _combinedMesh;
    private void _InitSkinMeshInfo(SkinnedMeshRenderer sk, string name)
    {
        // Bones are stored by name because these transforms belong to the part prefab, not to this
        // skeleton.
        Transform[] sharedBones = sk.bones;
        int bonesCount = sharedBones.Length;
        string[] bonesName = new string[bonesCount];
        for (int i = 0; i < bonesCount; i++)
        {
            bonesName[i] = sharedBones[i].name;
        }
        SkinMeshInfo ski = new SkinMeshInfo();
        ski.skinMeshName = name;
        ski.mesh = sk.sharedMesh;
        ski.materials = sk.sharedMaterials;
        ski.bonesName = bonesName;
        _skmrInfos.Add(ski);
    }

    public void Generate()              //主角模型合并
    {
        int count = _skmrInfos.Count;
        if (count == 0)
        {
            return;
        }
        SkinnedMeshRenderer skinnedMeshRenderer = _skeleton.GetComponent<SkinnedMeshRenderer>();
        if (!skinnedMeshRenderer)
        {
            skinnedMeshRenderer = _skeleton.AddComponent<SkinnedMeshRenderer>();
        }
        skinnedMeshRenderer.updateWhenOffscreen = true;
        bones.Clear();
        Mesh mesh = null;
        Material[] mat = null;
        Transform[] bon = null;
        // With several parts, each submesh becomes its own combine entry and materials are
        // appended in the same order. For example, parts with 2, 1 and 1 submeshes give 4
        // submeshes, paired with 4 materials when each part has one material per submesh.
        if (count > 1)
        {
            List<CombineInstance> combineInstances = new List<CombineInstance>();    //顶点融合
            List<Material> materials = new List<Material>();                        //材质融合
            for (int i = 0; i < count; i++)
            {
                SkinMeshInfo ski = _skmrInfos[i];
                AddMeshTo(ski, combineInstances);
                materials.AddRange(ski.materials);
                AddBoneTo(ski, bones);
            }
            bon = bones.ToArray();
            mat = materials.ToArray();
            mesh = new Mesh();
            // mergeSubMeshes set to false keeps one submesh per material. useMatrices set to false
            // copies vertices without applying any transform.
            mesh.CombineMeshes(combineInstances.ToArray(), false, false);
        }
        else
        {
            // A single part uses its shared mesh directly, and no new mesh is created.
            SkinMeshInfo ski = _skmrInfos[0];
            mesh = ski.mesh;
            mat = ski.materials;
            AddBoneTo(ski, bones);
            bon = bones.ToArray();
        }
        skinnedMeshRenderer.materials = mat;
        skinnedMeshRenderer.bones = bon;
        skinnedMeshRenderer.sharedMesh = mesh;
        // Destroys only a mesh built by an earlier combine. A part's shared mesh is never stored
        // in _combinedMesh, so it is not destroyed.
        if (_combinedMesh)
        {
            Destroy(_combinedMesh);
        }
        _combinedMesh = count > 1 ? mesh : null;
    }

    private void AddMeshTo(SkinMeshInfo sm, List<CombineInstance> combineInstances)      //添加顶点
    {
        for (int i = 0; i < sm.mesh.subMeshCount; i++)
        {
            CombineInstance combineInstance = new CombineInstance();
            combineInstance.mesh = sm.mesh;
            combineInstance.subMeshIndex = i;
            combineInstances.Add(combineInstance);
        }
    }

    private void AddBoneTo(SkinMeshInfo sm, List<Transform> bones)                      //添加骨骼
    {
        string[] bonesName = sm.bonesName;
        // Each bone name takes the first transform with that name. A name with no match adds
        // nothing, so the list can end up shorter than the name array.
        for (int i = 0, len = bonesName.Length; i < len; i++)
        {
            for (int m = 0, n = _allChildTs.Length; m < n; m++)
            {
                Transform t = _allChildTs[m];
                if (t && t.name == bonesName[i])
                {
                    bones.Add(t);
                    break;
                }
            }
        }
    }

    public void ChangeShader(GameObject go)     //替换Shader
    {
        if (!go)
        {
            return;
        }
        Renderer r = go.renderer;
        if (!r)
        {
            // Falls back to the first child renderer, inactive ones included.
            Renderer[] rs = go.GetComponentsInChildren<Renderer>(true);
            if (rs.Length > 0)
            {
                r = rs[0];
            }
        }
        if (!r)
        {
            return;
        }
        // Reading materials gives this renderer its own material instances, so the swap does not
        // reach other objects that share the materials.
        Material[] ms = r.materials;
        int len = ms.Length;
        for (int i = 0; i < len; i++)
        {
            Material m = ms[i];
            // Only these two shader names are swapped; other materials are left unchanged.
            if ((m.shader.name == "Game-X/GameEntity/SphereReflection") || (m.shader.name == "Game-X/GameEntity/SphereRealm"))
            {
                m.shader = _heroShader;
                m.SetTexture(_AfterTex, Resourcer.GetTexture("Texture", _heroCoverTexture));
            }
        }
    }
}
