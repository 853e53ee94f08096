// Stand-in for UnityEngine.GL and Graphics: immediate-mode drawing is not done headless; clears and blits act on the render textures' pixel buffers.
using System;

namespace UnityEngine
{
    public static class GL
    {
        public const int TRIANGLE_STRIP = 5;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void TexCoord2(float x, float y) { }
        public static void Vertex3(float x, float y, float z) { }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            var target = RenderTexture.active;
            if (clearColor && target != null)
                Array.Fill(target.pixels, backgroundColor);
        }
    }

    public static class Graphics
    {
        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex) { }

        // Copies source into dest (scaled by nearest sample); the material's shader is not run.
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            if (source == null || dest == null)
                return;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.pixels[y * dest.width + x] = source.Sample((x + 0.5f) / dest.width, (y + 0.5f) / dest.height);
        }
    }
}
