using System;
using JetBrains.Annotations;

namespace Melvezo
{
	/// <summary>
	/// The field gets an instance of the prefab at PrefabName ("Path/Name" or "Path/Name#Id" for one more
	/// instance) placed under ParentPath; ChildPath picks a child of the instance.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	[MeansImplicitUse(ImplicitUseKindFlags.Assign)]
	public class PrefabAttribute : Attribute
	{
		public bool UsePool;
		public string PrefabName;
		public string ParentPath;
		public string InstanceName;
		public string ChildPath;
		public bool DoNotInitializeTransform;

		public PrefabAttribute(string prefabName, string parentPath = null, string instanceName = null)
		{
			PrefabName = prefabName;
			ParentPath = parentPath;
			InstanceName = instanceName;
		}
	}
}
