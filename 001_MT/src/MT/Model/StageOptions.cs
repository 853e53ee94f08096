using UnityEngine;

namespace MT.Model {
	/// <summary>
	/// The bool flags are dev toggles and start false. For falling tiles, InitialVeloecity 5,
	/// GravitationalAccel 30 and TerminalVelocity 20 mean a tile reaches top speed after (20 - 5) /
	/// 30 = 0.5 s. The player-action match delays (0.05 and 0.075) are shorter than the plain ones
	/// (0.25 and 0.35), and in each pair the bomb variant is longer. PlaySpeedMultiply scales
	/// playback only, never the timing of server requests. GiftBoxSpawnProbability is a percentage,
	/// so 30 means 30 in 100. Results are skippable only for visible levels strictly below
	/// ResultSkippableLevel, which means 1 to 3 by default if levels start at 1. UsableColorCount
	/// may need matching effect changes when altered.
	/// </summary>
	[Melvezo.DevVariableGroup]
	public static class StageOptions {

		/// <summary>
		/// 스테이지 시작전 준비 다이얼로그X
		/// </summary>
		public static bool NoPrepareDialog;

		/// <summary>
		/// 스와핑시 징검다리 확인X
		/// </summary>
		public static bool FreeSwapMode;

		/// <summary>
		/// 미션 없는 스테이지
		/// #CAREFUL
		/// </summary>
		public static bool NoObjective;

		/// <summary>
		/// 다음 수 추천 디버그
		/// </summary>
		public static bool ShowAdviserDebug;

		/// <summary>
		/// 나비 이팩트 경로 디버그
		/// </summary>
		public static bool ShowButterflyDebug;

		/// <summary>
		/// 매치 결과 디버그
		/// </summary>
		public static bool ShowMatchDebug;

		/// <summary>
		/// 프래그먼트 풀링 X
		/// </summary>
		public static bool NotPoolingFragment;

		/// <summary>
		/// 재도전시 보물 보상
		/// </summary>
		public static int RewardCoinForBasic = 50;

		/// <summary>
		/// 난이도 보상
		/// </summary>
		public static int RewardCoinForDifficult = 100;

		/// <summary>
		/// 결과창 출현 간격
		/// </summary>
		public static float SummaryDisplayTime = 2f;

		/// <summary>
		/// 스테이지 시작 간격
		/// </summary>
		public static float StageStartDelay = 0.5f;

		/// <summary>
		/// 회전 속도 (클수록 빠름)
		/// </summary>
		public static float ScrollSpeed = 8f;

		/// <summary>
		/// 회전 대기시간 (클수록 느림)
		/// </summary>
		public static float ScrollTurnDelay = 0.5f;

		/// <summary>
		/// 스와싱 판정 영역 (값이 작을수록 민감하게 동작한다)
		/// </summary>
		public static float SwipeDistance = 0.25f;

		/// <summary>
		/// 이 시간이상 두 손가락으로 길게 누르면 패턴 높이 표시
		/// </summary>
		public static float LongPressInterval = 0.8f;

		/// <summary>
		/// 매칭 최대 정보 대기 시간 
		/// ☆신중히 사용할것.대기시간이 0.55초 이상 넘어가면 다음 폭탄 타일이 생기기 전에
		/// 기존 폭탄매치가 발동하여 의도와 다른 상황이 만들어질수도 있다.
		/// </summary>
		public static float MatchMaxWaitTime = 0.8f;

		/// <summary>
		/// 매칭 된 타일을 제거하기 위한 최소 실행 대기 시간
		/// </summary>
		public static float MatchExecuteDelay = 0.25f;

		/// <summary>
		/// 폭탄이 포함된 매칭 된 타일을 제거하기 위한 최소 실행 대기 시간
		/// </summary>
		public static float MatchExecuteDelayForBomb = 0.35f;

