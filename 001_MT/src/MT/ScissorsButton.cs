using UnityEngine;
using UnityEngine.UI;
using Melvezo;

namespace MT
{
	/// <summary>
	/// Scissors item button. Count, infinity, lock and disabled state are read from ItemModule and
	/// StageData in OnSetup, and the message handlers keep them updated.
	/// </summary>
	public class ScissorsButton : ItemButton
	{
		// 가위 사용가능여부 판정 쿼리.
		StageTutorial.ScissorsUsableQuery scissorsUsableQry = new StageTutorial.ScissorsUsableQuery();

		// 가위 취소가능여부 판정 쿼리.
		StageTutorial.ScissorsCancelableQuery scissorsCancelableQry = new StageTutorial.ScissorsCancelableQuery();

		//- 가위 어포던스가 표출될 때 방송되는 메시지.
		//	일정 거리를 스와이핑하여 관련 효과가 보이는 동안 표출되는 어포던스이므로, WidgetRoot에서의 처리가 아니라 메시지 방송으로 처리합니다.
		//	WidgetRoot에서 처리하려면 드래깅 처리가 필요하므로 복잡해집니다.
		public class FocusingCall : Melvezo.MessageBase
		{
		}

		#region 종속성 처리

		[Melvezo.Injection]
		StageData stageData = null;

		[Melvezo.Injection]
		ItemModule itemModule = null;

		#endregion

		//! 조각(Fragment) 잠금 해제 튜토리얼 텍스트.
		protected override string LockedTutorial {
			get {
				// 1st 페르소나인 경우.
				if (stageData.PlayInfo.Partner == Common.PartnerCharacter.Jamie) {
					return Model.I18N.GetText("tutorial_booster5Locked");
				}

				// 2nd 페르소나인 경우.
				else {
					return Model.I18N.GetText("tutorial_jerome_booster5Locked");
				}
			}
		}

		//! (1st 페르소나가 아니어서) 잠긴 상태일 때, 탭했을 때 표출되는 튜토리얼 텍스트.
		protected override string DisabledTutorial => Model.I18N.GetText("tutorial_booster8Locked");

		//! 초기화 처리.
		//! @retval true 초기화 성공.
		//! @retval false 초기화 실패 (조기 종료 등)
		protected override bool OnSetup(RectTransform rootTr)
		{
			// 부모 프로퍼티 초기화.
			if (!base.OnSetup(rootTr)) {
				return false;
			}

			// 가위 개수 조사.
			Count = itemModule.ScissorsCount;

			// 무한 상태 조사.
			IsInfinity = itemModule.IsInfinity(ItemType.Scissors);

			// 잠금 상태 조사.
			IsLocked = !ItemModule.IsUnlocked(stageData.PlayInfo, ItemType.Scissors);

			// 비활성화 상태.
			IsDisabled = (stageData.PlayInfo.Partner != Common.PartnerCharacter.Jamie || IsLocked);

			// 가려진 상태 false 처리.
			IsMasked = false;

			// 처리 성공.
			BuyRequest = new ItemModule.ScissorsBuyRequest();
			// BuyRequest is only assigned after base setup succeeds. An early return above leaves
			// it unset.
			return true;
		}

		//! 아이템 취소가능 여부.
		//! @note 가위 사용상태에서 하나도 추가 선택하지 않은 상태여야 합니다.
		protected override bool IsCancelable()
		{
			// The query must succeed before IsCancelable is read. A failed query means the button
			// is not cancelable.
			return scissorsCancelableQry.Query(null) && scissorsCancelableQry.IsCancelable;
		}

		//! 가위 사용 가능 여부.
		protected override bool IsUsable()
		{
			// The IsUsable flag counts only when the query itself returns true.
			return scissorsUsableQry.Query(null) && scissorsUsableQry.IsUsable;
		}

		#region 메시지 처리부.

		//! 포커싱 시작 메시지.
		[Melvezo.Handler]
		void Handler(Focusing.FocusingBegin msg)
		{
			// 포커싱 진행 상태여야 합니다.
			if (msg.IsHideScissorsButton && !IsMasked) {
				IsMasked = true;
			}
		}

		//! 아이템 인벤토리 상태 변경 메시지.
		[Melvezo.Handler]
		void Handler(ItemModule.StateUpdated msg)
		{
			//! 변경된 상태 그대로 갱신.
			Count = itemModule.ScissorsCount;
		}

		#region 어포던스 처리 방송 핸들러.

		//! 어포던스 표출 개시.
		[Melvezo.Handler]
		void Handler(StageTutorial.DrawArrowBegin msg)
		{
			// 대상에 설정되어 있지 않았으면 무시.
			if (!msg.ScissorsButton) {
				return;
			}

			// 화살표의 표시 상태 설정.
			ShowArrow = true;
		}

		//! 어포던스 표출 종료.
		[Melvezo.Handler]
		void Handler(StageTutorial.DrawArrowEnd msg)
		{
			// 표출되고 있었다면 표출 종료.
			if (ShowArrow) {
				ShowArrow = false;
			}
		}

		/// <summary>
		/// Focus is applied only while the button is unlocked and not masked. Once FocusingBegin
		/// has masked it, later calls do not focus it.
		/// </summary>
		[Melvezo.Handler]
		void Handler(FocusingCall msg) {
			if (!IsLocked && !IsMasked) { 
				IsFocusing = true;
			}
		}
		#endregion

		#endregion

	}
}
