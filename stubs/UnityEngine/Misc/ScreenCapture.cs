// Stand-in for UnityEngine.ScreenCapture: nothing is rendered headless, so a capture is a blank screen-sized image.
using System.IO;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static Texture2D CaptureScreenshotAsTexture() { return new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false); }

        public static void CaptureScreenshot(string filename)
        {
            // Written at once here; Unity writes the file at the end of the frame.
            File.WriteAllBytes(filename, CaptureScreenshotAsTexture().EncodeToPNG());
        }
    }
}
