/*
 * HUD element showing the coin amount. In track mode it follows the synced coin value, and
 * otherwise it shows a caller-supplied value; it refreshes only on coin inventory updates. A click
 * opens the coin purchase flow unless the element is hidden or the tutorial is running. Show and
 * hide animate Y, while SetPositionX restarts a managed chore that animates X. OnCleanup restores
 * the X position recorded in OnSetup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;

namespace MT
{
	public class CoinStatus : StatusEntity
	{
		/// <summary>
		/// Destination for MoveAnimation; SetPositionX compares new requests against it.
		/// </summary>
		float targetPositionX;
		float originalPositionX;

		[SceneObject("UIRoot/PlayerStatusCanvas/CoinStatus")]
		public override RectTransform RectTr { get; protected set; }
		[SceneObject("UIRoot/PlayerStatusCanvas/CoinStatus")]
		public override Button Button { get; protected set; }
		[SceneObject("UIRoot/PlayerStatusCanvas/CoinStatus/Text")]
		Text coinText = null;
		[SceneObject("UIRoot/PlayerStatusCanvas/CoinStatus/Image")]
		Image coinImageTr = null;

		[Managed] Chore moveAnimationChore = null;

		public override StatusType StatusType { get { return StatusType.Coin; } }

		public bool IsTrackMode { get; private set; }
		public int CoinValue { get; private set; }

		protected override bool OnSetup()
		{
			SetTrackMode(true);
			// Recorded before any move so that OnCleanup can return to it.
			originalPositionX = RectTr.anchoredPosition.x;
			moveAnimationChore = Chore.Create(MoveAnimation);
			return base.OnSetup();
		}
		protected override void OnCleanup()
		{
			// Puts X back in case SetPositionX left the element shifted.
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(originalPositionX);
			base.OnCleanup();
		}

		[Handler("PlayerStatusCanvas/CoinStatus")]
		IEnumerator Handler(InputAssistant.Clicked msg)
		{
			if (IsVisible == false) yield break;

			SoundModule.PlaySound("ButtonClick");
			SelectedMsg.Dispatch();
			// 튜토리얼이 동작중일때는 미동작
			if (TownTutorial.IsRunning())
				yield break;

			yield return DialogSequence.PurchaseCoin(false, string.Empty);
		}

		[Handler]
		void Handler(Inventory.ItemUpdated msg)
		{
			// Other item types do not affect the coin text.
			if (msg.Type == MT.Common.ServerItemType.Coin)
				UpdateValue();
		}

		public void SetPositionX(float value)
		{
			// A repeated request for the same target is ignored, so a running move is not
			// restarted.
			if (Mathf.Approximately(targetPositionX, value) == true)
				return;

			// Resetting stops any move in progress; the new one then starts from the current X.
			moveAnimationChore.Reset();

			targetPositionX = value;
			moveAnimationChore.Execute();
		}

		public override RectTransform GetIconTransform()
		{
			return coinImageTr.RectTransform();
		}

		public void SetTrackMode(bool isTrackMode, int customValue = 0)
		{
			IsTrackMode = isTrackMode;
			CoinValue = customValue;

			UpdateValue();
		}

		protected override IEnumerator ShowAnimation()
		{
			var fromY = 70f;
			var toY = -20f;

			var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
			while (tracker.IsIntervalOver == false)
			{
				var t = Easing.BackOut(tracker.IntervalRate01);

				// The from and to points are rebuilt every frame from the current position, so an
				// X change made by MoveAnimation during the slide is kept.
				var fromPosition = RectTr.anchoredPosition.OverrideY(fromY);
				var toPosition = RectTr.anchoredPosition.OverrideY(toY);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(fromPosition, toPosition, t);

				yield return WaitFor.Update();
			}

			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(toY);
		}

		protected override IEnumerator HideAnimation()
		{
			var fromY = -20f;
			var toY = 70f;

			var tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
			while (tracker.IsIntervalOver == false)
			{
				var t = Easing.Linear(tracker.IntervalRate01);
				var fromPosition = RectTr.anchoredPosition.OverrideY(fromY);
				var toPosition = RectTr.anchoredPosition.OverrideY(toY);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(fromPosition, toPosition, t);
				yield return WaitFor.Update();
			}
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(70f);
		}
		IEnumerator MoveAnimation()
		{
			var fromX = RectTr.anchoredPosition.x;
			var toX = targetPositionX;
			// Moving right uses BackOut, which overshoots and settles; moving left uses QuintOut,
			// which does not overshoot.
			Func<float, float> easing = (toX > fromX) ? new Func<float, float>(Easing.BackOut) : Easing.QuintOut;
			var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);

			// The loop ends early once the state becomes Hide, and then the element jumps to the
			// target X below.
			while (Fsm.CurrentState != State.Hide && tracker.IsIntervalOver == false)
			{
				var t = easing(tracker.IntervalRate01);

				var fromPosition = RectTr.anchoredPosition.OverrideX(fromX);
				var toPosition = RectTr.anchoredPosition.OverrideX(toX);

				RectTr.anchoredPosition = Vector2.LerpUnclamped(fromPosition, toPosition, t);

				yield return WaitFor.Update();
			}

			// 그 사이에 상태가 바뀌었을 수도 있으니 무조건 최종 위치로 옮겨준다.
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(toX);
		}

		void UpdateValue()
		{
			if (IsTrackMode == true)
				CoinValue = SyncResources.Coin;

			// A missing text object skips drawing, but CoinValue is still updated.
			if (coinText != null)
				coinText.SetText(CoinValue.ToString());
		}
	}
}
