/*
 * Compares TSource values by a projected part: two non-null values are equal when the selector's
 * results are equal under the given comparer, or EqualityComparer<TPart>.Default when none is
 * given. The static Create overloads only build that comparer, letting the compiler infer the type
 * arguments from the selector, from a hint value, or with TSource fixed by the class.
 */
using System;
using System.Collections.Generic;


namespace Melvezo
{
	public static class PartEqualityComparer
	{
		public static PartEqualityComparer<TSource, TPart> Create<TSource, TPart>(Func<TSource, TPart> func)
		{
			return new PartEqualityComparer<TSource, TPart>(func);
		}


		/// <summary>
		/// Only the type of hint matters: it lets the compiler infer TSource, for example for
		/// anonymous types.
		/// </summary>
		public static PartEqualityComparer<TSource, TPart> Create<TSource, TPart>(TSource hint, Func<TSource, TPart> func)
		{
			return new PartEqualityComparer<TSource, TPart>(func);
		}
	}


	public static class PartEqualityComparer<TSource>
	{
		public static PartEqualityComparer<TSource, TPart> Create<TPart>(Func<TSource, TPart> func)
		{
			return new PartEqualityComparer<TSource, TPart>(func);
		}
	}


	public class PartEqualityComparer<TSource, TPart> : IEqualityComparer<TSource>
	{
		private readonly Func<TSource, TPart> func;
		private readonly IEqualityComparer<TPart> comparer;


		public PartEqualityComparer(Func<TSource, TPart> func_, IEqualityComparer<TPart> comparer_ = null)
		{
			if (func_ == null)
			{
				throw new ArgumentNullException("func_");
			}


			comparer = (comparer_ ?? EqualityComparer<TPart>.Default);
			func = func_;
		}


		public bool Equals(TSource l, TSource r)
		{
			// Two nulls are equal and one null is unequal, so the selector is not called with
			// null; for a value-type TSource these checks are always false.
			if (l == null && r == null)
			{
				return true;
			}


			if (l == null || r == null)
			{
				return false;
			}


			return comparer.Equals(func(l), func(r));
		}


		public int GetHashCode(TSource source)
		{
			// Unlike Equals, a null source throws ArgumentNullException here instead of being
			// hashed.
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}


			return comparer.GetHashCode(func(source));
		}
	}
}
