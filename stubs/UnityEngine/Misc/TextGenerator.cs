// Stand-in for UnityEngine.TextGenerator / TextGenerationSettings and the wrap modes: no font is rasterised; sizes are estimated from character counts.
using System;

namespace UnityEngine
{
    public enum HorizontalWrapMode { Wrap }
    public enum VerticalWrapMode { Truncate, Overflow }

    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public float lineSpacing;
        public float scaleFactor;
        public Vector2 generationExtents;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public bool resizeTextForBestFit;
    }

    public class TextGenerator
    {
        // Estimated advance of one character, as a share of the font size (wide characters take a full em).
        private static float Advance(char c) { return c > 0x2E80 ? 1f : 0.55f; }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            float widest = 0f;
            foreach (var line in (str ?? string.Empty).Split('\n'))
                widest = Math.Max(widest, LineWidth(line, settings));
            return widest;
        }

        /// <summary>
        /// Only extents.x, fontSize, scaleFactor, lineSpacing and horizontalOverflow are read here.
        /// Font, best fit and vertical overflow change nothing, unlike in Unity.
        /// </summary>
        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            float width = settings.generationExtents.x * Scale(settings);
            bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap && width > 0f;
            int lines = 0;
            foreach (var line in (str ?? string.Empty).Split('\n'))
                lines += wrap ? Math.Max(1, (int)Math.Ceiling(LineWidth(line, settings) / width)) : 1;
            return lines * settings.fontSize * Scale(settings) * (settings.lineSpacing == 0f ? 1f : settings.lineSpacing);
        }

        private static float LineWidth(string line, TextGenerationSettings settings)
        {
            float w = 0f;
            foreach (var c in line)
                w += Advance(c);
            return w * settings.fontSize * Scale(settings);
        }

        private static float Scale(TextGenerationSettings settings) { return settings.scaleFactor == 0f ? 1f : settings.scaleFactor; }
    }
}
