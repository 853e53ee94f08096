/*
 * Converts Vector2, Vector3, Vector4 and Quaternion values to and from comma-separated text using
 * invariant-culture numbers, and hands every other type IsSupported accepts to StringConv for
 * parsing. The object-typed ToString and ToType entry points check IsSupported first and then
 * dispatch on the exact runtime type to the typed overloads. All formatters write into one
 * thread-local StringBuilder that is reset before each use, so the builder is reused per thread
 * instead of allocated per call.
 */
using System.Globalization;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Melvezo {
	public class ConvertEx {
		// to escape memory allocation.
		[System.ThreadStatic] static StringBuilder tlsSb;
		static StringBuilder sb { get { return tlsSb ?? ( tlsSb = new StringBuilder( 128 ) ); } }

		public static bool IsSupported( object obj ) { return IsSupported( obj.GetType() ); }
		public static bool IsSupported( System.Type t ) {
			return false
				|| t == typeof( Vector2 )
				|| t == typeof( Vector3 )
				|| t == typeof( Vector4 )
				|| t == typeof( Quaternion )
				|| StringConv.IsSupported( t );
		}

		/// <summary>
		/// obj must be non-null since GetType is called on it. Unsupported types are logged and
		/// still formatted with their own ToString; supported types outside the four vector kinds
		/// also fall through to obj.ToString.
		/// </summary>
		public static string ToString( object obj ) {
			System.Type t = obj.GetType();
			if ( !IsSupported( t ) ) {
				UnityEngine.Debug.LogError( "ConvertEx.ToString(): Unknown Type: Use default ToString(): " + obj.GetType().Name );
				return obj.ToString();
			}

			if ( t == typeof( Vector2 ) ) { return ToString( ( Vector2 )obj ); }
			if ( t == typeof( Vector3 ) ) { return ToString( ( Vector3 )obj ); }
			if ( t == typeof( Vector4 ) ) { return ToString( ( Vector4 )obj ); }
			if ( t == typeof( Quaternion ) ) { return ToString( ( Quaternion )obj ); }
			return obj.ToString();
		}

		/// <summary>
		/// Returns a boxed value, or null for an unsupported type after logging; the four vector
		/// types are parsed here and the rest by StringConv.To.
		/// </summary>
		public static object ToType( System.Type t, string str ) {
			if ( !IsSupported( t ) ) {
				UnityEngine.Debug.LogError( "ConvertEx.ToType(): Unknown Type: " + t.Name );
				return null;
			}
			if ( t == typeof( Vector2 ) ) { return ToVector2( str ); }
			if ( t == typeof( Vector3 ) ) { return ToVector3( str ); }
			if ( t == typeof( Vector4 ) ) { return ToVector4( str ); }
			if ( t == typeof( Quaternion ) ) { return ToQuaternion( str ); }
			return StringConv.To( t, str );
		}

		///////////// Vector2 //////////////

		public static string ToString( Vector2 value ) {
			// Length = 0 clears any text left by an earlier call on this thread. Example: (1.5,
			// -2) formats as "1.5, -2".
			sb.Length = 0;
			sb.Append( value.x.ToString( CultureInfo.InvariantCulture ) ).Append( ", " ).Append( value.y.ToString( CultureInfo.InvariantCulture ) );
			return sb.ToString();
		}

		public static Vector2 ToVector2( string str ) {
			// Empty pieces are discarded, so repeated separators count once; a wrong piece count
			// logs an error and returns zero. Convert.ToSingle accepts whitespace around each
			// number but throws FormatException on non-numeric text.
			string[] split = str.Split( Separator.COMMA_SEPARATORS, System.StringSplitOptions.RemoveEmptyEntries );
			if ( split.Length != 2 ) {
				Debug.LogError( "ConvertEx.ToVector2(): Invalid Format: " + str );
				return Vector2.zero;
			}

			Vector2 v;
			v.x = System.Convert.ToSingle( split[ 0 ], CultureInfo.InvariantCulture );
			v.y = System.Convert.ToSingle( split[ 1 ], CultureInfo.InvariantCulture );
			return v;
		}

		///////////// Vector3 //////////////

		public static string ToString( Vector3 value ) {
			sb.Length = 0;
			sb.Append( value.x.ToString( CultureInfo.InvariantCulture ) ).Append( ", " ).Append( value.y.ToString( CultureInfo.InvariantCulture ) ).Append( ", " ).Append( value.z.ToString( CultureInfo.InvariantCulture ) );
			return sb.ToString();
		}

		public static Vector3 ToVector3( string str ) {
			string[] split = str.Split( Separator.COMMA_SEPARATORS, System.StringSplitOptions.RemoveEmptyEntries );
			if ( split.Length != 3 ) {
				Debug.LogError( "ConvertEx.ToVector3(): Invalid Format: " + str );
				return Vector3.zero;
			}

			Vector3 v;
			v.x = System.Convert.ToSingle( split[ 0 ], CultureInfo.InvariantCulture );
			v.y = System.Convert.ToSingle( split[ 1 ], CultureInfo.InvariantCulture );
			v.z = System.Convert.ToSingle( split[ 2 ], CultureInfo.InvariantCulture );
			return v;
		}

		///////////// Vector4 //////////////

		public static string ToString( Vector4 value ) {
			sb.Length = 0;
			sb.Append( value.x.ToString( CultureInfo.InvariantCulture ) ).Append( ", " ).Append( value.y.ToString( CultureInfo.InvariantCulture ) ).Append( ", " ).Append( value.z.ToString( CultureInfo.InvariantCulture ) ).Append( ", " ).Append( value.w.ToString( CultureInfo.InvariantCulture ) );
			return sb.ToString();
		}

		public static Vector4 ToVector4( string str ) {
			string[] split = str.Split( Separator.COMMA_SEPARATORS, System.StringSplitOptions.RemoveEmptyEntries );
			if ( split.Length != 4 ) {
				Debug.LogError( "ConvertEx.ToVector4(): Invalid Format: " + str );
				return Vector4.zero;
			}

			Vector4 v;
			v.x = System.Convert.ToSingle( split[ 0 ], CultureInfo.InvariantCulture );
			v.y = System.Convert.ToSingle( split[ 1 ], CultureInfo.InvariantCulture );
			v.z = System.Convert.ToSingle( split[ 2 ], CultureInfo.InvariantCulture );
			v.w = System.Convert.ToSingle( split[ 3 ], CultureInfo.InvariantCulture );
			return v;
		}

		///////////// Quaternion //////////////

		public static string ToString( Quaternion value ) {
			sb.Length = 0;
			sb.Append( value.x.ToString( CultureInfo.InvariantCulture ) ).Append( ", " ).Append( value.y.ToString( CultureInfo.InvariantCulture ) ).Append( ", " ).Append( value.z.ToString( CultureInfo.InvariantCulture ) ).Append( ", " ).Append( value.w.ToString( CultureInfo.InvariantCulture ) );
			return sb.ToString();
		}

		/// <summary>
		/// Unlike the vector parsers, a bad count falls back to identity; the four parts are
		/// assigned as x, y, z, w with no normalization.
		/// </summary>
		public static Quaternion ToQuaternion( string str ) {
			string[] split = str.Split( Separator.COMMA_SEPARATORS, System.StringSplitOptions.RemoveEmptyEntries );
			if ( split.Length != 4 ) {
				Debug.LogError( "ConvertEx.ToQuaternion(): Invalid Format: " + str );
				return Quaternion.identity;
			}

			Quaternion v;
			v.x = System.Convert.ToSingle( split[ 0 ], CultureInfo.InvariantCulture );
			v.y = System.Convert.ToSingle( split[ 1 ], CultureInfo.InvariantCulture );
			v.z = System.Convert.ToSingle( split[ 2 ], CultureInfo.InvariantCulture );
			v.w = System.Convert.ToSingle( split[ 3 ], CultureInfo.InvariantCulture );
			return v;
		}
	}
}
