/*
 * Holds key=value pairs written as one comma-separated line, such as "a=1,b=2". It converts
 * between that line, typed values and object fields. Parse fills the dictionary from text, the
 * typed getters and setters convert single values, and ToString joins the pairs back. Serialize
 * and Deserialize map each instance field of a type to a pair named after the field. The field
 * list and support check they use come from KeyValueLineParser's cache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Melvezo
{
    public class KeyValueLine
    {
        public Dictionary<string, string> KeyValues = new Dictionary<string, string>();

        public KeyValueLine()
        {
        }

        public KeyValueLine(string str)
        {
            Parse(str);
        }

        public bool Parse(string str)
        {
            // Clearing first means a failed parse leaves the line empty instead of keeping old
            // pairs.
            KeyValues.Clear();
            if (!IsValidFormat(str))
            {
                return false;
            }

            // Entries are split on Separator.COMMA_SEPARATORS. An entry without '=', or with an
            // empty key or value after trimming, is skipped, and a repeated key goes through
            // AddOrUpdate. Example: "a=1, b= ,c" yields only a=1.
            string[] entries = str.Split(Separator.COMMA_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
            foreach (string entry in entries)
            {
                if (!entry.SliceWithTrim('=', out var key, out var val))
                {
                    continue;
                }

                if (key.IsNullOrEmpty() || val.IsNullOrEmpty())
                {
                    continue;
                }

                KeyValues.AddOrUpdate(key, val);
            }

            return true;
        }

        public void Add(string key, string value)
        {
            // Throws when the key is already present, as Dictionary.Add does.
            KeyValues.Add(key, value);
        }

        public bool AddOrUpdate(string key, string value)
        {
            return KeyValues.AddOrUpdate(key, value);
        }

        public bool Remove(string key)
        {
            return KeyValues.Remove(key);
        }

        public bool ContainKey(string key)
        {
            return KeyValues.ContainsKey(key);
        }

        public bool TryGetValue(string key, out string value)
        {
            return KeyValues.TryGetValue(key, out value);
        }

        public string this[string key]
        {
            // A read of a missing key returns whatever GetOrDefault gives. A write adds or
            // replaces the entry.
            get => KeyValues.GetOrDefault(key);
            set => KeyValues.AddOrUpdate(key, value);
        }

        /// <summary>
        /// The one-argument getters index the dictionary directly, so a missing key throws
        /// KeyNotFoundException. The overloads that take a default value read through the indexer
        /// instead.
        /// </summary>
        public bool GetBool(string key)
        {
            return (StringConv.ToBool(KeyValues[key]));
        }

        public bool GetBool(string key, bool defValue)
        {
            return StringConv.ToBool(this[key], defValue);
        }

        public void SetBool(string key, bool value)
        {
            // bool.ToString writes "True" or "False".
            KeyValues[key] = value.ToString();
        }

        public int GetInt(string key)
        {
            return StringConv.ToInt(KeyValues[key]);
        }

        public int GetInt(string key, int defValue)
        {
            return StringConv.ToInt(this[key], defValue);
        }

        public void SetInt(string key, int value)
        {
            KeyValues[key] = value.ToString();
        }

        public long GetLong(string key)
        {
            return StringConv.ToLong(KeyValues[key]);
        }

        public long GetLong(string key, long defValue)
        {
            return StringConv.ToLong(this[key], defValue);
        }

        public void SetLong(string key, long value)
        {
            KeyValues[key] = value.ToString();
        }

        public float GetFloat(string key)
        {
            return StringConv.ToFloat(KeyValues[key]);
        }

        public float GetFloat(string key, float defValue)
        {
            return StringConv.ToFloat(this[key], defValue);
        }

        public void SetFloat(string key, float value)
        {
            // InvariantCulture keeps the decimal separator a '.', never a ',' that Parse would
            // split on.
            KeyValues[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public double GetDouble(string key)
        {
            return StringConv.ToDouble(KeyValues[key]);
        }

        public double GetDouble(string key, double defValue)
        {
            return StringConv.ToDouble(this[key], defValue);
        }

        public void SetDouble(string key, double value)
        {
            KeyValues[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public string GetString(string key)
        {
            return KeyValues[key];
        }

        public string GetString(string key, string defValue)
        {
            // Falls back to defValue only when the key is missing or its stored value is null.
            return this[key] ?? defValue;
        }

        public void SetString(string key, string value)
        {
            KeyValues[key] = value;
        }

        public T GetEnum<T>(string key, T defValue)
        {
            return StringConv.ToEnum(this[key], defValue, false);
        }

        public void SetEnum<T>(string key, T value)
        {
            KeyValues[key] = value.ToString();
        }

        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// Pairs appear in dictionary enumeration order. Values are written as stored, so a value
        /// containing ',' or '=' will not parse back the same.
        /// </summary>
        public string ToString(bool addSpace)
        {
            StringBuilder buf = new StringBuilder();

            foreach (var pair in KeyValues)
            {
                if (buf.Length > 0)
                {
                    buf.Append(',');
                    if (addSpace)
                    {
                        buf.Append(' ');
                    }
                }

                buf.Append(pair.Key);
                buf.Append('=');
                buf.Append(pair.Value);
            }

            return buf.ToString();
        }

        /// <summary>
        /// Every instance field, public or not, becomes a pair named after the field. The call
        /// throws if any field type is not supported by StringConv.
        /// </summary>
        public static KeyValueLine Serialize(object obj)
        {
            Type type = obj.GetType();
            var info = KeyValueLineParser.GetClassInfo(type);
            if (!info.IsSerializable)
            {
                throw new Exception("Unserializable type: " + info.Type);
            }

            KeyValueLine kvLine = new KeyValueLine();
            foreach (FieldInfo fi in info.Fields)
            {
                object value = fi.GetValue(obj);
                string str;
                if (fi.FieldType == typeof(string))
                {
                    str = (string)value;
                    // Rejects strings that hold ',' or '=', which would break the line format.
                    // Null and empty strings pass.
                    if (!KeyValueLineParser.IsValidString(str))
                    {
                        throw new Exception("Invalid string value: " + fi.DumpString());
                    }
                }
                else
                {
                    // Non-string values use the invariant culture, matching SetFloat and
                    // SetDouble.
                    str = Convert.ToString(value, CultureInfo.InvariantCulture);
                }

                // A null or empty string is stored as is. ToString then writes "name=", which
                // Parse skips, so the field is absent after a round trip.
                kvLine[fi.Name] = str;
            }

            return kvLine;
        }

        public static T Deserialize<T>(KeyValueLine kvLine) where T : new()
        {
            return Deserialize(kvLine, new T());
        }

        public static T Deserialize<T>(KeyValueLine kvLine, T obj)
        {
            Type type = typeof(T);
            var info = KeyValueLineParser.GetClassInfo(type);
            if (!info.IsSerializable)
            {
                throw new Exception("Unserializable type: " + info.Type);
            }

            // Boxing once lets SetValue change a struct T in place. Passing obj directly would box
            // a new copy on each call, so the changes would be lost.
            object boxed = obj;
            foreach (FieldInfo fi in info.Fields)
            {
                // Fields with no matching key keep the value they had in obj.
                if (!kvLine.TryGetValue(fi.Name, out var str))
                {
                    continue;
                }

                if (fi.FieldType == typeof(string))
                {
                    fi.SetValue(boxed, str);
                }
                else
                {
                    object value = StringConv.To(fi.FieldType, str);
                    fi.SetValue(boxed, value);
                }
            }

            return (T)boxed;
        }

        /// <summary>
        /// Only checks for a non-empty string that contains '='. Per-entry checks happen in Parse.
        /// </summary>
        bool IsValidFormat(string str)
        {
            if (str.IsNullOrEmpty())
            {
                return false;
            }

            int index = str.IndexOf('=');
            if (index == -1)
            {
                return false;
            }

            return true;
        }
    }
}
