/*
 * Attaches the SDK helper that matches a platform target to a game object and returns it. Each
 * call adds one SDKParent component.
 */
using UnityEngine;

public class SDKFactory
{

    public static SDKParent CreateSDKHelp(PlatformDataEnum platForm,GameObject gameObject)
    {
        SDKParent sdkParent = null;
        switch (platForm)
        {
            case PlatformDataEnum.AndroidKLJ:
                // The Android target reads its own table entry: useSdk set to true selects the
                // Java-backed helper, otherwise the plain parent is used.
                PlatformData pd = System.Array.Find<PlatformData>(PlatformDataAll.all, (PlatformData d) => { return d.id == platForm; });
                if (pd.useSdk)
                {
                    sdkParent = gameObject.AddComponent<ASDKHelper>();
                }
                else
                {
                    sdkParent = gameObject.AddComponent<AndriodSDKParent>();
                }
                break;
            case PlatformDataEnum.IosKLJ:
                sdkParent = gameObject.AddComponent<IOSHelper>();
                break;
            // Other targets choose by the runtime platform, and anything that is not Android or
            // iOS gets xSDKHelper.
            default:
                if (Application.platform == RuntimePlatform.Android)
                {
                    sdkParent = gameObject.AddComponent<AndriodSDKParent>();
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    sdkParent = gameObject.AddComponent<IOSSDKParent>();
                }
                else
                {
                    sdkParent = gameObject.AddComponent<xSDKHelper>();
                }
                break;
        }
        return sdkParent;
    }
}
