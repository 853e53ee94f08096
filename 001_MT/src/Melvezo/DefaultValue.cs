/*
 * Assigns default values to one to three out parameters in a single call. The generic-class
 * version also returns default(TRet), so an early exit can be written as return
 * DefaultValue<bool>.Set(out a, out b);.
 */
namespace Melvezo
{
	public class DefaultValue
	{
		public static void Set<T1>(out T1 arg1)
		{
			arg1 = default (T1);
		}

		public static void Set<T1, T2>(out T1 arg1, out T2 arg2)
		{
			arg1 = default (T1);
			arg2 = default (T2);
		}

		public static void Set<T1, T2, T3>(out T1 arg1, out T2 arg2, out T3 arg3)
		{
			arg1 = default (T1);
			arg2 = default (T2);
			arg3 = default (T3);
		}
	}

	public class DefaultValue<TRet>
	{
		public static TRet Set<T1>(out T1 arg1)
		{
			arg1 = default (T1);
			return default (TRet);
		}

		public static TRet Set<T1, T2>(out T1 arg1, out T2 arg2)
		{
			arg1 = default (T1);
			arg2 = default (T2);
			return default (TRet);
		}

		public static TRet Set<T1, T2, T3>(out T1 arg1, out T2 arg2, out T3 arg3)
		{
			arg1 = default (T1);
			arg2 = default (T2);
			arg3 = default (T3);
			return default (TRet);
		}
	}
}
