/*
 * Records modules registered with GameSystem at default priority, either as instances or by name,
 * so that UnregisterAll can remove each one in reverse order. A name is recorded only when
 * GameSystem returns a module for it. Both lists are cleared after unregistering.
 */
using System.Collections.Generic;

namespace Melvezo
{
	public class ModuleSet
	{
		public List<IModule> Modules = new List<IModule>();
		public List<string> ModuleNames = new List<string>();


		public ModuleSet()
		{
		}

		// For nested reference.
		public void Register(IModule module)
		{
			Modules.Add(module);
			GameSystem.RegisterModule(module, ModulePriority.Default);
		}

		public IModule Register(string moduleName)
		{
			IModule module = GameSystem.DynamicRegisterModule(moduleName, ModulePriority.Default);
			if (module != null)
				ModuleNames.Add(moduleName);
			return module;
		}

		public void UnregisterAll()
		{
			for (int i = Modules.Count - 1; 0 <= i; i--)
				GameSystem.UnregisterModule(Modules[i]);
			Modules.Clear();

			for (int i = ModuleNames.Count - 1; 0 <= i; i--)
				GameSystem.DynamicUnregisterModule(ModuleNames[i]);
			ModuleNames.Clear();
		}
	}
}
