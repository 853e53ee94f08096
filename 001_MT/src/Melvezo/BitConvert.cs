using System.Runtime.CompilerServices;

namespace Melvezo
{
	/// 32비트 enum과 int 사이를 박싱 없이 비트 그대로 바꾼다.
	public static class BitConvert
	{
		public static int Enum32ToInt<T>(this T value) where T : struct
		{
			return Unsafe.As<T, int>(ref value);
		}

		public static T IntToEnum32<T>(this int value) where T : struct
		{
			return Unsafe.As<int, T>(ref value);
		}
	}
}
