// Stand-in for the iCloud key-value store plugin (global CloudPrefs): values set wait in memory
// until Synchronize writes them to cloud_prefs.json in the data folder; Synchronize reports whether
// that write succeeded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using UnityStubs;

public static class CloudPrefs
{
    static readonly Dictionary<string, byte[]> pending = new Dictionary<string, byte[]>();

    /// <summary>
    /// This "cloud" is a local file in the data folder, so no value reaches other devices, unlike
    /// iCloud's key-value store, which shares values across a user's devices.
    /// </summary>
    static string FilePath => Path.Combine(Application.persistentDataPath, "cloud_prefs.json");

    static Dictionary<string, string> ReadFile()
    {
        if (!File.Exists(FilePath)) return new Dictionary<string, string>();
        return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>();
    }

    public static void SetBytes(string key, byte[] value)
    {
        SdkLog.Print("CloudPrefs", $"SetBytes {key} ({value?.Length ?? 0} bytes)");
        pending[key] = value;
    }

    public static byte[] GetBytes(string key)
    {
        if (pending.TryGetValue(key, out var value)) return value;
        try
        {
            return ReadFile().TryGetValue(key, out var text) && text != null ? Convert.FromBase64String(text) : null;
        }
        catch (Exception e)
        {
            Debug.LogError("[CloudPrefs] read failed: " + e.Message);
            return null;
        }
    }

    public static bool Synchronize()
    {
        try
        {
            var all = ReadFile();
            foreach (var pair in pending) all[pair.Key] = pair.Value == null ? null : Convert.ToBase64String(pair.Value);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
            pending.Clear();
            SdkLog.Print("CloudPrefs", "Synchronize ok");
            return true;
        }
        catch (Exception e)
        {
            SdkLog.Print("CloudPrefs", "Synchronize failed: " + e.Message);
            return false;
        }
    }
}
