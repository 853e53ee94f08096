/*
 * Small static math helpers. They clamp a value, rescale it between ranges, map to and from an
 * exponential curve, interpolate linearly, and count factorials, permutations and combinations on
 * long. Nothing clamps inputs, so callers keep ranges non-empty.
 */
using System.Runtime.CompilerServices;
using System;

namespace Melvezo
{
	/// Number.
	public static class Number
	{
		/// <summary>
		/// Applies min first and max last, so when min exceeds max the result is max: Clamp(0, 15,
		/// 10) gives 10 and Clamp(10, 5, 0) gives 0.
		/// </summary>
		public static int Clamp(int min, int value, int max)
		{
			return Math.Min(Math.Max(min, value), max);
		}
		public static float Clamp(float min, float value, float max)
		{
			return Math.Min(Math.Max(min, value), max);
		}


		///
		/// a:b=c:d이면 b*c/a = d가 된다.
		///
		/// The proportion.
		/// a.
		/// b.
		/// c.
		public static float Proportion(float a, float b, float c)
		{
			// Solves a:b = c:d for d; with a = 2, b = 4, c = 3 it returns 6.
			return b * c / a;
		}


		/// <summary>
		/// Maps t from the range a..b onto targetFrom..targetTo without clamping: a = 0, b = 10, t
		/// = 5 onto 100..200 gives 150, and t = 20 gives 300.
		/// </summary>
		public static float Proportion(float a, float t, float b, float targetFrom, float targetTo)
		{
			return targetFrom + (t - a) * (targetTo - targetFrom) / (b - a);
		}


		public static double Proportion(double a, double t, double b, double c, double d)
		{
			return c + (t - a) * (d - c) / (b - a);
		}


		// 선형 구간의 값을 비선형(자연상수) 구간 사이의 값으로 변환한다.
		public static float LinearToExponential(float min, float max, float linear)
		{
			// linear = 0 gives min, and ExponentialToLinear is the algebraic inverse of this
			// mapping.
			return min + (max - min) / 1.7182817f * ((float)Math.Exp(linear) - 1);
		}


		/// 비선형(지수) 구간의 값을 선형 구간으로 변환한다.
		public static float ExponentialToLinear(float min, float max, float exponential)
		{
			return (float)Math.Log((exponential - min) * 1.7182817f / (max - min) + 1);
		}


		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * t;
		}


		public static long Factorial(long value)
		{
			long result = 1;
			// Values below 2, negatives included, skip the loop and return 1.
			for (long n = 2; n <= value; ++n)
			{
				result *= n;
			}
			return result;
		}


		public static long Permutation(long n, long r)
		{
			long result = 1;


			// Multiplies the r falling terms n, n-1, ..., n-r+1: Permutation(5, 2) is 5 * 4 = 20,
			// and r <= 0 returns 1.
			for (long i = 0; i < r; i++)
			{
				result *= (n - i);
			}


			return result;
		}


		public static long Combination(long n, long r)
		{
			// The integer division is exact because r! divides the falling product: Combination(5,
			// 2) is 20 / 2 = 10.
			return Permutation(n, r) / Factorial(r);
		}
	}
}
