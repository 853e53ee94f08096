using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
	public static class AnimatorExtMethod
	{
		private static Dictionary<RuntimeAnimatorController, Dictionary<int, string>> hashNames = new Dictionary<RuntimeAnimatorController, Dictionary<int, string>>();

		/// The name (of a clip of the animator's controller) whose hash is hash; the number itself when none matches.
		public static string GetHashName(this Animator animator, int hash)
		{
			var controller = animator.runtimeAnimatorController;
			if (controller == null)
				return hash.ToString();

			Dictionary<int, string> names;
			if (!hashNames.TryGetValue(controller, out names))
			{
				names = new Dictionary<int, string>();
				foreach (var clip in controller.animationClips)
					names[Animator.StringToHash(clip.name)] = clip.name;
				hashNames.Add(controller, names);
			}

			string name;
			return names.TryGetValue(hash, out name) ? name : hash.ToString();
		}
	}
}
