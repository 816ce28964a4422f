/*
 * Forces a garbage collection and then unloads unused Unity assets. It also reports reachability:
 * the network counts as available in any state but NotReachable, and as Wi-Fi only for local-area
 * reachability.
 */
using System;
using UnityEngine;

namespace Core.Utilities
{
    public class OSUtil
    {
        public static void ClearMemory()
        {
            System.GC.Collect();
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// 是否可用
        /// </summary>
        public static bool NetAvailable { get { return Application.internetReachability != NetworkReachability.NotReachable; } }
        /// <summary>
        /// 是否wifi
        /// </summary>
        public static bool IsWifi { get { return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork; } }
    }
}
