/*
 * Float 2D point with subtraction, Unity Vector2 conversion and both exact and tolerant
 * comparison; PointI's constructor floors it back to a cell.
 */
using System;
using UnityEngine;

namespace Melvezo
{
    /// Float 2D point (cell coordinates, y downward like PointI).
    [Serializable]
    public struct PointF : IEquatable<PointF>
    {
        public float x;
        public float y;

        public static readonly PointF Zero = new PointF(0, 0);

        public PointF(float x_, float y_)
        {
            x = x_;
            y = y_;
        }

        /// <summary>
        /// Places an offset within a cell: base (2, 3) with offset (0.5, 0.25) gives (2.5, 3.25).
        /// </summary>
        public static PointF FromBaseOffset(PointI basePoint, PointF offset)
        {
            return new PointF(basePoint.x + offset.x, basePoint.y + offset.y);
        }

        public Vector2 ToVector2()
        {
            return new Vector2(x, y);
        }

        /// <summary>
        /// Tolerant per axis via Mathf.Approximately, unlike == and Equals, which demand exact
        /// float equality.
        /// </summary>
        public bool Approximately(PointF other)
        {
            return Mathf.Approximately(x, other.x) && Mathf.Approximately(y, other.y);
        }

        public static PointF operator -(PointF a, PointF b) { return new PointF(a.x - b.x, a.y - b.y); }
        public static bool operator ==(PointF a, PointF b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(PointF a, PointF b) { return !(a == b); }

        /// <summary>
        /// Implicit, so a Vector2 can be passed wherever a PointF is expected.
        /// </summary>
        public static implicit operator PointF(Vector2 v) { return new PointF(v.x, v.y); }

        public bool Equals(PointF other) { return x == other.x && y == other.y; }
        public override bool Equals(object obj) { return obj is PointF && Equals((PointF)obj); }
        /// <summary>
        /// Shifting y's hash makes swapped coordinates such as (1, 2) and (2, 1) usually hash
        /// differently.
        /// </summary>
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }
}
