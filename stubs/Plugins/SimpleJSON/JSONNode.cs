// Stand-in for the SimpleJSON plug-in's JSONNode: a small replacement that hands parsing to System.Text.Json.
// A node is a plain value (its text), an object (JSONClass) or an array (JSONArray); a missing key or index
// gives an empty node that compares equal to null and reads as "", 0 and false.
using System;
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        private readonly string m_Value;

        protected JSONNode(string aValue)
        {
            m_Value = aValue;
        }

        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON))
                return null;
            using (JsonDocument doc = JsonDocument.Parse(aJSON))
                return From(doc.RootElement);
        }

        internal static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return new JSONClass(e);
                case JsonValueKind.Array: return new JSONArray(e);
                case JsonValueKind.String: return new JSONNode(e.GetString());
                case JsonValueKind.Null: return new JSONNode(null);
                default: return new JSONNode(e.GetRawText());
            }
        }

        public virtual JSONNode this[string aKey] { get { return new JSONNode(null); } }
        public virtual JSONNode this[int aIndex] { get { return new JSONNode(null); } }
        public virtual int Count { get { return 0; } }
        public virtual string Value { get { return m_Value ?? ""; } }
        protected virtual bool IsMissing { get { return m_Value == null; } }

        public int AsInt { get { int v; return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0; } }
        public long AsLong { get { long v; return long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0; } }
        public float AsFloat { get { float v; return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0; } }
        public double AsDouble { get { double v; return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0; } }
        /// <summary>
        /// Text that is not true or false is read as a number here, so "0" or "abc" gives false,
        /// while SimpleJSON returns true for any non-empty value.
        /// </summary>
        public bool AsBool { get { bool v; return bool.TryParse(Value, out v) ? v : AsDouble != 0; } }

        public static implicit operator string(JSONNode d)
        {
            // A missing key converts to "" here, because only a null reference gives null;
            // SimpleJSON tests with its own ==, so a missing key gives null there.
            return ReferenceEquals(d, null) ? null : d.Value;
        }

        public static implicit operator JSONNode(string s)
        {
            return new JSONNode(s);
        }

        public static bool operator ==(JSONNode a, JSONNode b)
        {
            bool aNull = ReferenceEquals(a, null) || a.IsMissing;
            bool bNull = ReferenceEquals(b, null) || b.IsMissing;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, JSONNode b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj as JSONNode;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
