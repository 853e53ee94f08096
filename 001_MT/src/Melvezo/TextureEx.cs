using UnityEngine;

namespace Melvezo
{
    public class TextureEx
    {
        //텍스처의 크기(width, height)를 변환한다. 기존의 Format을 그대로 유지한다.
        //기존 mipmap을 그대로 유지하고, Format도 그대로 유지한다.
        public static Texture2D Resize(Texture2D tex, int width, int height)
        {
            // Only level 0 is written. Apply() then recalculates the lower mip levels when the
            // texture has them.
            var result = new Texture2D(width, height, tex.format, 1 < tex.mipmapCount);
            var pixels = result.GetPixels(0);
            // Samples u = x / width. For width 4 that gives 0, 0.25, 0.5 and 0.75, so the far edge
            // at 1.0 is not sampled.
            var incX = 1.0f / width;
            var incY = 1.0f / height;
            for (int i = 0; i < pixels.Length; i++)
            {
                // Pixels are row-major, with y = 0 as the bottom row.
                var x = i % width;
                var y = i / width;
                pixels[i] = tex.GetPixelBilinear(incX * x, incY * y);
            }
            result.SetPixels(pixels, 0);
            result.Apply();
            return (result);
        }
    }
}
