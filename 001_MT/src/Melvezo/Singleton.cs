/*
 * One shared T per type argument, created with new T() when this class is initialized.
 */
using System;

namespace Melvezo
{
	public class Singleton<T> where T : new()
	{
		public static T Single = new T();
	}
}
