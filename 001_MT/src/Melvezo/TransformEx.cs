using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
	public static class TransformEx
	{
		static List<GameObject> roots = new List<GameObject>();

		// Creates a new root GameObject and returns its transform.
		public static Transform Create(string name)
		{
			return GameObjectEx.Create(name, (Transform)null).transform;
		}

		// Finds a transform with the hierarchy path: "Root/Child/Grandchild".
		public static Transform Find(string path)
		{
			if (path.IsNullOrEmpty())
				return null;
			return Find(path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
		}

		// Finds a transform with the hierarchy path tokens; "." tokens are skipped.
		public static Transform Find(string[] pathTokens)
		{
			if (pathTokens == null || pathTokens.Length == 0)
				return null;

			int first = 0;
			while (first < pathTokens.Length && pathTokens[first] == ".")
				first++;
			if (first == pathTokens.Length)
				return null;

			GameObjectEx.GetRootGameObjects(roots);
			Transform found = null;
			foreach (var root in roots)
			{
				if (root.name == pathTokens[first])
				{
					found = root.transform;
					break;
				}
			}
			roots.Clear();

			for (int i = first + 1; i < pathTokens.Length && found != null; i++)
			{
				if (pathTokens[i] != ".")
					found = found.FindChildByName(pathTokens[i]);
			}
			return found;
		}
	}
}
