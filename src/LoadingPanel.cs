/*
 * Drives the loading screen's slider, version labels and state text, and keeps a static map from
 * file name to AssetFileInfo. OnReset rebuilds the map from AssetFileInfo.LoadAssetFileList,
 * UpdateMD5 inserts or replaces one entry and rewrites md5.txt in the local cache, and quitting
 * the application saves the map once more.
 */
using System.Collections.Generic;

using System.IO;
using System.Text;

using System.Security.Cryptography;
using UnityEngine;

public class LoadingPanel : MonoBehaviour
{
    public UISlider _slider;
    public Transform _highLight;
    public UISprite _highSprite;
    public UILabel version;
    public UILabel newVersion;
    public UILabel stateDes;
    public UITexture bg;

    /// <summary>
    /// Write-only: true hides the version, new-version and state labels, and false shows them.
    /// </summary>
    public bool isNormalLoader
    {
        set
        {
            bool show = !value;
            version.gameObject.SetActive(show);
            newVersion.gameObject.SetActive(show);
            stateDes.gameObject.SetActive(show);
        }
    }

    public static Dictionary<string, AssetFileInfo> localAssetList = new Dictionary<string, AssetFileInfo>();

    void Awake()
    {
    }

    void OnDestroy()
    {
        _slider = null;
        _highLight = null;
        _highSprite = null;
        version = null;
        newVersion = null;
        stateDes = null;
    }

    public void SetSliderValue(float value)
    {
        _slider.value = value;
        // Makes one full turn over the range, e.g. 0.25 gives -90 degrees on z.
        _highLight.localEulerAngles = new Vector3(0, 0, -360 * value);
        // Fades in over the first tenth: 0.05 gives alpha 0.5, and anything above 0.1 gives 1.
        _highSprite.alpha = value > 0.1 ? 1 : value * 10;
    }

    public void SetVersion(string ver, string newVer)
    {
        version.text = ver;
        newVersion.text = newVer;
    }

    public void SetLoading(string s)
    {
        stateDes.text = s;
    }

    /// <summary>
    /// 清楚字典表
    /// </summary>
    public static void OnClearList()
    {
        localAssetList.Clear();
    }

    /// <summary>
    /// 重置字典
    /// </summary>
    public static void OnReset()
    {
        localAssetList.Clear();
        List<AssetFileInfo> list = AssetFileInfo.LoadAssetFileList();
        for (var i = 0; i < list.Count; i++)
        {
            // Dictionary.Add throws if the list holds the same file name twice.
            localAssetList.Add(list[i].FileName, list[i]);
        }
    }

    public static void UpdateMD5(AssetFileInfo asset)
    {
        if (localAssetList.ContainsKey(asset.FileName))
        {
            localAssetList[asset.FileName] = asset;
        }
        else
        {
            localAssetList.Add(asset.FileName, asset);
        }

        SaveMD5();
    }

    private static void SaveMD5()
    {
        // An empty map writes nothing, so md5.txt keeps its previous contents.
        if (localAssetList == null || localAssetList.Count == 0) return;

        var sb = new StringBuilder();
        foreach (AssetFileInfo item in localAssetList.Values)
        {
            sb.AppendLine(item.ParseToString());
        }
        string filePath = Path.Combine(AssetConst.localCacheURI, "md5.txt");
        File.WriteAllText(filePath, sb.ToString());
    }

    void OnApplicationQuit()
    {
        // Sets DataDownLoader.isStop before the final save.
        DataDownLoader.isStop = true;
        SaveMD5();
    }
}
