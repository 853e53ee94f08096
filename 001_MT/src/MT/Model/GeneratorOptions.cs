using UnityEngine;

namespace MT.Model {
	/// <summary>
	/// These are timer maxima. The global and local icecream timers are tuned independently.
	/// </summary>
	[Melvezo.DevVariableGroup]
	public static class GeneratorOptions {
	
		/// <summary>
		/// 전역 타이머 최대 시간
		/// </summary>
		public static float IcecreamGlobalSpawnCoolTime = 6f;

		/// <summary>
		/// 로컬 타이머 최대 시간
		/// </summary>
		public static float IcecreamLocalSpawnCoolTime = 10f;

		/// <summary>
		/// 전역 타이머 최대 시간
		/// </summary>
		public static float IcecreamGlobalVentCoolTime = 3f;
	}
}
