/*
 * Builds Unity Color32 values from integer channels, packed 32-bit words and 0..1 floats, and
 * compares two colors channel by channel.
 */
using UnityEngine;

namespace Melvezo {
	public static class Color32Ex {
		public static Color32 FromInt( int r, int g, int b ) { return new Color32( ( byte )r, ( byte )g, ( byte )b, 0xff ); }
		public static Color32 FromInt( int r, int g, int b, int a ) { return new Color32( ( byte )r, ( byte )g, ( byte )b, ( byte )a ); }

		public static bool Equals( Color32 lhs, Color32 rhs ) {
			return ( lhs.r == rhs.r ) && ( lhs.g == rhs.g ) && ( lhs.b == rhs.b ) && ( lhs.a == rhs.a );
		}

		/// <summary>
		/// Reads alpha from the top byte, then red, green and blue; e.g. 0x80FF0000 gives a=128,
		/// r=255, g=0, b=0.
		/// </summary>
		public static Color32 FromUIntARGB( uint value ) {
			byte a = ( byte )( value >> 24 );
			byte r = ( byte )( ( value & 0xff0000 ) >> 16 );
			byte g = ( byte )( ( value & 0xff00 ) >> 8 );
			byte b = ( byte )( value & 0xff );
			return new Color32( r, g, b, a );
		}

		/// <summary>
		/// Same channels shifted by one byte: 0xFF000080 gives r=255, g=0, b=0, a=128.
		/// </summary>
		public static Color32 FromUIntRGBA( uint value ) {
			byte r = ( byte )( value >> 24 );
			byte g = ( byte )( ( value & 0xff0000 ) >> 16 );
			byte b = ( byte )( ( value & 0xff00 ) >> 8 );
			byte a = ( byte )( value & 0xff );
			return new Color32( r, g, b, a );
		}

		public static Color32 FromFloat( float r, float g, float b, float a ) {
			return new Color32( ( byte )( 255 * r ), ( byte )( 255 * g ), ( byte )( 255 * b ), ( byte )( 255 * a ) );
		}
	}
}
