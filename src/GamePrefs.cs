using UnityEngine;

/// <summary>
/// 本地文件存储处理类
/// </summary>
public class GamePrefs
{

    /// <summary>
    /// Computed lazily and cached; recomputed only while still empty.
    /// </summary>
    public static string prefix { get { if (string.IsNullOrEmpty(_prefix)) { _prefix = StringUtil.Append("_"); } return _prefix; } }

    private static string _prefix;

    /// <summary>
    /// 删除所有本地存储的标识
    /// </summary>
    public static void DeleteAll()
    {
        // Clears every PlayerPrefs key, including unprefixed ones such as the camera zoom keys.
        PlayerPrefs.DeleteAll();
    }

    /// <summary>
    /// 删除本地存储的标识
    /// </summary>
    /// <param name="key"></param>
    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(prefix + key);
    }

    /// <summary>
    /// 获得指定key的当前浮点数值
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public static float GetFloat(string key)
    {
        // Returns 0 when the key is missing.
        return PlayerPrefs.GetFloat(prefix + key);
    }

    /// <summary>
    /// 获得指定key的浮点数值
    /// 如果当前key值不存在则返回默认值
    /// </summary>
    /// <param name="key"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static float GetFloat(string key, float defaultValue)
    {
        return PlayerPrefs.GetFloat(prefix + key, defaultValue);
    }

    /// <summary>
    /// 获得指定key的当前整数
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public static int GetInt(string key)
    {
        // Returns 0 when the key is missing.
        return PlayerPrefs.GetInt(prefix + key);
    }

    /// <summary>
    /// 获得指定key的整数
    /// 如果当前key值不存在则返回默认值
    /// </summary>
    /// <param name="key"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public static int GetInt(string key, int defaultValue)
    {
        return PlayerPrefs.GetInt(prefix + key, defaultValue);
    }

    /// <summary>
    /// 获得指定key的当前字符串
    /// </summary>
    /// <param name="key"></param>
    public static string GetString(string key)
    {
        // Returns an empty string when the key is missing.
        return PlayerPrefs.GetString(prefix + key);
    }

    /// <summary>
    /// 获得指定key的字符串
    /// 如果当前key值不存在则返回默认值
    /// </summary>
    /// <param name="key"></param>
    /// <param name="defaultValue"></param>
    public static string GetString(string key, string defaultValue)
    {
        return PlayerPrefs.GetString(prefix + key, defaultValue);
    }

    /// <summary>
    /// 返回指定的key是否有值存在
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(prefix + key);
    }

    /// <summary>
    /// 保存当前存储的值
    /// </summary>
    public static void Save()
    {
        // Unity also writes preferences on a normal quit; this forces it sooner.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// 设置浮点类型的本地存储
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public static void SetFloat(string key, float value)
    {
        PlayerPrefs.SetFloat(prefix + key, value);
    }

    /// <summary>
    /// 设置整数类型的本地存储
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(prefix + key, value);
    }

    /// <summary>
    /// 设置字符串类型的本地存储
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(prefix + key, value);
    }
}
