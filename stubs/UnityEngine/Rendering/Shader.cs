// Stand-in for UnityEngine.Shader: a named shader; Find hands out one per name (nothing is compiled).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            Shader shader;
            if (!found.TryGetValue(name, out shader))
                found[name] = shader = new Shader { name = name };
            return shader;
        }
    }
}
