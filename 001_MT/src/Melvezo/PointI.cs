/*
 * Integer grid cell with neighbour steps, arithmetic, taxicab distance and value equality. A
 * PointF converts to it by flooring, and PointF.FromBaseOffset adds an offset to it.
 */
using System;
using UnityEngine;

namespace Melvezo
{
    /// Integer 2D point / grid cell. y grows downward: Top is (0, -1), Bottom is (0, 1).
    [Serializable]
    public struct PointI : IEquatable<PointI>
    {
        public int x;
        public int y;

        public static readonly PointI Zero = new PointI(0, 0);
        public static readonly PointI One = new PointI(1, 1);
        public static readonly PointI MinusOne = new PointI(-1, -1);
        public static readonly PointI Left = new PointI(-1, 0);
        public static readonly PointI Right = new PointI(1, 0);
        public static readonly PointI Top = new PointI(0, -1);
        public static readonly PointI Bottom = new PointI(0, 1);
        /// <summary>
        /// Alias of Top, so Up also means y - 1.
        /// </summary>
        public static readonly PointI Up = Top;

        public PointI(int x_, int y_)
        {
            x = x_;
            y = y_;
        }

        /// The cell holding p (coordinates floored).
        public PointI(PointF p)
        {
            // Floors rather than truncates: (-0.5, 1.7) gives cell (-1, 1), where a cast would
            // give (0, 1).
            x = Mathf.FloorToInt(p.x);
            y = Mathf.FloorToInt(p.y);
        }

        public int X { get { return x; } }
        public int Y { get { return y; } }

        /// <summary>
        /// Neighbours follow the y-down frame: NextTop is y - 1, and LT, RT, LB and RB are the
        /// diagonal cells; for example, NextRB of (2, 2) is (3, 3).
        /// </summary>
        public PointI NextLeft { get { return new PointI(x - 1, y); } }
        public PointI NextRight { get { return new PointI(x + 1, y); } }
        public PointI NextTop { get { return new PointI(x, y - 1); } }
        public PointI NextBottom { get { return new PointI(x, y + 1); } }
        public PointI NextLT { get { return new PointI(x - 1, y - 1); } }
        public PointI NextRT { get { return new PointI(x + 1, y - 1); } }
        public PointI NextLB { get { return new PointI(x - 1, y + 1); } }
        public PointI NextRB { get { return new PointI(x + 1, y + 1); } }

        public Vector2 ToVector2()
        {
            return new Vector2(x, y);
        }

        /// Steps between the cells moving only along x and y.
        public int TaxiDistance(PointI other)
        {
            // From (1, 2) to (4, -2) this is 3 + 4 = 7.
            return Math.Abs(x - other.x) + Math.Abs(y - other.y);
        }

        public static PointI operator +(PointI a, PointI b) { return new PointI(a.x + b.x, a.y + b.y); }
        public static PointI operator -(PointI a, PointI b) { return new PointI(a.x - b.x, a.y - b.y); }
        /// <summary>
        /// Scales both axes; for example, Left * 3 is (-3, 0).
        /// </summary>
        public static PointI operator *(PointI a, int n) { return new PointI(a.x * n, a.y * n); }
        public static bool operator ==(PointI a, PointI b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(PointI a, PointI b) { return a.x != b.x || a.y != b.y; }

        public bool Equals(PointI other) { return x == other.x && y == other.y; }
        public override bool Equals(object obj) { return obj is PointI && Equals((PointI)obj); }
        /// <summary>
        /// Multiplies x before the xor: (1, 2) hashes to 397 ^ 2 = 399.
        /// </summary>
        public override int GetHashCode() { return (x * 397) ^ y; }
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }
}
