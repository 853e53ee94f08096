/*
 * Keeps a stack of the previously active render textures, so nested PushActive/PopActive pairs
 * each restore the earlier target; popping an empty stack sets null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
	// Sets RenderTexture.active and restores the previous one afterwards.
	public static class RenderTextureEx
	{
		static Stack<RenderTexture> actives = new Stack<RenderTexture>();

		public static void PushActive(RenderTexture texture)
		{
			actives.Push(RenderTexture.active);
			RenderTexture.active = texture;
		}

		public static void PopActive()
		{
			RenderTexture.active = actives.Count > 0 ? actives.Pop() : null;
		}
	}
}
