using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Where assets live and how a path is classified. The first folder of a path gives its AssetType
/// ("MAIN/UI_LoadPanel" is main, "Terrains/1001" terrain); Lua scripts sit under "Lua" ("Lua/Main",
/// "Lua/Common/Global"). MAIN and Font ship inside the app (Resources); in update mode the rest are bundles
/// at "{localCacheURI}{path}.unity3d", the cache that VersionMgr fills.
/// </summary>
public static class AssetConst
{
    public const string RELEASE_PLATFORM = "/And/";
    // Layer 8, the terrain's.
    public const int PHY_LAYER = 1 << 8;

    public static bool appSplit;
    public static bool app_stream_lz4;
    // Paths kept loaded when their last user lets go.
    public static List<string> stayMemery = new List<string>();

    private static readonly Dictionary<string, AssetType> _dirTypes = new Dictionary<string, AssetType>()
    {
        { "MAIN", AssetType.main },
        { "Font", AssetType.font },
        { "Atlas", AssetType.atlas },
        { "Scenes", AssetType.scene },
        { "Terrains", AssetType.terrain },
        { "Texture", AssetType.texture },
        { "Sound", AssetType.sound },
        { "Animations", AssetType.anim },
        { "Lua", AssetType.lua },
    };

    /// <summary>
    /// The update cache, persistentDataPath + "/And/"; made when missing.
    /// </summary>
    public static string localCacheURI
    {
        get
        {
            string path = Application.persistentDataPath + RELEASE_PLATFORM;
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static string www_localCacheURI { get { return ToURL(localCacheURI); } }

    public static string www_localStreamURI { get { return ToURL(Application.streamingAssetsPath + "/"); } }

    private static string ToURL(string path)
    {
        return path.Contains("://") ? path : "file://" + path;
    }

    public static int GetAssetType(string path)
    {
        AssetType type = AssetType.def;
        int i = path.IndexOf('/');
        if (i > 0)
        {
            _dirTypes.TryGetValue(path.Substring(0, i), out type);
        }
        return (int)type;
    }

    /// <summary>
    /// "Scenes/" for scene, "Lua/" for lua; "" for the types without a folder.
    /// </summary>
    public static string GetAssetDir(AssetType type)
    {
        foreach (KeyValuePair<string, AssetType> kv in _dirTypes)
        {
            if (kv.Value == type)
            {
                return kv.Key + "/";
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Atlases are the shared bundles that UI bundles depend on: loaded once and kept open.
    /// </summary>
    public static bool IsPackBundle(AssetType type)
    {
        return type == AssetType.atlas;
    }

    public static bool InResoures(AssetType type)
    {
        return type == AssetType.main || type == AssetType.font;
    }

    public static bool IsAppSources(string path)
    {
        return InResoures((AssetType)GetAssetType(path));
    }

    /// <summary>
    /// Whether a preloaded bundle may be closed once its object is out: not for atlases and scenes,
    /// which later loads still need open.
    /// </summary>
    public static bool CanUnLoadAsset(string path)
    {
        AssetType type = (AssetType)GetAssetType(path);
        return type != AssetType.atlas && type != AssetType.scene && !stayMemery.Contains(path);
    }

    /// <summary>
    /// A level's group is its name up to the first '_': "city_01" is in "city".
    /// </summary>
    public static string GetSceneGroup(string level)
    {
        int i = level.IndexOf('_');
        return i > 0 ? level.Substring(0, i) : level;
    }

    /// <summary>
    /// Name of the bundle shared by a group's levels: "city" gives "city_com" ("Scenes/city_com/city_com").
    /// </summary>
    public static string GetSceneCom(string sceneGroup)
    {
        return sceneGroup + "_com";
    }
}
