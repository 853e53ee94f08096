using System;
using JetBrains.Annotations;

namespace Melvezo
{
	/// <summary>
	/// The field gets the scene GameObject (or its component) at the hierarchy path: "UIRoot/Canvas/Button".
	/// A path starting with "." is local to the component being injected: "./Cursor/Image".
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	[MeansImplicitUse(ImplicitUseKindFlags.Assign)]
	public class SceneObjectAttribute : Attribute
	{
		public string Path;
		public string[] PathTokens;
		public bool IsLocalPath;

		public SceneObjectAttribute(string path)
		{
			Path = path;
			PathTokens = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			IsLocalPath = path.StartsWith(".");
		}
	}
}
