/*
 * Returns a copy of a Color with only alpha replaced.
 */
using UnityEngine;

namespace Melvezo {
	// Color's extension method
	public static class ColorExtMethod {
		public static Color OverrideAlpha( this Color color, float alpha ) {
			color.a = alpha;
			return color;
		}
	}
}
