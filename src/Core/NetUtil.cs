using System.Net;

namespace Core
{
    using UnityEngine;

    public class NetUtil
    {
        /// <summary>
        /// 获取IP地址
        /// </summary>
        /// <returns></returns>
        public static string GetAddressIP()
        {
            string AddressIP = string.Empty;
            // The last IPv4 address found wins; with none the result is an empty string. A failed
            // DNS lookup throws.
            foreach (IPAddress _IPAddress in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (_IPAddress.AddressFamily.ToString() == "InterNetwork")
                {
                    AddressIP = _IPAddress.ToString();
                }
            }
            return AddressIP;
        }
    }

}
