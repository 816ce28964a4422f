/*
 * Answers device, network and channel queries on Android by calling Java methods on the current
 * Unity player activity, which the javaObject property looks up once through
 * UnityPlayer.currentActivity and keeps for later calls.
 */
using UnityEngine;

public class AndroidLog : BaseLog
{
    AndroidJavaObject _javaObject = null;
    public AndroidJavaObject javaObject
    {
        get
        {
            // The lookup runs only while the cache is null, so a failed lookup is tried again on
            // the next access.
            if (_javaObject == null)
            {
                using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    _javaObject = jc.GetStatic<AndroidJavaObject>("currentActivity");
                    if (_javaObject != null)
                        Debug.Log(_javaObject);
                    else
                        Debug.Log("get static object fail ***");
                }
            }

            return _javaObject;
        }
    }

    public override string GetDeviceInfo()
    {
        Debug.Log("GetDeviceInfo");
        return javaObject.Call<string>("GetDevicesInfo");
    }

    public override string GetNetWorkState()
    {
        return javaObject.Call<string>("GetNetworkState");
    }

    public override int GetChannelId()
    {
        // Platform id 0 skips the Java call and returns BaseLog's value.
        if (GameConfig.instance.platformData.platformId == 0)
            return base.GetChannelId();
        int channelId = javaObject.Call<int>("GetChannelId");
        Debug.Log("channelId" + channelId);
        return channelId;
    }
}
