// Stand-in for UnityEngine.PlayerPrefs: int/float/string settings kept in PlayerPrefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Saved
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static Dictionary<string, object> s_Values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null)
                    return s_Values;
                s_Values = new Dictionary<string, object>();
                if (File.Exists(FilePath)) {
                    var saved = JsonSerializer.Deserialize<Saved>(File.ReadAllText(FilePath));
                    foreach (var p in saved.Ints) s_Values[p.Key] = p.Value;
                    foreach (var p in saved.Floats) s_Values[p.Key] = p.Value;
                    foreach (var p in saved.Strings) s_Values[p.Key] = p.Value;
                }
                return s_Values;
            }
        }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); }

        public static void Save()
        {
            if (s_Values == null)
                return;
            var saved = new Saved();
            foreach (var p in s_Values) {
                if (p.Value is int i)
                    saved.Ints[p.Key] = i;
                else if (p.Value is float f)
                    saved.Floats[p.Key] = f;
                else
                    saved.Strings[p.Key] = (string)p.Value;
            }
            File.WriteAllText(FilePath, JsonSerializer.Serialize(saved));
        }
    }
}
