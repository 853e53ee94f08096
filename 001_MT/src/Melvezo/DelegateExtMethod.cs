using System;

namespace Melvezo
{
	public static class DelegateExtMethod
	{
		/// Calls the action when there is one.
		public static void Fire(this Action action)
		{
			if (action != null)
				action();
		}
	}
}
