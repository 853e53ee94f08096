/*
 * Easing functions that map progress t to eased progress, with Select turning an Equation value
 * into the matching delegate. In curves start slow, Out curves end slow, and InOut or OutIn curves
 * split at t = 0.5, each half rescaled to half of the range. Back curves overshoot past 0 or 1
 * before settling.
 */
using System;
using UnityEngine;

namespace Melvezo
{
    /// Easing curves: each maps t in [0, 1] to the eased progress (0 at 0, 1 at 1).
    public static class Easing
    {
        /// <summary>
        /// Linear is the zero value, so default(Equation) selects the linear curve.
        /// </summary>
        public enum Equation
        {
            Linear,
            QuadIn, QuadOut, QuadInOut,
            CubicIn, CubicOut, CubicInOut, CubicOutIn,
            QuartIn, QuartOut, QuartInOut,
            QuintIn, QuintOut,
            SineIn, SineOut,
            ExpoIn, ExpoOut,
            CircIn, CircOut, CircInOut,
            BackIn, BackOut, BackInOut,
        }

        /// <summary>
        /// Controls how far Back curves overshoot: BackIn(0.5) = 0.25 * (2.70158 * 0.5 - 1.70158) ≈
        /// -0.088, a dip below 0.
        /// </summary>
        private const float BACK = 1.70158f;
        private const float BACK_IN_OUT = BACK * 1.525f;

        public static Func<float, float> Select(Equation equation)
        {
            switch (equation)
            {
                case Equation.QuadIn: return QuadIn;
                case Equation.QuadOut: return QuadOut;
                case Equation.QuadInOut: return QuadInOut;
                case Equation.CubicIn: return CubicIn;
                case Equation.CubicOut: return CubicOut;
                case Equation.CubicInOut: return CubicInOut;
                case Equation.CubicOutIn: return CubicOutIn;
                case Equation.QuartIn: return QuartIn;
                case Equation.QuartOut: return QuartOut;
                case Equation.QuartInOut: return QuartInOut;
                case Equation.QuintIn: return QuintIn;
                case Equation.QuintOut: return QuintOut;
                case Equation.SineIn: return SineIn;
                case Equation.SineOut: return SineOut;
                case Equation.ExpoIn: return ExpoIn;
                case Equation.ExpoOut: return ExpoOut;
                case Equation.CircIn: return CircIn;
                case Equation.CircOut: return CircOut;
                case Equation.CircInOut: return CircInOut;
                case Equation.BackIn: return BackIn;
                case Equation.BackOut: return BackOut;
                case Equation.BackInOut: return BackInOut;
                // Covers Linear itself and any value cast from an out-of-range integer.
                default: return Linear;
            }
        }

        public static float Linear(float t) { return t; }

        public static float QuadIn(float t) { return t * t; }
        public static float QuadOut(float t) { return t * (2f - t); }
        /// <summary>
        /// Both branches give 0.5 at t = 0.5: 2 * 0.25 = 0.5 and -1 + (4 - 1) * 0.5 = 0.5.
        /// </summary>
        public static float QuadInOut(float t) { return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t; }

        /// <summary>
        /// Declared as an extension on float, so 0.3f.CubicIn() also works.
        /// </summary>
        public static float CubicIn(this float t) { return t * t * t; }
        public static float CubicOut(float t) { t -= 1f; return t * t * t + 1f; }
        public static float CubicInOut(float t) { return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f; }
        /// <summary>
        /// Fast, slow, then fast again: t = 0.25 gives CubicOut(0.5) * 0.5 = (1 - 0.125) * 0.5 =
        /// 0.4375.
        /// </summary>
        public static float CubicOutIn(float t) { return t < 0.5f ? CubicOut(2f * t) * 0.5f : CubicIn(2f * t - 1f) * 0.5f + 0.5f; }

        public static float QuartIn(float t) { return t * t * t * t; }
        public static float QuartOut(float t) { t -= 1f; return 1f - t * t * t * t; }
        public static float QuarticOut(float t) { return QuartOut(t); }
        /// <summary>
        /// Second half mirrors the first: t = 0.75 gives 1 - 8 * 0.25^4 = 0.96875.
        /// </summary>
        public static float QuartInOut(float t) { if (t < 0.5f) return 8f * t * t * t * t; t -= 1f; return 1f - 8f * t * t * t * t; }

        public static float QuintIn(float t) { return t * t * t * t * t; }
        public static float QuintOut(float t) { t -= 1f; return t * t * t * t * t + 1f; }

        public static float SineIn(float t) { return 1f - Mathf.Cos(t * Mathf.PI * 0.5f); }
        public static float SineOut(float t) { return Mathf.Sin(t * Mathf.PI * 0.5f); }

        /// <summary>
        /// The formula alone gives 2^-10 at t = 0, so 0 is returned exactly; ExpoOut likewise
        /// returns exactly 1 at t = 1.
        /// </summary>
        public static float ExpoIn(float t) { return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f)); }
        public static float ExpoOut(float t) { return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t); }

        /// <summary>
        /// The square root of a negative number is NaN, so Circ curves give NaN for t outside [0,
        /// 1].
        /// </summary>
        public static float CircIn(float t) { return 1f - Mathf.Sqrt(1f - t * t); }
        public static float CircOut(float t) { t -= 1f; return Mathf.Sqrt(1f - t * t); }
        public static float CircInOut(float t)
        {
            // First half uses 2t in CircIn; the second maps t to 2t - 2 in [-1, 0] and lifts it by
            // one half.
            if (t < 0.5f) return (1f - Mathf.Sqrt(1f - 4f * t * t)) * 0.5f;
            t = 2f * t - 2f;
            return (Mathf.Sqrt(1f - t * t) + 1f) * 0.5f;
        }

        public static float BackIn(float t) { return t * t * ((BACK + 1f) * t - BACK); }
        public static float BackOut(float t) { t -= 1f; return t * t * ((BACK + 1f) * t + BACK) + 1f; }
        public static float BackInOut(float t)
        {
            // Doubling lets each half work on a unit range; after subtracting 2, the second half
            // runs from -1 to 0.
            t *= 2f;
            if (t < 1f) return 0.5f * (t * t * ((BACK_IN_OUT + 1f) * t - BACK_IN_OUT));
            t -= 2f;
            return 0.5f * (t * t * ((BACK_IN_OUT + 1f) * t + BACK_IN_OUT) + 2f);
        }
    }
}
