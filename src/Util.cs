using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class Util
{
    public static bool IsWifi
    {
        get { return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork; }
    }

    /// <summary>
    /// Milliseconds since 1970-01-01 UTC.
    /// </summary>
    public static long GetTime()
    {
        return (DateTime.UtcNow.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond;
    }

    /// <summary>
    /// Lower-case hex MD5 of the UTF-8 text.
    /// </summary>
    public static string md5(string source)
    {
        using (MD5 md = MD5.Create())
        {
            return ToHex(md.ComputeHash(Encoding.UTF8.GetBytes(source)));
        }
    }

    /// <summary>
    /// Lower-case hex MD5 of a file, as md5.txt lists them.
    /// </summary>
    public static string md5file(string file)
    {
        using (MD5 md = MD5.Create())
        using (FileStream fs = File.OpenRead(file))
        {
            return ToHex(md.ComputeHash(fs));
        }
    }

    private static string ToHex(byte[] hash)
    {
        StringBuilder sb = new StringBuilder(hash.Length * 2);
        foreach (byte b in hash)
        {
            sb.Append(b.ToString("x2"));
        }
        return sb.ToString();
    }
}
