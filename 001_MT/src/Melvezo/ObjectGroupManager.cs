/*
 * Keeps one ModuleGroup per name: Define returns the stored group for a known name and creates and
 * stores one otherwise. Initialize and Cleanup both empty the map.
 */
using System.Collections.Generic;

namespace Melvezo
{
	// The module groups defined by the bootstrap (ModuleGroup.Define), by name.
	public class ObjectGroupManager
	{
		private Dictionary<string, ModuleGroup> groups = new Dictionary<string, ModuleGroup>();

		public void Initialize()
		{
			groups.Clear();
		}

		public void Cleanup()
		{
			groups.Clear();
		}

		public ModuleGroup Define(string name)
		{
			ModuleGroup group;
			if (!groups.TryGetValue(name, out group))
			{
				group = new ModuleGroup(name);
				groups.Add(name, group);
			}
			return group;
		}
	}
}
