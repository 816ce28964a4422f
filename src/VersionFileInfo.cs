/*
 * Unity asset that keeps two serialized parallel lists mapping a file path to a stored string.
 * AddItem keeps paths unique and the lists aligned by index, lookups find the path's index, and
 * ToDic copies the pairs into a dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class VersionFileInfo : ScriptableObject
{
    [SerializeField]
    public List<string> _paths = new List<string>();
    [SerializeField]
    public List<string> _md5s = new List<string>();

    public void AddItem(string path, string md5)
    {
        int index = _paths.IndexOf(path);
        if (index != -1)
        {
            Debug.LogError("path exist:" + path);
            return;
        }

        _paths.Add(path);
        _md5s.Add(md5);
    }

    /// <summary>
    /// Returns the string stored for path, not a size, or null when the path is absent.
    /// </summary>
    public string GetVersionSize(string path)
    {
        int index = _paths.IndexOf(path);
        if (index != -1)
        {
            return _md5s[index];
        }

        return null;
    }

    public VersionFileInfo Clone()
    {
        VersionFileInfo fileInfo = new VersionFileInfo();
        fileInfo._paths = new List<string>(_paths);
        fileInfo._md5s = new List<string>(_md5s);

        return fileInfo;
    }

    public Dictionary<string, string> ToDic()
    {
        Dictionary<string, string> md5Dic = new Dictionary<string, string>();
        for (int i = _paths.Count - 1; i >= 0; --i)
        {
            // Walks backwards, but the paths are unique, so the order does not change the result.
            md5Dic.Add(_paths[i], _md5s[i]);
        }

        return md5Dic;
    }
}
