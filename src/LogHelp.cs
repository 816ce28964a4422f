/*
 * Collects device details at startup and posts them as log forms to the platform API. LogHelp is a
 * scene singleton that picks a BaseLog variant for the current platform in Awake. It parses the
 * JSON device info that variant returns into public fields and derives logSign from the device id.
 * The two request methods then send those fields, so Awake must run before them. BaseLog supplies
 * the editor and desktop defaults, and its channel id reads back from the LogHelp instance.
 */
using System;
using UnityEngine;
using AlvaNia;
using AlvaNia.Json;

public class BaseLog
{
    public BaseLog()
    {
    }

    /// <summary>
    /// Default used in the editor and on desktop, where no network type is queried.
    /// </summary>
    public virtual string GetNetWorkState()
    {
        return "wifi";
    }

    /// <summary>
    /// Empty info makes Awake skip JSON parsing, which leaves the device fields and logSign empty.
    /// </summary>
    public virtual string GetDeviceInfo()
    {
        return string.Empty;
    }

    public virtual int GetChannelId()
    {
        // Reads back the value Awake already set from the platform config, so channel_id keeps
        // that value.
        return LogHelp.instance.channel_id;
    }
}

public class IOSLog : BaseLog
{
    public IOSLog()
        : base()
    {
    }
}


public class LogHelp : MonoBehaviour
{
    static LogHelp _instance = null;

    BaseLog logIns;

    [HideInInspector]
    public int group_id;
    [HideInInspector]
    public string device_model = string.Empty;
    [HideInInspector]
    public string os_ver = string.Empty;
    [HideInInspector]
    public string mac_addr = string.Empty;
    [HideInInspector]
    public string udid = string.Empty;
    [HideInInspector]
    public string app_ver = string.Empty;
    [HideInInspector]
    public string network = string.Empty;
    [HideInInspector]
    public string os_name = string.Empty;
    [HideInInspector]
    public string app_channel = string.Empty;
    [HideInInspector]
    public string platform_tag = string.Empty;
    [HideInInspector]
    public string logSign = string.Empty;
    public int channel_id = 99999;
    [HideInInspector]
    public string content;

    public static LogHelp instance
    {
        get
        {
            return _instance;
        }
    }

    void Awake()
    {
        channel_id = GameConfig.instance.platformData.channelId;
        if (_instance == null)
        {
            // The first instance becomes the singleton; a later one destroys only this component.
            _instance = this;
        }
        else
        {
            Destroy(this);
        }

        // The editor and non-mobile builds use BaseLog and report windows as the OS name; mobile
        // builds pick a platform-specific logger.
        if (Application.isEditor)
        {
            logIns = new BaseLog();
            os_name = "windows";
        }
        else if (Application.isMobilePlatform)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                logIns = new AndroidLog();
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                logIns = new IOSLog();
            }
        }
        else
        {
            logIns = new BaseLog();
            os_name = "windows";
        }

        channel_id = logIns.GetChannelId();
        content = logIns.GetDeviceInfo();
        // The device info JSON must hold udid, device_model, os_ver, group_id, mac_addr and
        // os_name, and group_id must parse as an integer.
        if (!string.IsNullOrEmpty(content))
        {
            JsonData info = JsonData.ToJsonObject(content);
            udid = info["udid"].ToString();
            device_model = info["device_model"].ToString();
            os_ver = info["os_ver"].ToString();
            group_id = int.Parse(info["group_id"].ToString());
            mac_addr = info["mac_addr"].ToString();
            os_name = info["os_name"].ToString();

            // The sign is the lowercase MD5 of the device id followed by the client secret, and it
            // is sent with both requests.
            logSign = Util.md5(udid + GameConfig.clientSecret).ToLower();
        }

        Debug.Log(content);
    }

    public void SetPlatformTag(string platformTag)
    {
        platform_tag = platformTag;
    }

    public void SetAppVer(string ver)
    {
        // The editor always reports an empty app version.
        if (Application.isEditor)
        {
            app_ver = string.Empty;
        }
        else
        {
            app_ver = ver;
        }
    }

    public string GetNetworkState()
    {
        return logIns.GetNetWorkState();
    }

    public string GetDeviceInfo()
    {
        return content;
    }

    /// <summary>
    /// 更新包日志
    /// </summary>
    /// <param name="updateStatus">1:成功 0:失败</param>
    public void UpdateVersionHttpRequest(long reachUpdateTimeStamp,
                                        int updateStatus,
                                        int useTime)
    {
        string strSign = logSign;
        string apiUrl = GameConfig.instance.platformData.host + "log/update";
        string strnetworkState = GetNetworkState();
        WWWForm form = new WWWForm();
        form.AddField("sign", strSign);
        form.AddField("device_model", device_model);
        form.AddField("os_name", os_name);
        form.AddField("os_ver", os_ver);
        form.AddField("mac_addr", mac_addr);
        form.AddField("udid", udid);
        form.AddField("app_ver", app_ver);
        form.AddField("network", strnetworkState);
        // The platform tag sent here comes from GameConfig, not from the platform_tag field set by
        // SetPlatformTag.
        form.AddField("platform_tag", GameConfig.instance.strPlatformId);
        form.AddField("group_id", group_id);
        form.AddField("channel_id", channel_id);
        form.AddField("reach_update_time", reachUpdateTimeStamp.ToString());
        form.AddField("update_status", updateStatus.ToString());
        // Integer division by 1000 turns a millisecond count into seconds; for example, 12345
        // becomes 12.
        long updateTimestamp = Util.GetTime() / 1000;
        form.AddField("update_time", updateTimestamp.ToString());
        form.AddField("use_time", useTime.ToString());


        // The WWW request starts when it is constructed, and its result is never read.
        WWW www = new WWW(apiUrl, form);
    }

    /// <summary>
    /// 游戏激活
    /// </summary>
    public void ActiveGameHttpRequest()
    {
        string strSign = logSign;
        // Sends the same device fields as the update log, without the timing fields, to the
        // log/activation path.
        string apiUrl = GameConfig.instance.platformData.host + "log/activation";
        string strnetworkState = GetNetworkState();
        WWWForm form = new WWWForm();
        form.AddField("sign", strSign);
        form.AddField("device_model", device_model);
        form.AddField("os_name", os_name);
        form.AddField("os_ver", os_ver);
        form.AddField("mac_addr", mac_addr);
        form.AddField("udid", udid);
        form.AddField("app_ver", app_ver);
        form.AddField("network", strnetworkState);
        form.AddField("platform_tag", GameConfig.instance.strPlatformId);
        form.AddField("group_id", group_id);
        form.AddField("channel_id", channel_id);

        WWW www = new WWW(apiUrl, form);
    }
}
