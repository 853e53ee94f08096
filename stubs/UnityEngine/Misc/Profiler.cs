// Stand-in for UnityEngine.Profiling.Profiler: memory figures from what the stand-in holds (a texture's pixel buffer), else 0.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetRuntimeMemorySizeLong(Object o)
        {
            var texture = o as Texture;
            return texture == null ? 0L : (long)texture.width * texture.height * 4;
        }
    }
}
