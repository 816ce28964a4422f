/*
 * Concatenates its arguments in order through one StringBuilder. String arguments pick the first
 * overload and anything else picks the second, which appends each value's text form.
 */
using System.Text;
using UnityEngine;
using Core;

/// <summary>
/// 字符串工逻辑
/// </summary>
public class StringUtil
{
    /// <summary>
    /// 字符串拼接
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    public static string Append(params string[] args)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < args.Length; i++)
        {
            sb.Append(args[i]);
        }
        return sb.ToString();
    }

    /// <summary>
    /// 字符串拼接
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    public static string Append(params object[] args)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < args.Length; i++)
        {
            // A null element appends nothing, so Append("a", null, 1) gives "a1".
            sb.Append(args[i]);
        }
        return sb.ToString();
    }
}
