/*
 * Concrete iOS SDK component with all behavior inherited from IOSSDKParent.
 */
using UnityEngine;

public class IOSHelper : IOSSDKParent
{

}
