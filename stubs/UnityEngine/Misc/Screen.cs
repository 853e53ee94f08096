// Stand-in for UnityEngine.Screen: a fixed portrait phone screen, 1080x1920, whose safe area is the whole screen.
namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3, LandscapeRight = 4 }

    public static class Screen
    {
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        public static float dpi { get { return 440f; } }
        public static Rect safeArea { get { return new Rect(0f, 0f, width, height); } }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static int sleepTimeout { get; set; } = -2;
    }
}
