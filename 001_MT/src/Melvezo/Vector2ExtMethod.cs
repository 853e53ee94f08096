/*
 * Helpers on Vector2. The Override methods edit the by-value copy and return it, leaving the
 * caller's vector unchanged; Approximately compares each axis on its own.
 */
using UnityEngine;

namespace Melvezo
{
	public static class Vector2ExtMethod
	{
		public static Vector2 OverrideX(this Vector2 v, float dstX)
		{
			v.x = dstX;
			return v;
		}

		public static Vector2 OverrideY(this Vector2 v, float dstY)
		{
			v.y = dstY;
			return v;
		}

		public static Vector3 ToVector3XY(this Vector2 v)
		{
			return new Vector3(v.x, v.y, 0f);
		}

		public static float Length(this Vector2 v)
		{
			return v.magnitude;
		}

		public static bool Approximately(this Vector2 v, Vector2 other)
		{
			return Mathf.Approximately(v.x, other.x) && Mathf.Approximately(v.y, other.y);
		}
	}
}
