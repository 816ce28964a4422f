/*
 * Holds version state and converts it to and from one semicolon-separated line. The state is a
 * platform, an app version number with a dotted display form, an update version number with its
 * display form, a version code, and an ordered list of update versions paired with sizes. A new
 * instance starts at fixed defaults with initVersioned true, and SetData fills it from text and
 * clears that flag. The Update and Revert methods derive this instance's numbers from an older
 * instance. GetNextVersion and GetUpdateVersionSize walk the update list in its stored order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;

public class VersionData
{
    public const char GAP_SHOW_VERSION = '.';

    public VersionData()
    {
        appVersion = 1;
        updateVersion = 1;
        appShowVersion = "1.0";
        updateShowVersion = "1.0.0";
        versionCode = "1";

        initVersioned = true;
    }

    /// <summary>
    /// 应用版本
    /// </summary>
    public int appVersion { get; private set; }

    /// <summary>
    /// 更新版本号
    /// </summary>
    public int updateVersion { get; private set; }

    /// <summary>
    /// 显示版本
    /// </summary>
    public string appShowVersion;

    /// <summary>
    /// 显示版本
    /// </summary>
    public string updateShowVersion;

    /// <summary>
    /// 平台
    /// </summary>
    public string platform = "default";

    public string versionCode;

    /// <summary>
    /// 初始版本？
    /// </summary>
    public bool initVersioned { get; private set; }

    public void UpdateAppVersion(VersionData old)
    {
        appVersion = old.appVersion + 1;
    }

    public void RevertAppVersion(VersionData old)
    {
        appVersion = old.appVersion;
    }

    public void RevertUpdateVersion(VersionData old)
    {
        updateVersion = old.updateVersion;
        updateShowVersion = old.updateShowVersion;
    }

    public void UpdateAppShowVersion(VersionData old)
    {
        string[] str = old.appShowVersion.Split(GAP_SHOW_VERSION);
        // Increments the last dot-separated part, so "1.9" becomes "1.10"; if the last part is not
        // numeric, int.Parse throws.
        str[str.Length - 1] = (int.Parse(str[str.Length - 1]) + 1).ToString();
        appShowVersion = string.Join(GAP_SHOW_VERSION.ToString(), str);
    }

    public void RevertAppShowVersion(VersionData old)
    {
        appShowVersion = old.appShowVersion;
    }

    public void UpdateVersion(VersionData old, bool forceApp, bool updateApp)
    {
        updateVersion = old.updateVersion + 1;
        if (forceApp)
        {
            // With forceApp the update list starts empty, so GetData writes the single
            // updateVersion number in its place.
            _upVersions = new List<int>();
            _upVersionsSize = new List<int>();
        }
        else
        {
            // Without forceApp the lists are shared with old rather than copied, so a later
            // AddVersionSize on either instance changes both.
            _upVersions = old._upVersions;
            _upVersionsSize = old._upVersionsSize;
        }

        if (updateApp)
        {
            // Built from this instance's current appShowVersion: "1.3" gives "1.3.0".
            updateShowVersion = appShowVersion;
            updateShowVersion += ".0";
        }
        else
        {
            string[] str = old.updateShowVersion.Split(GAP_SHOW_VERSION);
            // Otherwise bumps the last part of old's update display version: "1.3.4" becomes
            // "1.3.5".
            str[str.Length - 1] = (int.Parse(str[str.Length - 1]) + 1).ToString();
            updateShowVersion = string.Join(GAP_SHOW_VERSION.ToString(), str);
        }
    }

    /// <summary>
    /// 取得数据格式化
    /// </summary>
    /// <returns></returns>
    public string GetData()
    {
        StringBuilder stringBuilder = new StringBuilder();
        //平台;应用版本;应用显示版本;更新版本;更新显示版本
        stringBuilder.Append(platform).Append(';');
        stringBuilder.Append(appVersion).Append(';');
        stringBuilder.Append(appShowVersion).Append(';');
        // Field four holds either the version=size pairs joined by commas, such as "3=1200,4=800",
        // or the bare updateVersion when the list is empty. The whole line then looks like
        // "default;2;1.1;3=1200,4=800;1.1.2;5;".
        int upCount = _upVersions.Count;
        if (upCount > 0)
        {
            for (int i = 0; i < upCount; i++)
            {
                if (i != 0) stringBuilder.Append(',');
                stringBuilder.Append(_upVersions[i]).Append('=').Append(_upVersionsSize[i]);
            }
        }
        else
        {
            stringBuilder.Append(updateVersion);
        }
        stringBuilder.Append(';');
        stringBuilder.Append(updateShowVersion).Append(';');
        stringBuilder.Append(versionCode).Append(';');
        return stringBuilder.ToString();
    }

    /// <summary>
    /// 设置数据
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public VersionData SetData(string str)
    {
        // Needs at least five fields. A sixth field is optional, and when it is missing or empty
        // the current versionCode is kept.
        string[] strs = str.Split(';');
        platform = strs[0];
        appVersion = int.Parse(strs[1]);
        appShowVersion = strs[2];

        // Each entry is "version=size" or a bare version that gets size 0, and the last entry sets
        // updateVersion. A bare "7" therefore reads back as updateVersion 7 plus the list entry
        // 7=0, and the next GetData writes "7=0".
        string[] ups = strs[3].Split(',');
        int count = ups.Length;
        for (int i = 0; i < count; i++)
        {
            string[] entry = ups[i].Split('=');
            int v = int.Parse(entry[0]);
            int s = entry.Length > 1 ? int.Parse(entry[1]) : 0;
            if (i == count - 1)
            {
                updateVersion = v;
            }

            // Appends to whatever the lists already hold; a version number already present is
            // logged and skipped.
            AddVersionSize(v, s);
        }

        updateShowVersion = strs[4];

        if (strs.Length > 5 && !string.IsNullOrEmpty(strs[5]))
        {
            this.versionCode = strs[5];
        }

        initVersioned = false;

        return this;
    }

    public void AddVersionSize(int versionNumber, int size)
    {
        // A repeated version number is rejected, which keeps the two lists the same length and
        // aligned by index.
        int index = _upVersions.IndexOf(versionNumber);
        if (index != -1)
        {
            Debug.LogError("versionNumber exist:" + versionNumber);
            return;
        }
        _upVersions.Add(versionNumber);
        _upVersionsSize.Add(size);
    }

    public int GetNextVersion(int versionNumber)
    {
        int index = _upVersions.IndexOf(versionNumber);
        // Returns the entry that follows versionNumber in list order, or -1 when versionNumber is
        // absent or is the last entry.
        if (index >= 0 && index < _upVersions.Count - 1)
            return _upVersions[index + 1];
        return -1;
    }

    /// <summary>
    /// Adds up the sizes of all entries after versionNumber; with 3=1200,4=800,5=500 and
    /// versionNumber 3 the result is 1300. An unknown number starts from the last index and gives
    /// 0.
    /// </summary>
    public int GetUpdateVersionSize(int versionNumber)
    {
        int index = _upVersions.IndexOf(versionNumber);
        if (index == -1)
        {
            index = _upVersions.Count - 1;
        }

        int totalSize = 0;
        for (int i = index + 1; i < _upVersions.Count; i++)
        {
            totalSize += _upVersionsSize[i];
        }
        return totalSize;
    }

    public VersionData Clone()
    {
        VersionData data = new VersionData();
        data.platform = platform;
        data.appVersion = appVersion;
        data.appShowVersion = appShowVersion;
        data.updateVersion = updateVersion;
        data.updateShowVersion = updateShowVersion;
        // The lists are copied, so changes to the clone's lists do not reach this instance.
        data._upVersions = new List<int>(_upVersions);
        data._upVersionsSize = new List<int>(_upVersionsSize);
        data.initVersioned = initVersioned;
        data.versionCode = versionCode;

        return data;
    }

    public List<int> _upVersions = new List<int>();
    public List<int> _upVersionsSize = new List<int>();
}
