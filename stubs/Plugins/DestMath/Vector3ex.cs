// Stand-in for Dest.Math (Dest): Vector3ex, the vector helper the game calls (Length).
using UnityEngine;

namespace Dest.Math
{
	public static class Vector3ex
	{
		public static float Length(Vector3 vector)
		{
			return vector.magnitude;
		}
	}
}
