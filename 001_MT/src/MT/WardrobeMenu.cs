/*
 * A town menu button that slides between anchored Y positions 20 (shown) and -140 (hidden). On
 * click it plays a sound, reports selection, ends the tutorial hint and starts character selection
 * on "jamie". The new mark is refreshed from WardrobeModule on UpdateCall and before the show
 * animation.
 */
using Melvezo;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MT.Common;
using DG.Tweening;

namespace MT
{
	public class WardrobeMenu : MenuEntity
	{
		[SceneObject("UIRoot/TownMenuCanvas/Wardrobe")]
		public override RectTransform RectTr { get; protected set; }
		[SceneObject("UIRoot/TownMenuCanvas/Wardrobe")]
		public override Button Button { get; protected set; }
		[SceneObject("UIRoot/TownMenuCanvas/Wardrobe/NewMark")]
		RectTransform newMark;
		public override MenuType MenuType => MenuType.Wardrobe;
		//----------------------------------------------------------------

		[Injection]
		CharacterViewModule characterViewModule;

		[Injection]
		WardrobeModule wardrobeModule;

		/// <summary>
		/// Passed as the dispatch filter only while the new mark is visible, so listeners can tell
		/// a shortcut opened the selection.
		/// </summary>
		public const string CHECK_SHORTCUT_FILTER = "WardrobeMenu";

		//----------------------------------------------------------------
		[Handler("TownMenuCanvas/Wardrobe", ChoreScheme.Single)]
		IEnumerator Handler(InputAssistant.Clicked msg)
		{
			// Clicks are ignored while the menu is hidden.
			if (!IsVisible) yield break;

			SoundModule.PlaySound("ButtonClick");
			SelectedMsg.Dispatch();

			//튜토리얼 힌트 삭제
			new MT.TownTutorial.TutorialEndCall().Dispatch();

			var target = characterViewModule.FindCharacter("jamie");
			// If "jamie" is not found, the click ends after the sound, the selection message and
			// the tutorial message.
			if (target != null) {
				var msgCall = new TownCanvasController.CharacterSelectionStarted();
				msgCall.TargetCharacter = target;
				msgCall.Dispatch(newMark.GetActiveSelf() ? CHECK_SHORTCUT_FILTER : null);

				yield return WaitFor.GameSeconds(0.5f);
			}
		}

		[Handler]
		void Handler(UpdateCall call)
		{
			UpdateVisual();
		}

		//----------------------------------------------------------------
		protected override void Show()
		{
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(20f);
		}
		
		protected override void Hide()
		{
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(-140f);
		}

		protected override IEnumerator ShowAnimation()
		{
			// The mark is refreshed before sliding in, so the button appears with the current
			// unseen-costume state.
			UpdateVisual();

			var from = RectTr.anchoredPosition.OverrideY(-140f);
			var to = RectTr.anchoredPosition.OverrideY(20f);

			var interval = 0.3f;

			var tracker = TimeTracker.Create(interval, ClockType.UnityFrameTime);

			while (!tracker.IsIntervalOver)
			{
				// BackOut overshoots past 1, so LerpUnclamped lets the button move above 20
				// briefly before settling.
				var progress = Easing.BackOut(tracker.IntervalRate01);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, progress);
				yield return WaitFor.Update();
			}

			// Snaps to the exact end position after the final frame.
			RectTr.anchoredPosition = to;
		}

		protected override IEnumerator HideAnimation()
		{
			var from = RectTr.anchoredPosition.OverrideY(20f);
			var to = RectTr.anchoredPosition.OverrideY(-140f);

			var interval = 0.15f;

			var tracker = TimeTracker.Create(interval, ClockType.UnityFrameTime);
			while (!tracker.IsIntervalOver)
			{
				// Hiding uses a straight 0.15-second slide with no overshoot.
				var progress = Easing.Linear(tracker.IntervalRate01);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, progress);
				yield return WaitFor.Update();
			}

			RectTr.anchoredPosition = to;
		}

		//----------------------------------------------------------------
		void UpdateVisual()
		{
			newMark.SetActive(wardrobeModule.HasAnyUnseenCostume());
		}

		public class UpdateCall : MessageBase { }
	}
}
