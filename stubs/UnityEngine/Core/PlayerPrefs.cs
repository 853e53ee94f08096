// Stand-in for UnityEngine.PlayerPrefs: string settings kept in PlayerPrefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Values reach disk only via Save, in one JSON file; Unity keeps them in the Windows registry
    /// or a macOS plist.
    /// </summary>
    public static class PlayerPrefs
    {
        sealed class Saved
        {
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static Dictionary<string, string> s_Values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_Values != null)
                    return s_Values;
                s_Values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Saved>(File.ReadAllText(FilePath)).Strings : new Dictionary<string, string>();
                return s_Values;
            }
        }

        public static void SetString(string key, string value) { Values[key] = value ?? ""; }

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var s) ? s : defaultValue;

        public static void Save()
        {
            if (s_Values == null)
                return;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(new Saved { Strings = s_Values }));
        }
    }
}
