// Stand-in for Dest.Math (Dest): Util, the list helper the game calls (Shuffle in place, drawing from UnityEngine.Random).
using System.Collections.Generic;

namespace Dest.Math
{
	public static class Util
	{
		public static void Shuffle<T>(IList<T> list)
		{
			for (var i = list.Count - 1; i > 0; --i)
			{
				var j = UnityEngine.Random.Range(0, i + 1);
				var swap = list[i];
				list[i] = list[j];
				list[j] = swap;
			}
		}
	}
}
