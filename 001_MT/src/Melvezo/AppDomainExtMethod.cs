/*
 * Reports whether any loaded assembly's full name contains the given text as a case-sensitive
 * substring.
 */
using System;

namespace Melvezo
{
	public static class AppDomainExtMethod
	{
		public static bool IsLoaded(this AppDomain domain, string filename)
		{
			var asmList = domain.GetAssemblies();
			foreach (var asm in asmList)
			{
				if (asm.FullName.IndexOf(filename) != -1)
				{
					return true;
				}
			}
			return false;
		}		
	}
}
