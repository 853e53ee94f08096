namespace Melvezo
{
	/// <summary>
	/// A named group of modules: ModuleGroup.Define("Town").TopOf(service).HasExclusiveTag("GameModeGroup").
	/// A group sits on top of its Parent; of the groups sharing an exclusive tag only one is active.
	/// </summary>
	public class ModuleGroup
	{
		public readonly string Name;
		public ModuleGroup Parent;
		public string ExclusiveTag;

		public ModuleGroup(string name)
		{
			Name = name;
		}

		public static ModuleGroup Define(string name)
		{
			return GameSystem.GroupManager.Define(name);
		}

		public ModuleGroup TopOf(ModuleGroup parent)
		{
			Parent = parent;
			return this;
		}

		public ModuleGroup HasExclusiveTag(string tag)
		{
			ExclusiveTag = tag;
			return this;
		}
	}
}
