/*
 * Keeps small int, string and time values in three static key-value dictionaries that are written
 * to an indented JSON file. Every setter and every successful remove saves the whole storage at
 * once through StorageModule. Getters only read memory and return the given default for an unknown
 * key. DateTime and TimeSpan values share LongKeys as raw longs, so one key holds only one of
 * them. A format version other than 1 falls back to defaults on load.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using Newtonsoft.Json;
using UnityEngine;

// 소규모 데이터에 대한 접근성을 높이기 위해 Stash 추가
// Key/PlayerPrefs와 동일하나 필요시 Save 메서드를 직접 호출하지 않아도 되는 편리성을 위해 사용
namespace MT.Model
{
    public class StashStorage : LocalJsonStorage
    {
        /// <summary>
        /// PlayerPrefs.SetInt(key, value);
        /// </summary>
        public static void SetInt(string key, int value)
        {
            IntKeys.AddOrUpdate(key, value);
            // Because each call saves, a loop of N sets writes the file N times.
            StorageModule.Save<StashStorage>();
        }
        
        /// <summary>
        /// PlayerPrefs.GetInt(key, defaultValue);
        /// </summary>
        public static int GetInt(string key, int defValue)
		{
            return IntKeys.GetOrDefault(key, defValue);
        }
        
        /// <summary>
        /// PlayerPrefs.DeleteKey(key)
        /// </summary>
        public static bool RemoveInt(string key)
        {
	        // Only an existing key triggers a save; removing an unknown key returns false without
	        // touching the file.
	        if (IntKeys.Remove(key))
	        {
		        StorageModule.Save<StashStorage>();
                return true;
	        }
	        return false;
        }
        
        /// <summary>
        /// PlayerPrefs.SetString(key, value);
        /// </summary>
        public static void SetString(string key, string value)
        {
            StringKeys.AddOrUpdate(key, value);
            StorageModule.Save<StashStorage>();
        }
        
        /// <summary>
        /// PlayerPrefs.GetString(key, defaultValue);
        /// </summary>
        public static string GetString(string key, string defValue)
		{
            return StringKeys.GetOrDefault(key, defValue);
        }
        
        public static bool RemoveString(string key)
        {
	        if (StringKeys.Remove(key))
	        {
		        StorageModule.Save<StashStorage>();
                return true;
	        }
	        return false;
        }
        
        public static void SetDateTime(string key, DateTime value)
        {
            // ToBinary keeps the DateTime Kind along with the ticks, so FromBinary in GetDateTime
            // restores a local or UTC time as it was.
            LongKeys.AddOrUpdate(key, value.ToBinary());
            StorageModule.Save<StashStorage>();
        }
        
        public static DateTime GetDateTime(string key, DateTime defValue)
        {
            // A key written by SetTimeSpan is also found here and is decoded from its raw long as
            // a DateTime, since both kinds live in LongKeys.
            if (LongKeys.TryGetValue(key, out long rawValue))
                return DateTime.FromBinary(rawValue);
            return defValue;
        }
        
        
        public static void SetTimeSpan(string key, TimeSpan value)
        {
            // Stored as raw ticks; for example, one second is kept as 10,000,000.
            LongKeys.AddOrUpdate(key, value.Ticks);
            StorageModule.Save<StashStorage>();
        }
        
        public static TimeSpan GetTimeSpan(string key, TimeSpan defValue)
        {
            if (LongKeys.TryGetValue(key, out long rawValue))
                return TimeSpan.FromTicks(rawValue);
            return defValue;
        }
        
        public static bool RemoveTime(string key)
        {
	        // Removes the key from LongKeys whether it was set as a DateTime or as a TimeSpan.
	        if (LongKeys.Remove(key))
	        {
		        StorageModule.Save<StashStorage>();
				return true;
	        }
	        return false;
        }
        
        /// <summary>
        /// These are static, so the static helpers work without an instance and all instances share
        /// the same data.
        /// </summary>
        public static Dictionary<string, int> IntKeys = new Dictionary<string, int>();
        public static Dictionary<string, string> StringKeys = new Dictionary<string, string>();
        public static Dictionary<string, long> LongKeys = new Dictionary<string, long>();
        
        public StashStorage()
        {
            UseIndentedFormat = true;
        }

        public override string SavePath => "StashStorage.json";
        public override int SaveFormatVersion => 1;
        public override bool IOSBackupFlag => false;

        protected override void Serialize(JsonWriter w)
        {
            w.StartObject();
            // Written in Int, Long, String order, which is also the order Deserialize reads the
            // sections in.
            w.Property("IntKeys", IntKeys);
            w.Property("LongKeys", LongKeys);
            w.Property("StringKeys", StringKeys);
            w.End();
        }

        protected override void Deserialize(JsonReader r)
        {
            if (LoadedFormatVersion != SaveFormatVersion)
            {
                MakeDefault();
                return;
            }

            r.StartObject();
            // Each section present in the file clears its dictionary first, so loaded keys replace
            // rather than merge. A missing section leaves that dictionary unchanged.
            if (r.TryPropertyName("IntKeys"))
            {
                IntKeys.Clear();
                r.StartArray();
                // The reader expects each dictionary as an array of objects, each holding Key and
                // Value.
                while (!r.TryEndArray())
                {
                    r.StartObject();
                    var kv = IntKeys.Pair();
                    r.Property("Key", out kv.Key);
                    r.Property("Value", out kv.Value);

                    IntKeys.AddOrUpdate(kv);
                    r.EndObject();
                }
            }

            if (r.TryPropertyName("LongKeys"))
            {
                LongKeys.Clear();
                r.StartArray();
                while (!r.TryEndArray())
                {
                    var kv = LongKeys.Pair();
                    r.StartObject();
                    r.Property("Key", out kv.Key);
                    r.Property("Value", out kv.Value);
                    r.EndObject();

                    LongKeys.AddOrUpdate(kv);
                }
            }

            if (r.TryPropertyName("StringKeys")) 
            {
                StringKeys.Clear();
                r.StartArray();
                while (!r.TryEndArray())
                {
                    var kv = StringKeys.Pair();
                    r.StartObject();
                    r.Property("Key", out kv.Key);
                    r.Property("Value", out kv.Value);
                    r.EndObject();

                    StringKeys.AddOrUpdate(kv);
                }
            }
            
            r.EndObject();
        }

        protected override void Validate()
        {
        }
    }
}
