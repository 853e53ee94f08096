/*
 * Float rectangle stored as four edges, built directly or from a center and size, with width and
 * height derived from the edges.
 */
using System;

namespace Melvezo
{
    /// Float rectangle given by its edges (y downward).
    [Serializable]
    public struct RectF
    {
        public float left;
        public float top;
        public float right;
        public float bottom;

        public RectF(float left_, float top_, float right_, float bottom_)
        {
            left = left_;
            top = top_;
            right = right_;
            bottom = bottom_;
        }

        public static RectF FromCenterSize(float cx, float cy, float width, float height)
        {
            // Puts half the size on each side: center (4, 2) with size 6 by 2 gives (1, 1, 7, 3).
            return new RectF(cx - width * 0.5f, cy - height * 0.5f, cx + width * 0.5f, cy + height * 0.5f);
        }

        public float Left { get { return left; } }
        public float Top { get { return top; } }
        public float Right { get { return right; } }
        public float Bottom { get { return bottom; } }
        /// <summary>
        /// These are negative when right &lt; left or bottom &lt; top, since nothing orders the
        /// edges.
        /// </summary>
        public float Width { get { return right - left; } }
        public float Height { get { return bottom - top; } }

        public override string ToString() { return "(" + left + ", " + top + ", " + right + ", " + bottom + ")"; }
    }
}
