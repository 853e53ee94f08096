using System;

namespace Melvezo
{
	public static class ArrayExtMethod
	{
		/// 끝에 item을 붙인 새 배열을 돌려준다.
		public static T[] Add<T>(this T[] array, T item)
		{
			var result = new T[array.Length + 1];
			Array.Copy(array, result, array.Length);
			result[array.Length] = item;
			return result;
		}

		public static bool IsNullOrEmpty<T>(this T[] array)
		{
			return array == null || array.Length == 0;
		}

		/// The item at index, or default when index is outside the array (or the array is null).
		public static T SafeAccess<T>(this T[] array, int index)
		{
			return (array != null && 0 <= index && index < array.Length) ? array[index] : default(T);
		}

		/// Lower-case hex digits, two a byte.
		public static string ToHexString(this byte[] bytes)
		{
			return Convert.ToHexString(bytes).ToLowerInvariant();
		}
	}
}
