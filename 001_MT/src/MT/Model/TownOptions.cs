using UnityEngine;

namespace MT.Model {
	[Melvezo.DevVariableGroup]
	public static class TownOptions {

		/// <summary>
		/// 그룹 메뉴 이미지 슬라이딩 시간
		/// </summary>
		public static float GroupMenuSwapTime = 5.0f;

		/// <summary>
		/// This bound dev toggle has no initializer, so it starts false.
		/// </summary>
		[Melvezo.DevVariableBind]
		public static bool FacebookSuggestTest;

		/// <summary>
		/// 페이스북 친구를 보여주는 최소 레벨
		/// </summary>
		public static int FacebookSuggestMinLevel = 5;
	}
}
