/*
 * Picks a developer name from editor settings, build config or a host name, then uses it to load
 * per-developer modules and to run an editor scratch method. RegisterDevModule and
 * ExecuteScratchCode both build a type name by adding a suffix to the result of
 * InferDeveloperName, and skip or log when no such type exists.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Melvezo;

namespace Melvezo {

public class PersonalDev
{
	public static void RegisterDevModule()
	{
		// Register dev module.
		var developName = InferDeveloperName();

		// A null or empty name gives plain "DevModule", since string concatenation treats null as
		// empty.
		var devModuleName = developName + "DevModule";
		var devModule = GameSystem.AssemblyCatalog.Create<IModule>(devModuleName);
		if ( devModule != null )
			GameSystem.RegisterModule(devModule, ModulePriority.Default);

		// Register runtime dev module.
		if ( GameSystem.RuntimeAssembly.IsInitialized )
		{
			// The runtime catalog is searched only once RuntimeAssembly is initialized.
			var runtimeDevModuleName = developName + "RuntimeDevModule";
			devModule = GameSystem.RuntimeAssembly.Catalog.Create<IModule>(runtimeDevModuleName);
			if ( devModule != null )
				GameSystem.RegisterModule(devModule, ModulePriority.Default);
		}
	}

	public static bool IsModeFor(string name)
	{
		return InferDeveloperName() == name;
	}

	public static string InferDeveloperName()
	{
		if ( Application.isEditor )
		{
			var developName = EditorOnlyVariables.DevelopName;
			if ( !developName.IsNullOrEmpty() )
				return developName;
			else
				return ExtractUserNameFromHostName(SystemInfo.deviceName);
		}
		else
		{
			var developName = GameSystem.Config["BuildDeveloperName"];
			if ( !developName.IsNullOrEmpty() )
				return developName;
			else
			{
				var buildHost = GameSystem.Config["BuildHost"];
				if ( !buildHost.IsNullOrEmpty() )
					developName = ExtractUserNameFromHostName(buildHost);
				// When both config values are empty, the empty or null BuildDeveloperName value is
				// returned.
				return developName;
			}
		}
	}

	public static string ExtractUserNameFromHostName(string hostName)
	{
		// Takes the first run of letters, digits and underscores: "my-pc.local" gives "my", then
		// "My". A one-character result such as "a" gives an empty string, and input with no match
		// is used whole.
		var extractor = new Regex(@"[a-zA-Z0-9_]+");
		var match = extractor.Match(hostName);
		if ( match.Success )
			hostName = match.Value;
		if ( hostName.Length < 2 )
			return string.Empty;
		return Char.ToUpper(hostName[0]) + hostName.ToLower().Substring(1);
	}

	public static void ExecuteScratchCode()
	{
		// Build menu's name.
		var developName = InferDeveloperName();

		var menuName = developName + "Menu";
		// With throwOnError false, Assembly.GetType returns null instead of throwing. The name has
		// no namespace, so only a type in the global namespace is found.
		var menuType = UnityAssembly.EditorScript.GetType(menuName, false);
		if ( menuType == null )
		{
			Debug.LogError($"PersonalDev.ExecuteScratchCode(): No such class: {menuName}");
			return;
		}

		var scratchMethod = menuType.GetMethod("ScratchCode");
		if ( scratchMethod == null )
		{
			Debug.LogError("PersonalDev.ExecuteScratchCode(): Can't find the ScratchCode() method.");
			return;
		}

		// With a null target and no arguments, ScratchCode must be a public static method without
		// parameters.
		scratchMethod.Invoke(null, null);
	}
}

} // namespace Melvezo
