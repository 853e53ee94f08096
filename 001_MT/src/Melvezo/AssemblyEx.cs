/*
 * Looks up loaded assemblies by simple name in a given domain or the current one, and lists their
 * names; GetLocationSafe turns the NotSupportedException that Location throws for dynamic
 * assemblies into null.
 */
using System;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;

namespace Melvezo
{
	public static class AssemblyExtMethod
	{
		public static string GetLocationSafe(this Assembly assembly)
		{
			try
			{
				return assembly.Location;
			}
			catch (NotSupportedException)
			{
				return null;
			}
		}
	}
	
	public static class AssemblyEx
	{
		[CanBeNull]
		public static Assembly FindAssembly(AppDomain domain, string assemblyName)
		{
			var assemblies = domain.GetAssemblies();
			for (int i = 0; i < assemblies.Length; i++)
			{
				// Matches the simple name only, so version and culture are ignored and the first
				// match in load order wins.
				if (assemblies[i].GetName().Name == assemblyName)
				{
					return assemblies[i];
				}
			}
			return null;
		}

		[CanBeNull]
		public static Assembly FindAssembly(string assemblyName)
		{
			return FindAssembly(AppDomain.CurrentDomain, assemblyName);
		}

		public static string DumpLoadedAssemblyNames()
		{
			var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
			return loadedAssemblies.Select(a => a.GetName().Name).DumpString(", ");
		}
	}
}
