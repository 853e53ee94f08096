using System;
using JetBrains.Annotations;

namespace Melvezo
{
	/// <summary>
	/// The field gets a new GameObject (or a component added to it) named Name under ParentPath;
	/// it is destroyed when its owner is unregistered.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	[MeansImplicitUse(ImplicitUseKindFlags.Assign)]
	public class GameObjectAttribute : Attribute
	{
		public string ParentPath;
		public string[] ParentPathTokens;
		public string Name;

		public GameObjectAttribute(string parentPath, string name)
		{
			ParentPath = parentPath;
			ParentPathTokens = parentPath == null ? null : parentPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			Name = name;
		}
	}
}
