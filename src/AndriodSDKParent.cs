/*
 * Android implementation of the platform SDK layer, reaching the current Unity activity through
 * JNI and reading battery, signal and CPU figures from it or from the system. Values it cannot get
 * come back as -1 or "error".
 */
using System;
using System.IO;
using UnityEngine;

public class AndriodSDKParent : SDKParent
{
	private AndroidJavaObject _javaObject;

	public AndroidJavaObject javaObject
	{
		get
		{
			// The activity is fetched once from UnityPlayer and then cached.
			if (_javaObject == null)
			{
				using (AndroidJavaClass uplayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
					_javaObject = uplayer.GetStatic<AndroidJavaObject>("currentActivity");
			}
			return _javaObject;
		}
	}

	public override void Init(string callBackObjectName)
	{
		// Tells the Java side which game object receives callbacks, and through its OnMessage
		// method.
		javaObject.Call("initCallBackGameObject", callBackObjectName, "OnMessage");
	}

	int _netStrength = -1;
	public int netStrength { get { return _netStrength; } }
    public sealed override void OnSignalStrengthsChanged(string s)
    {
        float strength = -1f;
        // Text that does not parse leaves the previous value; a parsed value is truncated, so
        // "-71.8" stores -71.
        if (float.TryParse(s, out strength))
        {
            _netStrength = (int)strength;
        }
    }

    public sealed override float GetBatteryLevel()
    {
        try
        {
            string filePath = "/sys/class/power_supply/battery/capacity";
            float batteryLevel = 100;
            // The system capacity file is read first, and only without it is the activity asked.
            // Any read or parse failure is logged and yields -1.
            if (File.Exists(filePath))
            {
                string content = File.ReadAllText(filePath);
                batteryLevel = float.Parse(content);
            }
            else
            {
                batteryLevel = javaObject.Call<float>("GetBatteryLevel");
            }
            return batteryLevel;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning("Failed to read battery power; " + e.Message);
        }

        return -1;
    }

    public sealed override float GetSignalStrength()
    {
        float strength = -1;
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            strength = 0;
        }
        else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
			// On a local network the last value pushed through OnSignalStrengthsChanged is used,
			// which is -1 until one arrives.
			strength = _netStrength;
        }
        else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            strength = javaObject.Call<float>("GetSignalStrength");
        }
        return strength;
    }

    public sealed override string GetCpuInfo()
    {
        try
        {
            return javaObject.Call<string>("GetCpuInfo");
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Failed to read GetCpuInfo ; " + e.Message);
        }
        return "error";
    }
}
