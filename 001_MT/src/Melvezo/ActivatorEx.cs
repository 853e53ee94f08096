/*
 * Creates instances through Activator, giving null instead of an exception when construction fails
 * or, for the Type overload, when the result is not a T.
 */
using System;
using JetBrains.Annotations;

namespace Melvezo
{
	public static class ActivatorEx
	{
		[CanBeNull]
		public static T Create<T>(Type t) where T : class
		{
			try
			{
				return Activator.CreateInstance(t) as T;
			}
			catch (Exception)
			{
				return null;
			}
		}
		
		[CanBeNull]
		public static T Create<T>() where T : class
		{
			try
			{
				return Activator.CreateInstance<T>();
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
