/*
 * Float extension that forwards to Unity's Mathf.Approximately for tolerant equality.
 */
using UnityEngine;

namespace Melvezo
{
	public static class FloatExtMethod
	{
		public static bool Approximately(this float a, float b)
		{
			return Mathf.Approximately(a, b);
		}
	}
}
