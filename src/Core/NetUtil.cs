/*
 * Resolves this machine's host name through DNS and returns the last IPv4 address in the list as
 * text, or an empty string when there is none.
 */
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
            string address = string.Empty;
            foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily.ToString() == "InterNetwork")
                {
                    address = ip.ToString();
                }
            }
            return address;
        }
    }

}
