namespace Melvezo
{
	// Modules of lower priority are updated first.
	public enum ModulePriority
	{
		Early = -1000,
		Default = 0,
	}
}
