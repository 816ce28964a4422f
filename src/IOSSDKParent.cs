/*
 * iOS implementation of the platform SDK layer, calling native functions linked into the app
 * binary for callback setup, battery level and signal strength.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class IOSSDKParent : SDKParent
{
    [DllImport("__Internal")]
    static extern string _InitCallBackGameObject(string callBackObjectName, string callBackMethod);
    [DllImport("__Internal")]
    public static extern float GetiOSBatteryLevel();
    [DllImport("__Internal")]
    public static extern float GetStrengthSignal();
    [DllImport("__Internal")]
    public static extern float GetStrengthSignal2();
    public override void Init(string callBackObjectName)
    {
        _InitCallBackGameObject(callBackObjectName, "OnMessage");
    }
    
    public override float GetBatteryLevel()
    {
        // The native level is scaled by 100, so 0.42 becomes 42.
        return GetiOSBatteryLevel() * 100;
    }

    public override float GetSignalStrength()
    {
        // Unreachable gives 0, local network and carrier data each use their own native reading,
        // and any other state keeps -1.
        float strength = -1;
        if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
        {
            strength = 0;
        }
        else if (UnityEngine.Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            strength = GetStrengthSignal();
        }
        else if (UnityEngine.Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            strength = GetStrengthSignal2();
        }
        return strength;
    }
}
