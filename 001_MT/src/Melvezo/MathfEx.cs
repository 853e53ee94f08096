/*
 * Small float helpers: integer test, absolute difference and rounding.
 */
using UnityEngine;

namespace Melvezo {
	public class MathfEx {
		public static bool IsInt( float x ) { return UnityEngine.Mathf.Approximately( x, UnityEngine.Mathf.Round( x ) ); }
		public static float Distance( float a, float b ) { return UnityEngine.Mathf.Abs( a - b ); }
		/// <summary>
		/// Midpoints round away from zero: 2.5 gives 3 and -2.5 gives -3.
		/// </summary>
		public static float Round( float x ) { return ( float )System.Math.Round( x, System.MidpointRounding.AwayFromZero ); }
		public static int RoundToInt( float x ) { return ( int )System.Math.Round( x, System.MidpointRounding.AwayFromZero ); }
	}
}
