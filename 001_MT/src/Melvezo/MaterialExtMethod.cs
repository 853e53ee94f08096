using UnityEngine;

namespace Melvezo
{
	public static class MaterialExtMethod
	{
		/// Pooled materials go back to their pool, managed ones stay, others are destroyed.
		public static void SafeDespawn(this Material mat)
		{
			MaterialEx.SafeDespawn(mat);
		}
	}
}
