// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture: plain pixel buffers in memory (nothing is drawn into them); Texture2D encodes PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum RenderTextureReadWrite { Default, sRGB }

    public class Texture : Object
    {
        internal Color[] pixels = new Color[0];

        public virtual int width { get; protected set; }

        // No native texture exists; the instance id stands in as the handle.
        public IntPtr GetNativeTexturePtr() { return new IntPtr(GetInstanceID()); }
        public virtual int height { get; protected set; }

        internal override Object CopyAsset()
        {
            var copy = (Texture)base.CopyAsset();
            copy.pixels = (Color[])pixels.Clone();
            return copy;
        }

        protected void Allocate(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[Math.Max(0, w * h)];
        }

        // Nearest sample at uv in [0,1]; clamps at the edges.
        internal Color Sample(float u, float v)
        {
            if (pixels.Length == 0)
                return Color.clear;
            int x = Mathf.Clamp((int)(u * width), 0, width - 1);
            int y = Mathf.Clamp((int)(v * height), 0, height - 1);
            return pixels[y * width + x];
        }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear = false)
        {
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
            Allocate(width, height);
        }

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }

        /// <summary>
        /// The miplevel is ignored and the full-size pixels are returned; Unity returns the given
        /// mip level, which is smaller above 0.
        /// </summary>
        public Color[] GetPixels(int miplevel = 0) { return (Color[])pixels.Clone(); }

        public Color32[] GetPixels32()
        {
            var result = new Color32[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
                result[i] = pixels[i];
            return result;
        }

        public void SetPixels(Color[] colors, int miplevel = 0)
        {
            if (colors.Length != pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            // The miplevel is ignored here and level 0 is always written.
            Array.Copy(colors, pixels, colors.Length);
        }

        public Color GetPixelBilinear(float u, float v)
        {
            if (pixels.Length == 0)
                return Color.clear;
            // Coordinates are clamped at the edges; Unity follows the texture's wrap mode, which
            // repeats by default.
            float x = Mathf.Clamp(u * width - 0.5f, 0f, width - 1);
            float y = Mathf.Clamp(v * height - 0.5f, 0f, height - 1);
            int x0 = (int)x, y0 = (int)y;
            int x1 = Math.Min(x0 + 1, width - 1), y1 = Math.Min(y0 + 1, height - 1);
            var bottom = Color.Lerp(pixels[y0 * width + x0], pixels[y0 * width + x1], x - x0);
            var top = Color.Lerp(pixels[y1 * width + x0], pixels[y1 * width + x1], x - x0);
            return Color.Lerp(bottom, top, y - y0);
        }

        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        /// <summary>
        /// Does nothing here, since the pixel buffer is the only copy; Unity uploads the pixels to
        /// the GPU.
        /// </summary>
        public void Apply() { }

        // Copies the given rectangle of the active render target (RenderTexture.active) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var src = RenderTexture.active;
            // With no active render texture every copied pixel becomes clear; Unity reads from the
            // screen in that case.
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (dx < 0 || dy < 0 || dx >= width || dy >= height)
                        continue;
                    bool inside = src != null && sx >= 0 && sy >= 0 && sx < src.width && sy < src.height;
                    pixels[dy * width + dx] = inside ? src.pixels[sy * src.width + sx] : Color.clear;
                }
        }

        // No image decoder is carried: loading always fails.
        public bool LoadImage(byte[] data) { return false; }

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    raw.WriteByte(c.r);
                    raw.WriteByte(c.g);
                    raw.WriteByte(c.b);
                    raw.WriteByte(c.a);
                }
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
                raw.WriteTo(z);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new List<byte>();
            header.AddRange(BigEndian(width));
            header.AddRange(BigEndian(height));
            header.AddRange(new byte[] { 8, 6, 0, 0, 0 });
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", packed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte[] BigEndian(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            var body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++)
                body[i] = (byte)type[i];
            Array.Copy(data, 0, body, 4, data.Length);
            s.Write(BigEndian(data.Length), 0, 4);
            s.Write(body, 0, body.Length);
            s.Write(BigEndian((int)Crc32(body)), 0, 4);
        }

        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            this.format = format;
            Allocate(width, height);
        }

        public RenderTextureFormat format { get; private set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            // Each call gives a new texture and release does not pool it; Unity may hand back a
            // pooled one.
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (active == temp)
                active = null;
        }
    }
}
