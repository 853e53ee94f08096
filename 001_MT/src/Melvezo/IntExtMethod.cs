using System.Numerics;

namespace Melvezo
{
	public static class IntExtMethod
	{
		public static bool IsOdd(this int value)
		{
			return (value & 1) != 0;
		}

		/// Zero bits above the highest set bit (32 for 0).
		public static int CountLeadingZeroes(this int value)
		{
			return BitOperations.LeadingZeroCount((uint)value);
		}

		/// The next index in [0, count), back to 0 after the last.
		public static int RotateInc(this int value, int count)
		{
			return (count <= 0) ? 0 : (value + 1) % count;
		}

		/// The previous index in [0, count), back to the last after 0.
		public static int RotateDec(this int value, int count)
		{
			return (count <= 0) ? 0 : ((value - 1) % count + count) % count;
		}
	}
}
