/*
 * Helpers on Vector3: OverrideX/Y return a changed copy, ToVector2XY drops z, and Length is the
 * magnitude.
 */
using UnityEngine;

namespace Melvezo
{
	public static class Vector3ExtMethod
	{
		public static Vector3 OverrideX(this Vector3 v, float dstX)
		{
			v.x = dstX;
			return v;
		}

		public static Vector3 OverrideY(this Vector3 v, float dstY)
		{
			v.y = dstY;
			return v;
		}

		public static Vector2 ToVector2XY(this Vector3 v)
		{
			return new Vector2(v.x, v.y);
		}

		public static float Length(this Vector3 v)
		{
			return v.magnitude;
		}
	}
}
