/*
 * Static helpers for splash UI and assets. Init stores an optional AssetBundle; Get, GetAudio and
 * GetTextAsset try that bundle first and fall back to Resources under MAIN/. GetUI instantiates a
 * prefab from Resourcer under the 2D UI camera, and Dispose unloads the bundle together with the
 * objects loaded from it.
 */
using UnityEngine;

public class SplashPanelHelper
{
    public const string UICamera2D = "UICamera2D";

    private static AssetBundle _bundle;
    private static Transform _uiLayer2D;

    public static void Init(AssetBundle bundle)
    {
        _bundle = bundle;
    }

    public static Transform uiLayer2D
    {
        get
        {
            // Scans every camera on each access and returns the first one tagged UICamera2D, or
            // null if none is.
            foreach(Camera camera in Camera.allCameras)
            {
                if(camera.gameObject.CompareTag(UICamera2D))
                {
                    return camera.transform;
                }
            }
            return null;
        }
    }

    public static GameObject GetUI(string name)
    {
        GameObject prefab = null;

        if(prefab == null)
        {
            prefab = Core.Utilities.Resourcer.GetAsset<GameObject>(name);
        }
        if (prefab == null)
            Debug.LogError(name + "找不到文件");


        GameObject obj = Object.Instantiate(prefab)as GameObject;
        // Resets the local transform so the UI sits at the camera's origin with unit scale.
        obj.transform.parent = uiLayer2D;
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localRotation = Quaternion.identity;
        obj.transform.localScale = Vector3.one;
        return obj;
    }

    public static GameObject Get(string name)
    {
        GameObject prefab = null;
        if(_bundle != null)
        {
            // The bundle is searched by the bare name; only the Resources fallback adds MAIN/.
            prefab = _bundle.Load(name) as GameObject;
        }
       

        if(prefab == null)
        {
            prefab = Resources.Load<GameObject>( "MAIN/" + name );
        }

        return Object.Instantiate( prefab ) as GameObject;
    }

    public static AudioClip GetAudio( string name )
    {
        AudioClip clip = null;
        if ( _bundle != null )
        {
            // Here the bundle key includes the MAIN/ prefix.
            clip = _bundle.Load( "MAIN/" + name ) as AudioClip;
        }

        if ( clip == null )
        {
            clip = Resources.Load<AudioClip>( "MAIN/" + name );
        }
        return clip;
    }

    public static TextAsset GetTextAsset( string name )
    {
        TextAsset textAsset = null;
        if ( _bundle != null )
        {
            textAsset = _bundle.Load( "MAIN/" + name ) as TextAsset;
        }

        if(textAsset == null)
        {
            textAsset =  Resources.Load<TextAsset>( "MAIN/" + name ); ;
        }
        return textAsset;
    }

    /// <summary>
    /// Searches direct children only and returns the first one with that name that has a T; a
    /// same-named child without T is passed over.
    /// </summary>
    public static T GetChildByName<T>(GameObject go, string name) where T : Component
    {
        for(int i = 0; i < go.transform.childCount; ++i)
        {
            Transform child = go.transform.GetChild(i);
            if(child.gameObject.name == name)
            {
                T component = child.GetComponent<T>();
                if(component != null)
                {
                    return component;
                }
            }
        }
        return null;
    }

    public static void DestroyUI(GameObject go)
    {
        Object.Destroy(go);
    }

    public static void Dispose()
    {
        if(_bundle != null)
        {
            _bundle.Unload(true);
            _bundle = null;
        }
    }
}
