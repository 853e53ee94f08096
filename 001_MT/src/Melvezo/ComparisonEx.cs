/*
 * Comparison helpers: the int versions return the raw difference, while the float versions and
 * From reduce a value or difference to -1, 0 or +1, with NaN giving 0.
 */
namespace Melvezo
{
	public static class ComparisonEx
	{
		public static int From(float f)
		{
			return f < 0 ? -1 : f > 0 ? +1 : 0;
		}

		public static int Ascending(int l, int r)
		{
			return l - r;
		}

		public static int Descending(int l, int r)
		{
			return r - l;
		}

		public static int Ascending(float l, float r)
		{
			float result = l - r;
			return result < 0 ? -1 : result > 0 ? +1 : 0;
		}

		public static int Descending(float l, float r)
		{
			float result = r - l;
			return result < 0 ? -1 : result > 0 ? +1 : 0;
		}
	}
}
