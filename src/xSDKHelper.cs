/*
 * SDK component that uses every default behavior of SDKParent.
 */
using UnityEngine;

public class xSDKHelper : SDKParent
{
}
