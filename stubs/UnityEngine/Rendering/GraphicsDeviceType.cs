// Stand-in for UnityEngine.Rendering.GraphicsDeviceType: the graphics APIs; headless there is none (Null).
namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { OpenGLES2 = 8, OpenGLES3 = 11, Null = 4, OpenGLCore = 17 }
}
