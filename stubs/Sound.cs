// Stands in for the Sound helper: LoadSe/LoadBgm register a key; PlaySe logs what would play; a key never loaded plays nothing.
using System.Collections.Generic;
using UnityEngine;

public static class Sound
{
    static Dictionary<string, string> loaded = new Dictionary<string, string>();

    public static void LoadSe(string key, string resName)
    {
        loaded[key] = resName;
    }

    public static void LoadBgm(string key, string resName)
    {
        loaded[key] = resName;
    }

    public static void PlaySe(string key, int channel = -1)
    {
        if (loaded.TryGetValue(key, out string resName))
        {
            Debug.Log("SE: " + resName);
        }
    }
}
