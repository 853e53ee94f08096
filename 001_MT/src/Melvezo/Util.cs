/*
 * Generic helpers: swap two variables by reference, and return a value's compile-time type (object
 * for a string held in an object).
 */
using System;

namespace Melvezo
{
	public class Util
	{
		public static void Swap<T>(ref T lhs, ref T rhs)
		{
			T tmp = lhs;
			lhs = rhs;
			rhs = tmp;
		}
		
		public static Type GetVariableType<T>(T v)
		{
			return typeof(T);
		}
	}
}
