/*
 * Runs the eraser item button in a stage. On setup it reads the eraser count, the infinity flag
 * and the unlock state from the injected item module and stage data, and it sets an eraser buy
 * request. Each check for use or cancel asks a tutorial query object. Message handlers keep the
 * count current on item-state updates and mask the button when a focusing step asks to hide it.
 * They also show and clear a tutorial arrow, and they turn focusing on only while the button is
 * unlocked and unmasked.
 */
using Melvezo;
using static MT.Focusing;
using UnityEngine;
using MT.Common;
using MT.Model;

namespace MT
{
	using EraserUsableQuery = StageTutorial.EraserUsableQuery;
	using EraserCancelableQuery = StageTutorial.EraserCancelableQuery;

	//====================================================
	/// <summary>지우개 버튼</summary>
	//----------------------------------------------------
	public class EraserButton : ItemButton
	{
		[Injection] StageData stageData;
		[Injection] ItemModule itemModule;

		public EraserButton()
		{
		}

		/// <summary>
		/// The tutorial text key depends on whether the stage's partner value is zero. The locked
		/// and disabled texts use the same key.
		/// </summary>
		protected override string LockedTutorial { get { return I18N.GetText((int)stageData.PlayInfo.Partner == 0 ? "tutorial_booster1Locked" : "tutorial_jerome_booster1Locked"); } }
		protected override string DisabledTutorial { get { return I18N.GetText((int)stageData.PlayInfo.Partner == 0 ? "tutorial_booster1Locked" : "tutorial_jerome_booster1Locked"); } }

		EraserUsableQuery eraserUsableQry = new EraserUsableQuery();
		EraserCancelableQuery eraserCancelableQry = new EraserCancelableQuery();

		protected override bool OnSetup(RectTransform rootTr)
		{
			if (!base.OnSetup(rootTr)) { return false; }

			Count = itemModule.EraserCount;
			IsInfinity = itemModule.IsInfinity(ItemType.Eraser);
			IsLocked = !ItemModule.IsUnlocked(stageData.PlayInfo, ItemType.Eraser);
			// Disabled mirrors the lock state, so an unlocked eraser starts enabled.
			IsDisabled = IsLocked;
			IsMasked = false;

			BuyRequest = new ItemModule.EraserBuyRequest();
			return true;
		}

		protected override bool IsCancelable()
		{
			// The query must succeed before its flag is read. A failed query counts as not
			// cancelable, and IsUsable below follows the same rule.
			return eraserCancelableQry.Query(null) && eraserCancelableQry.IsCancelable;
		}

		protected override bool IsUsable()
		{
			return eraserUsableQry.Query(null) && eraserUsableQry.IsUsable;
		}

		[Handler]
		void Handler(FocusingBegin msg)
		{
			// 지우개 버튼을 숨기는 멤버가 있다면.
			if (msg.IsHideEraserButton && !IsMasked) { IsMasked = true; }
		}

		[Handler]
		void Handler(ItemModule.StateUpdated msg)
		{
			Count = itemModule.EraserCount;
		}

		[Handler]
		void Handler(StageTutorial.DrawArrowBegin msg)
		{
			if (msg.EraserButton) { ShowArrow = true; }
		}

		[Handler]
		void Handler(StageTutorial.DrawArrowEnd msg)
		{
			if (ShowArrow) { ShowArrow = false; }
		}

		[Handler]
		void Handler(FocusingCall msg)
		{
			if (!IsLocked && !IsMasked) { IsFocusing = true; }
		}

		public class FocusingCall : MessageBase { }
	}
}
