// Stand-in for UnityEngine.LayerMask: a layer bit mask, and name lookup over Unity's built-in layers (no project layers are set up headless).
namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        private int mask;

        public static implicit operator int(LayerMask mask) { return mask.mask; }

        public static string LayerToName(int layer) { return layer >= 0 && layer < names.Length ? names[layer] : string.Empty; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
                return -1;
            return System.Array.IndexOf(names, layerName);
        }
    }
}
