using UnityEngine;

namespace MT.Model {
	/// <summary>
	/// ControlStartTurnMin and ControlStartTurnMax form a turn range (3 to 5 by default).
	/// AssistProgress and AllowDifficultyLevelProgressWhenGiveUp are fractions of progress, so 0.25
	/// means assist applies once a quarter of the stage is done.
	/// </summary>
	[Melvezo.DevVariableGroup]
	public static class DifficultyOptions {

		/// <summary>
		/// 스테이지 난이도 값
		/// </summary>
		public static Difficulty Tier;

		/// <summary>
		/// 기본 어드바이저 난이도 값 (130)
		/// </summary>
		public static int DefaultLevel = 130;

		/// <summary>
		/// 어드바이스 수단이 확률 적용 시작 턴 수(최소값)
		/// </summary>
		public static int ControlStartTurnMin = 3;

		/// <summary>
		/// 어드바이스 수단이 확률 적용 시작 턴 수(최대값)
		/// </summary>
		public static int ControlStartTurnMax = 5;

		/// <summary>
		/// 어드바이스 수단이 0%에서 100%에 도달하는 목표 지점
		/// </summary>
		public static float ControlCutByProgress = 1;

		/// <summary>
		/// 스테이지 시작시 길드보스보상/결과창 콤보 스테이지 는 DifficultyLevelDelta가 아닌 DifficultyLevelDeltaBoost로 계산한다.
		/// </summary>
		public static int DifficultyLevelDeltaBoost = 20;

		/// <summary>
		/// 난이도에 기록될 난이도 지표 증가량 (새로운 게임 시작시)
		/// </summary>
		public static int DifficultyLevelDeltaBoost2 = 40;

		/// <summary>
		/// 난이도에 기록될 난이도 지표 증가량 (보너스 스테이지 클리어시)
		/// </summary>
		public static int DifficultyLevelDelta = 2;

		/// <summary>
		/// 난이도에 기록될 난이도 지표 증가량 (레벨이 높은 에세시 실패했을 경우)
		/// </summary>
		public static int DifficultyLevelDeltaOnDifficultLevel = 1;

		/// <summary>
		/// 플레이어의 스테이지 실패 횟수가 이보다 낮으면 도우미 기능을 발동하지 않음.
		/// 현재 플레이가 시작된 시점에서 클리어에 실패한 횟수로만 집계되며 클리어에 실패할시
		/// 1.5틱 후 도우미 UISlot이 등장한다.
		/// </summary>
		public static float AssistCheck = 0.5f;

		/// <summary>
		/// 도우미 기능이 적용되는 최소 게임 진척도
		/// </summary>
		public static float AssistProgress = 0.25f;

		/// <summary>
		/// 도우미 기능이 적용되었을 때 차감되는 어드바이저 난이도 티어 수
		/// </summary>
		public static int AssistTierStep = 1;

        /// <summary>
        /// 스테이지 포기시, 해당 진행도(최대 진행도 기준) 까지는 난이도 +1 이 함께 적용 된다.
        /// </summary>
        public static float AllowDifficultyLevelProgressWhenGiveUp = 0.75f;
    }
}
