using UnityEngine;

namespace MT.Model {
	/// <summary>
	/// Both butterfly flags start false, so all path shapes are allowed until one is switched on.
	/// </summary>
	[Melvezo.DevVariableGroup]
	public static class PowerUpOptions {
		
		/// <summary>
		/// 나비의 항로가 정원원 일 수 없음
		/// </summary>
		public static bool NoCircularButterfly;

		/// <summary>
		/// 나비의 항로가 S자 포물선 일 수 없음
		/// </summary>
		public static bool OnlySCurvedButterfly;

		/// <summary>
		/// 폭탄기가 타일 위를 비행하는 속도
		/// </summary>
		public static float PlaneSpeed = 12.0f;
		
		/// <summary>
		/// 비스듬히 내려가는 비행기 기수 각도
		/// </summary>
		public static float PlaneAngleSpeed = 3f;

		/// <summary>
		/// 폭탄이 발사되며 첫 폭탄기가 등장하기까지의 시간
		/// </summary>
		public static float PlaneSpawnDelay = 0.4f;

	}
}
