/*
 * Stores string key/value entries in a Unity asset and keeps KeyValues ordered by key, because
 * every insertion (a new key in Add, and Rename) goes through AddSorted. Lookups are linear scans
 * that match Key with ==, and each method acts on the first match it finds. Methods that change
 * data call EditorUtilityAccess.SetDirty on the asset, and SaveTo writes the entries out as text
 * lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Melvezo
{
    public class ConfigVariableAsset : ScriptableObject
    {
        [Serializable]
        public class KeyValue
        {
            public string Key;
            public string Value;
            public bool Overload;

            public KeyValue(string key, string value)
            {
                Key = key;
                Value = value;
                Overload = true;
            }
        }

        public List<KeyValue> KeyValues = new List<KeyValue>();

        public bool Add(KeyValue kv)
        {
            EditorUtilityAccess.SetDirty(this);
            var index = KeyValues.FindIndex(e => e.Key == kv.Key);
            // An existing key is replaced in place by the whole new entry, so its position stays
            // and its Overload becomes the new entry's value. The false result means nothing was
            // inserted.
            if (index != -1)
            {
                KeyValues[index] = kv;
                return false;
            }
            AddSorted(kv);
            return true;
        }

        public bool Add(string key, string value)
        {
            return Add(new KeyValue(key, value));
        }

        public bool Contain(string key)
        {
            var index = KeyValues.FindIndex(e => e.Key == key);
            return index != -1;
        }

        public bool Rename(string key, string newKey)
        {
            var indexKey = KeyValues.FindIndex(e => e.Key == key);
            if (indexKey == -1)
            {
                return false;
            }
            // This also returns false when newKey equals key, because the key itself is found
            // here.
            var indexNewKey = KeyValues.FindIndex(e => e.Key == newKey);
            if (indexNewKey != -1)
            {
                return false;
            }
            var kv = KeyValues[indexKey];
            // The key is changed, then the entry is removed and reinserted through AddSorted so
            // the list stays ordered under the new name; e.g. renaming b to z in [a, b, c] gives
            // [a, c, z].
            kv.Key = newKey;
            KeyValues.RemoveAt(indexKey);
            AddSorted(kv);
            EditorUtilityAccess.SetDirty(this);
            return true;
        }

        public string Get(string key)
        {
            var kv = KeyValues.Find(e => e.Key == key);
            // A missing key returns null, which looks the same as a stored null Value; use Contain
            // to tell them apart.
            if (kv == null)
            {
                return null;
            }
            return kv.Value;
        }

        public bool Set(string key, string value)
        {
            var kv = KeyValues.Find(e => e.Key == key);
            if (kv == null)
            {
                return false;
            }
            kv.Value = value;
            EditorUtilityAccess.SetDirty(this);
            return true;
        }

        public bool GetOverload(string key)
        {
            var kv = KeyValues.Find(e => e.Key == key);
            if (kv == null)
            {
                return false;
            }
            return kv.Overload;
        }

        public bool SetOverload(string key, bool value)
        {
            var kv = KeyValues.Find(e => e.Key == key);
            if (kv == null)
            {
                return false;
            }
            kv.Overload = value;
            EditorUtilityAccess.SetDirty(this);
            return true;
        }

        public bool Remove(string key)
        {
            var index = KeyValues.FindIndex(e => e.Key == key);
            if (index != -1)
            {
                KeyValues.RemoveAt(index);
                EditorUtilityAccess.SetDirty(this);
                return true;
            }
            return false;
        }

        public bool SaveTo(string path)
        {
            var builder = new System.Text.StringBuilder();
            // The output is a header naming the asset, then one Key=Value line per entry in list
            // order. Values are written as they are, Overload is not written, and an empty list
            // yields only the header.
            builder.AppendFormat("#### Generated from {0} ####", this.name);
            builder.AppendLine();
            for (int i = 0; i < KeyValues.Count; i++)
            {
                var kv = KeyValues[i];
                builder.Append(kv.Key);
                builder.Append('=');
                builder.Append(kv.Value);
                builder.AppendLine();
            }
            File.WriteAllText(path, builder.ToString());
            return true;
        }

        private void AddSorted(KeyValue kv)
        {
            // Finds the first key that string.CompareTo ranks after the new one and inserts before
            // it, so an equal key lands after the existing ones. E.g. keys [a, c] with b give
            // index 1 and [a, b, c]; d matches nothing and is appended.
            var index = KeyValues.FindIndex(e => (0 < e.Key.CompareTo(kv.Key)));
            if (index == -1)
            {
                KeyValues.Add(kv);
                return;
            }
            KeyValues.Insert(index, kv);
        }
    }
}
