// Stand-in for UnityEngine.GUI (immediate-mode GUI): no OnGUI pass runs headless; windows and labels draw nothing.
namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return clientRect; }
        public static void Label(Rect position, string text) { }
    }
}