		/// <summary>
		/// 플레이어가 타일을 드래그 이동시켰을 때 최대 실행 대기 시간
		/// </summary>
		public static float MatchExecuteDelayByPlayerAction = 0.05f;

		/// <summary>
		/// 플레이어가 타일을 드래그 이동시켰을 때 최대 실행 대기 시간 (폭탄이 포함된 경우)
		/// </summary>
		public static float MatchExecuteDelayByPlayerActionForBomb = 0.075f;

		/// <summary>
		/// 게임에서 사용하는 색상 타일 종류의 수 (값에 따라 이펙트를 재조정 해야 할 수 있다.)
		/// </summary>
		public static int UsableColorCount = 5;

		/// <summary>
		/// 타일의 낙하 초기속도
		/// </summary>
		public static float InitialVeloecity = 5;

		/// <summary>
		/// 타일의 낙하 중력가속도
		/// </summary>
		public static float GravitationalAccel = 30;

		/// <summary>
		/// 타일의 낙하 종단속도(최대낙하속도)
		/// </summary>
		public static float TerminalVelocity = 20;

		/// <summary>
		/// 타일 1칸 또는 버블 낙하 하는데 하는데 걸리는 시간 (InitialVeloecity와 GravitationalAccel과 같은시간)
		/// 가속 낙하중에 Push Boost를 만나면 대기시간 이후 초기속도가 낮게 재설정되고 이후 낙하음과 같은 가속도를 유지한다.
		/// </summary>
		public static float DropDelay = 0.07f;

		/// <summary>
		/// 타일 1칸 또는 버블 낙하 하는데 하는데 걸리는 시간 (InitialVeloecity와 GravitationalAccel과 같은시간)
		/// 가속 낙하중에 Push Boost를 만나면 대기시간 이후 초기속도이 최대속도 90%으로 설정되고 낙하음과 같은 가속도를 유지한다.
		/// </summary>
		public static float ReDropDelay = 0.03f;

		/// <summary>
		/// 하나의 스테이지에서 사용할 수 있는 최대 액션 수
		/// </summary>
		public static int MaxActionCount = 20;

		/// <summary>
		/// 같은 스테이지에서 추가 획득할 수 있는 액션의 수
		/// </summary>
		public static int ContinueAddActionCount = 5;

		/// <summary>
		/// AI Adviser 지연시간
		/// </summary>
		public static float AdviseDelay = 3.5f;

		/// <summary>
		/// 스테이지 빌더의 탐색 시도 횟수
		/// </summary>
		public static int StageBuilderRetryLimit = 100;

		/// <summary>
		/// 스테이지 빌더의 셔플 횟수
		/// </summary>
		public static int StageShuffleRetryLimit = 100;

		/// <summary>
		/// 스테이지 시간화 (재생 시간에 이 값이 곱해짐)
		/// 주의: 서버에 요청하는 타이밍에는 영향을 받지 않음.
		/// </summary>
		public static float PlaySpeedMultiply = 1f;

		/// <summary>
		/// 시작 상자(기프트 상자) 스폰 확률 (백분율)
		/// </summary>
		public static int GiftBoxSpawnProbability = 30;

		/// <summary>
		/// 보이는 스테이지 레벨이 이 값보다 낮으면 결과창 스킵 가능
		/// </summary>
		public static int ResultSkippableLevel = 4;

		/// <summary>
		/// 라운드 보너스: 폭탄 (초)
		/// </summary>
		public static float RoundBombWaitTime = 1.5f;

		/// <summary>
		/// 라운드 보너스: 콤보 콤보 (초)
		/// </summary>
		public static float RoundRoundComboWaitTime = 1.5f;

		/// <summary>
		/// 라운드 보너스: 로켓 콤보 (초)
		/// </summary>
		public static float RoundRocketComboWaitTime = 2;

		/// <summary>
		/// 라운드 보너스: 나비 콤보 (초)
		/// </summary>
		public static float RoundButterflyComboWaitTime = 1.2f;
	}
}
