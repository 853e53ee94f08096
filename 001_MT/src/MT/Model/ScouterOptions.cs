using UnityEngine;

namespace MT.Model {
	/// <summary>
	/// TimeMultifly scales all time by 100. With FrameLimit at 9999, states are compared only every
	/// 9999 frames.
	/// </summary>
	[Melvezo.DevVariableGroup]
	public static class ScouterOptions {
		/// <summary>
		/// 전체 시간 배율
		/// </summary>
		public static float TimeMultifly = 100;

		/// <summary>
		/// 몇 프레임 간격으로 현재 상태 비교를 할 것인가
		/// </summary>
		public static int FrameLimit = 9999;

		/// <summary>
		/// 자동 플레이의 로그를 출력한다.
		/// </summary>
		public static bool AutoPlayLogging = false;

		/// <summary>
		/// 자동 플레이 사용 여부
		/// </summary>
		[Melvezo.DevVariableBind]
		public static bool EnableAutoPlay;
	}
}
