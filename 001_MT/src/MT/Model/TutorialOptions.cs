using UnityEngine;

namespace MT.Model {
	/// <summary>
	/// IsTutorialOn is bound and starts true. Automatic quest-list pop-ups stop interfering at
	/// level 11.
	/// </summary>
	[Melvezo.DevVariableGroup]
	public static class TutorialOptions {

		/// <summary>
		/// 튜토리얼을 진행하는가?
		/// </summary>
		[Melvezo.DevVariableBind]
		public static bool IsTutorialOn = true;

		/// <summary>
		/// 시스템이 자동으로 띄워주는 퀘스트 리스리트 등장의 간섭이 끝나는 레벨
		/// </summary>
		public static int AutoQuestListPopUpLevelUntil = 11;

		/// <summary>
		/// 프로토타입 튜토리얼 터치 유도 클리어 유도 실행시까지의 대기 시간
		/// </summary>
		public static float TouchTutorialWaitSeconds = 0.75f;

	}
}
