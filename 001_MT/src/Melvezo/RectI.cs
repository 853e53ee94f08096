/*
 * Integer cell rectangle stored as four edges, with position and size views, containment,
 * emptiness and value equality.
 */
using System;

namespace Melvezo
{
    /// Integer rectangle of cells: left/top inclusive, right/bottom exclusive (y downward).
    [Serializable]
    public struct RectI : IEquatable<RectI>
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public RectI(int left_, int top_, int right_, int bottom_)
        {
            left = left_;
            top = top_;
            right = right_;
            bottom = bottom_;
        }

        public static RectI FromPosSize(PointI pos, PointI size)
        {
            // Position (2, 3) with size (4, 5) gives edges (2, 3, 6, 8).
            return new RectI(pos.x, pos.y, pos.x + size.x, pos.y + size.y);
        }

        public int Left { get { return left; } }
        public int Top { get { return top; } }
        public int Right { get { return right; } }
        public int Bottom { get { return bottom; } }
        public int Width { get { return right - left; } }
        public int Height { get { return bottom - top; } }
        public PointI LT { get { return new PointI(left, top); } }
        public PointI Size { get { return new PointI(Width, Height); } }
        /// <summary>
        /// Integer division truncates toward zero: (0, 0, 5, 3) has center (2, 1), and left -3 with
        /// right 0 gives x = -1.
        /// </summary>
        public PointI Center { get { return new PointI((left + right) / 2, (top + bottom) / 2); } }
        /// <summary>
        /// A zero or negative width or height counts as empty, as in (2, 0, 2, 5).
        /// </summary>
        public bool Empty { get { return right <= left || bottom <= top; } }

        public bool IsContained(PointI p)
        {
            // Half-open test: (0, 0, 2, 2) holds (1, 1) but not (2, 1).
            return left <= p.x && p.x < right && top <= p.y && p.y < bottom;
        }

        public static bool operator ==(RectI a, RectI b) { return a.Equals(b); }
        public static bool operator !=(RectI a, RectI b) { return !a.Equals(b); }

        public bool Equals(RectI o) { return left == o.left && top == o.top && right == o.right && bottom == o.bottom; }
        public override bool Equals(object obj) { return obj is RectI && Equals((RectI)obj); }
        /// <summary>
        /// Shifts spread the four edges across the bits before the xor; high bits of top, right and
        /// bottom fall off the int.
        /// </summary>
        public override int GetHashCode() { return left ^ (top << 8) ^ (right << 16) ^ (bottom << 24); }
        public override string ToString() { return "(" + left + ", " + top + ", " + right + ", " + bottom + ")"; }
    }
}
