using System;

namespace Melvezo
{
	// [Prefab] whose instance is spawned from and despawned to the PrefabPool.
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class PrefabPoolAttribute : PrefabAttribute
	{
		public PrefabPoolAttribute(string prefabName, string parentPath = null, string instanceName = null)
			: base(prefabName, parentPath, instanceName)
		{
			UsePool = true;
		}
	}
}
