// Stand-in for the SimpleJSON plug-in's JSONArray: a JSON array read through System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> m_List = new List<JSONNode>();
        private readonly string m_Json;

        internal JSONArray(JsonElement e) : base(null)
        {
            foreach (JsonElement item in e.EnumerateArray())
                m_List.Add(From(item));
            m_Json = e.GetRawText();
        }

        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < m_List.Count ? m_List[aIndex] : base[aIndex]; }
        }

        public override int Count { get { return m_List.Count; } }
        protected override bool IsMissing { get { return false; } }

        /// <summary>
        /// ToString returns the source text as parsed, while SimpleJSON builds the text anew from
        /// the items.
        /// </summary>
        public override string ToString()
        {
            return m_Json;
        }
    }
}
