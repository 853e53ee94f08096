// Stand-in for UnityEngine.Material and MaterialPropertyBlock: hold the shader and the property values set on them; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class MaterialProperties
    {
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        /// <summary>
        /// Vectors and colours are kept apart here, so GetColor does not see a value given by
        /// SetVector, whereas in Unity both calls name the same property.
        /// </summary>
        internal readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        internal readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        internal void CopyFrom(MaterialProperties other)
        {
            foreach (var kv in other.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in other.vectors) vectors[kv.Key] = kv.Value;
            foreach (var kv in other.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in other.textures) textures[kv.Key] = kv.Value;
        }

        internal void Clear()
        {
            floats.Clear();
            vectors.Clear();
            colors.Clear();
            textures.Clear();
        }
    }

    public class Material : Object
    {
        private readonly MaterialProperties props = new MaterialProperties();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader == null ? string.Empty : shader.name;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            props.CopyFrom(source.props);
        }

        internal override Object CopyAsset() { return new Material(this); }

        public Shader shader { get; set; }
        /// <summary>
        /// Fixed at 1 here; Unity reports the number of passes in the shader.
        /// </summary>
        public int passCount { get { return 1; } }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        // No shader source is known headless: a material has the properties that were set on it.
        public bool HasProperty(string name)
        {
            return props.floats.ContainsKey(name) || props.vectors.ContainsKey(name) || props.colors.ContainsKey(name) || props.textures.ContainsKey(name);
        }

        public void SetFloat(string name, float value) { props.floats[name] = value; }
        public float GetFloat(string name) { float v; return props.floats.TryGetValue(name, out v) ? v : 0f; }
        public void SetVector(string name, Vector4 value) { props.vectors[name] = value; }
        public void SetColor(string name, Color value) { props.colors[name] = value; }
        public Color GetColor(string name) { Color c; return props.colors.TryGetValue(name, out c) ? c : Color.white; }
        public void SetTexture(string name, Texture value) { props.textures[name] = value; }
        public void CopyPropertiesFromMaterial(Material mat) { props.CopyFrom(mat.props); }

        // No pass is ever set up for drawing headless.
        public bool SetPass(int pass) { return false; }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly MaterialProperties props = new MaterialProperties();

        public void SetFloat(string name, float value) { props.floats[name] = value; }
        public void SetVector(string name, Vector4 value) { props.vectors[name] = value; }
        public void SetColor(string name, Color value) { props.colors[name] = value; }
        public void SetTexture(string name, Texture value) { props.textures[name] = value; }
        public void Clear() { props.Clear(); }
    }
}
