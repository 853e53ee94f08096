/*
 * Converts values between types with a compiled, overflow-checked conversion expression. One
 * delegate per source and target type pair is built and kept in a generic static class.
 */
using System;
using System.Linq.Expressions;

namespace Melvezo
{
	// http://stackoverflow.com/questions/2661913/bypass-the-cast-using-in-net-with-primitive-types-implicit-conversion
	public class ValueCastTo
	{
		protected static class Cache<TFrom, TTo>
		{
			private static Func<TFrom, TTo> Get()
			{
				var param      = Expression.Parameter(typeof(TFrom), "from");
				var convert    = Expression.ConvertChecked(param, typeof(TTo));
				var expr       = Expression.Lambda<Func<TFrom, TTo>>( convert, param );
				var func       = expr.Compile();
				return func;
			}

			public static readonly Func<TFrom, TTo> Caster = Get();
		}
	}

	public class ValueCastTo<TTo> : ValueCastTo
	{
		/// <summary>
		/// For example, From(300) into byte throws OverflowException instead of wrapping to 44.
		/// </summary>
		public static TTo From<TFrom>(TFrom from)
		{
			var func = Cache<TFrom, TTo>.Caster;
			var ret = func(from);
			return ret;
		}
	}
}
