/*
 * HUD element showing the battery pack count and the time left until the next charge. In track
 * mode it mirrors BatteryPack.CurrentCount; otherwise it shows a value the caller supplies. It
 * refreshes on each StateUpdated, which UpdateCount sends once per elapsed second, so the timer
 * text ticks. A click opens the buy flow unless the element is hidden or the tutorial is running.
 * Show and hide slide the element between Y 70 and -20.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;

namespace MT
{
	public class BatteryPackStatus : StatusEntity
	{
		[SceneObject("UIRoot/PlayerStatusCanvas/BatteryPackStatus")]
		public override RectTransform RectTr { get; protected set; }
		[SceneObject("UIRoot/PlayerStatusCanvas/BatteryPackStatus")]
		public override Button Button { get; protected set; }
		[SceneObject("UIRoot/PlayerStatusCanvas/BatteryPackStatus/CountText")]
		Text countText = null;
		[SceneObject("UIRoot/PlayerStatusCanvas/BatteryPackStatus/TimeText")]
		Text timeText = null;
		[SceneObject("UIRoot/PlayerStatusCanvas/BatteryPackStatus/Image")]
		RectTransform batteryPackImageTr = null;

		public override StatusType StatusType { get { return StatusType.BatteryPack; } }

		int batteryPackCount = 0;
		/// <summary>
		/// When false, BatteryPack updates no longer change the shown count.
		/// </summary>
		public bool IsTrackMode { get; private set; }

		protected override bool OnSetup()
		{
			SetTrackMode(true);
			UpdateValue();
			return base.OnSetup();
		}
		
		[Handler("PlayerStatusCanvas/BatteryPackStatus", ChoreScheme.Single)]
		IEnumerator Handler(InputAssistant.Clicked msg)
		{
			if (IsVisible == false) yield break;

			SoundModule.PlaySound("ButtonClick");
			SelectedMsg.Dispatch();

			// 튜토리얼이 동작중일때는 미동작
			if (TownTutorial.IsRunning())
				yield break;

			Action funcOnSuccess = () =>
			{
				SoundModule.PlaySound("AddLife");
			};

			// Success plays a sound; failure and cancel pass no actions.
			yield return BatteryPack.Buy(funcOnSuccess);
		}

		[Handler]
		void Handler(BatteryPack.StateUpdated msg)
		{
			UpdateValue();
		}

		public override RectTransform GetIconTransform()
		{
			return batteryPackImageTr.RectTransform();
		}

		/// <summary>
		/// In track mode customValue is overwritten at once by UpdateValue with the live count.
		/// </summary>
		public void SetTrackMode(bool isTrackMode, int customValue = 0)
		{
			IsTrackMode = isTrackMode;
			batteryPackCount = customValue;

			UpdateValue();
		}

		protected override IEnumerator ShowAnimation()
		{
			// BackOut eases past -20 before settling, and the final assignment pins the exact end
			// position.
			var fromPosition = RectTr.anchoredPosition.OverrideY(70f);
			var toPosition = RectTr.anchoredPosition.OverrideY(-20f);

			var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
			while (tracker.IsIntervalOver == false)
			{
				var t = Easing.BackOut(tracker.IntervalRate01);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(fromPosition, toPosition, t);

				yield return WaitFor.Update();
			}

			RectTr.anchoredPosition = toPosition;
		}

		protected override IEnumerator HideAnimation()
		{
			var fromPosition = RectTr.anchoredPosition.OverrideY(-20f);
			var toPosition = RectTr.anchoredPosition.OverrideY(70f);

			var tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
			while (tracker.IsIntervalOver == false)
			{
				var t = Easing.Linear(tracker.IntervalRate01);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(fromPosition, toPosition, t);
				yield return WaitFor.Update();
			}

			RectTr.anchoredPosition = toPosition;
		}

		void UpdateValue()
		{
			if (IsTrackMode == true)
				batteryPackCount = BatteryPack.CurrentCount;

			countText.SetText(batteryPackCount.ToString());
			// At or above MAX_COUNT a localized full text replaces the countdown, because a full
			// stock has no charge timer.
			if (batteryPackCount >= BatteryPack.MAX_COUNT)
			{
				timeText.SetLocalizedText("desc_playerStatusBatteryFull");
			}
			else
			{
				timeText.SetText(BatteryPack.GetChargeRemainTimeString());
			}
		}


	}
}
