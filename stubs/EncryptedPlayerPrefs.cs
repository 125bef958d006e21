// Replacement of the outside EncryptedPlayerPrefs script (only the members the game calls).
// Each value is kept in PlayerPrefs, under its own key, encrypted (AES) with a check (HMAC over
// the key and the encrypted value); a Get returns its default when the key is missing or the
// stored value fails the check.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class EncryptedPlayerPrefs
{
    static readonly byte[] secret = SHA256.HashData(Encoding.UTF8.GetBytes("EncryptedPlayerPrefs"));

    public static void SetInt(string key, int value)
    {
        SetString(key, value.ToString());
    }

    public static int GetInt(string key, int defaultValue)
    {
        int value;
        return int.TryParse(GetString(key, null), out value) ? value : defaultValue;
    }

    public static void SetString(string key, string value)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = secret;
            byte[] iv = RandomNumberGenerator.GetBytes(16);
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(value), iv);
            byte[] data = new byte[iv.Length + cipher.Length];
            iv.CopyTo(data, 0);
            cipher.CopyTo(data, iv.Length);
            PlayerPrefs.SetString(key, Convert.ToBase64String(data) + ":" + Convert.ToBase64String(Check(key, data)));
        }
    }

    public static string GetString(string key, string defaultValue)
    {
        string[] parts = PlayerPrefs.GetString(key, "").Split(':');
        try
        {
            byte[] data = Convert.FromBase64String(parts[0]);
            if (parts.Length != 2 || data.Length < 32 || !CryptographicOperations.FixedTimeEquals(Check(key, data), Convert.FromBase64String(parts[1])))
                return defaultValue;
            using (Aes aes = Aes.Create())
            {
                aes.Key = secret;
                return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
            }
        }
        catch (FormatException)
        {
            return defaultValue;
        }
    }

    static byte[] Check(string key, byte[] data)
    {
        byte[] keyBytes = Encoding.UTF8.GetBytes(key + ":");
        byte[] all = new byte[keyBytes.Length + data.Length];
        keyBytes.CopyTo(all, 0);
        data.CopyTo(all, keyBytes.Length);
        return HMACSHA256.HashData(secret, all);
    }
}
