// Stand-in for the SimpleJSON plug-in's JSONClass: a JSON object read through System.Text.Json.
// The members sit in m_Dict: the WELVIVIK result builders read that field by name to fill dictionaries.
using System.Collections.Generic;
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONClass : JSONNode
    {
        private Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();
        private readonly string m_Json;

        internal JSONClass(JsonElement e) : base(null)
        {
            foreach (JsonProperty p in e.EnumerateObject())
                m_Dict[p.Name] = From(p.Value);
            m_Json = e.GetRawText();
        }

        public override JSONNode this[string aKey]
        {
            get
            {
                JSONNode node;
                return m_Dict.TryGetValue(aKey, out node) ? node : base[aKey];
            }
        }

        public override int Count { get { return m_Dict.Count; } }
        protected override bool IsMissing { get { return false; } }

        public override string ToString()
        {
            return m_Json;
        }
    }
}
