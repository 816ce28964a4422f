/*
 * Reversible byte-shift scheme. Encrypt adds key.EncryptKey to each of the first key.Length bytes,
 * or to all bytes when Length is -1, and Decrypt subtracts it. A null key leaves the data
 * unchanged. The byte assignment wraps: 250 + 10 gives 4, and 4 − 10 gives 250.
 */
using System;
using UnityEngine;
using Core.Utilities;
using Core;

internal class EncryptFileHelper
{
    private static System.Random r = new System.Random();

    public static void Encrypt(ref byte[] buffer, EncryptKeys key)
    {
        if (key == null) return;

        var n = key.Length == -1 ? buffer.Length : key.Length;
        for (var i = 0; i < n; i++)
        {
            // A key length longer than the buffer stops at the buffer's end.
            if (i >= buffer.Length)
                break;

            buffer[i] += key.EncryptKey;
        }
    }
    public static void Decrypt(ref byte[] buffer, EncryptKeys key)
    {
        if (key == null) return;
        var n = key.Length == -1 ? buffer.Length : key.Length;
        for (var i = 0; i < n; i++)
        {
            if (i >= buffer.Length)
                break;

            buffer[i] -= key.EncryptKey;
        }
    }

    /// <summary>
    /// Reads the whole file into memory and decodes it in place before returning it.
    /// </summary>
    public static byte[] DecryptFile(string file, EncryptKeys keys)
    {
        var buffer = System.IO.File.ReadAllBytes(file);
        Decrypt(ref buffer, keys);
        return buffer;
    }
}
