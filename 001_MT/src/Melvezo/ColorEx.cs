/*
 * Builds normalized Color values from 0..255 integer channels or from a hex ARGB string.
 */
using UnityEngine;

namespace Melvezo {
	public static class ColorEx {
		public static Color FromInt( int r, int g, int b ) {
			return new Color( r / 255f, g / 255f, b / 255f, 1.0f );
		}

		public static Color FromInt( int r, int g, int b, int a ) {
			return new Color( r / 255f, g / 255f, b / 255f, a / 255f );
		}

		// [alpha][red][green][blue]
		public static Color FromARGB( string str ) {
			if ( str.Length != 8 && str.Length != 10 ) {
				Debug.LogError( "ColorEx.FromARGB(): Invalid Format: " + str );
				return Color.black;
			}
			
			// A 10-character input has its first two characters dropped, leaving the eight hex
			// digits.
			if ( str.Length == 10 ) str = str.Substring( 2 );

			// Example: "80FF0000" parses to 0x80FF0000, giving alpha 128/255 ≈ 0.502, red 1, green
			// 0, blue 0.
			var num = uint.Parse( str, System.Globalization.NumberStyles.HexNumber );

			byte a = ( byte )( num >> 24 );
			byte r = ( byte )( ( num & 0xff0000 ) >> 16 );
			byte g = ( byte )( ( num & 0xff00 ) >> 8 );
			byte b = ( byte )( num & 0xff );
			return new Color( r / 255f, g / 255f, b / 255f, a / 255f );
		}
	}
}
