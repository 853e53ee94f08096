/*
 * A town-menu button for a butterfly-collecting event that slides in from the left and shows
 * either a collection progress bar or a countdown, chosen from the state the injected event module
 * reports. Visibility is decided by the CheckVisibleCondition delegate set in OnSetup, which
 * redraws the view and allows showing only while the state is neither None nor Ended. While
 * visible and the event is active, Update redraws every frame and, once the state reaches Ended,
 * asks the module to clear the event and hides the button. Clicks send an OpenDialogReq marked
 * Manual and wait for its reply, and StateChanged messages redraw the view.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;

namespace MT
{
	public class ButterflyCollectingEventMenu : MenuEntity
	{
		[SceneObject("UIRoot/TownMenuCanvas/ButterflyCollection")]
		public override UnityEngine.RectTransform RectTr { get; protected set; }
		[SceneObject("UIRoot/TownMenuCanvas/ButterflyCollection")]
		public override Button Button { get; protected set; }

		public override MenuType MenuType { get { return MenuType.ButterflyCollectingEvent; } }

		[SceneObject("UIRoot/TownMenuCanvas/ButterflyCollection/ProgressBar")]
		RectTransform progressTr;
		[SceneObject("UIRoot/TownMenuCanvas/ButterflyCollection/ProgressBar/Gauge_0")]
		Image progressImage;
		[SceneObject("UIRoot/TownMenuCanvas/ButterflyCollection/ProgressBar/Text")]
		Text progressText;
		[SceneObject("UIRoot/TownMenuCanvas/ButterflyCollection/Timer")]
		RectTransform timerTr;
		[SceneObject("UIRoot/TownMenuCanvas/ButterflyCollection/Timer/Text")]
		Text timerText;

		[Injection]
		ButterflyCollectingEventModule eventModule;
		[Injection]
		TimeModule timeModule;

		protected override bool OnSetup()
		{
			// The view is refreshed only when showing is requested, and a false request always
			// yields false without touching the module.
			CheckVisibleCondition = value =>
			{
				if (value)
				{
					var eventState = eventModule.GetEventState();
					UpdateView(eventState);
					if (eventState != ButterflyCollectingEventModule.State.None && eventState != ButterflyCollectingEventModule.State.Ended)
					{
						return true;
					}
				}
				return  false;
			};
			
			return base.OnSetup();
		}

		protected override void OnCleanup()
		{
			CheckVisibleCondition = null;
			base.OnCleanup();
		}

		public override void Update()
		{
			base.Update();

			// The per-frame redraw is skipped while hidden or while the module reports no
			// activated event.
			if(IsVisible && eventModule.IsEventActivated())
			{
				var eventState = eventModule.GetEventState();
				UpdateView(eventState);
				if (eventState == ButterflyCollectingEventModule.State.Ended)
				{
					// UpdateView returns early on Ended, so the last drawn progress or timer stays
					// on screen while the button hides.
					eventModule.TryClearEvent();
					RefreshVisible(false);
				}
			}
		}

		[Handler("TownMenuCanvas/ButterflyCollection", ChoreScheme.Single)]
		IEnumerator Handler(InputAssistant.Clicked msg)
		{
			// Clicks that arrive while the button is hidden are dropped before the sound plays or
			// the request is sent.
			if (IsVisible == false)
				yield break;

			SoundModule.PlaySound("ButtonClick");
			var req = new ButterflyCollectingEventModule.OpenDialogReq()
			{
				Manual = true,
			};
			yield return WaitFor.Reply(req);
		}

		[Handler]
		void Handler(ButterflyCollectingEventModule.StateChanged msg)
		{
			var eventState = eventModule.GetEventState();
			UpdateView(eventState);
		}

		protected override void Show()
		{
			// Show and Hide jump straight to the same x positions, 75 and -125, that the
			// animations below use as their endpoints.
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(75f);
		}

		protected override void Hide()
		{
			RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(-125f);
		}

		protected override IEnumerator ShowAnimation()
		{
			Vector2 from = RectTr.anchoredPosition.OverrideX(-125f);
			Vector2 to = RectTr.anchoredPosition.OverrideX(75f);
			// BackOut pushes t past 1 near the end, and LerpUnclamped lets that overshoot carry
			// the button beyond x = 75 before the final assignment pins it exactly.
			var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
			while (tracker.IsIntervalOver == false)
			{
				float t = Easing.BackOut(tracker.IntervalRate01);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
				yield return WaitFor.Update();
			}
			RectTr.anchoredPosition = to;
		}

		protected override IEnumerator HideAnimation()
		{
			Vector2 from = RectTr.anchoredPosition.OverrideX(75f);
			Vector2 to = RectTr.anchoredPosition.OverrideX(-125f);
			// Hiding is linear and takes half as long as showing, 0.15 s against 0.3 s.
			var tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
			while (tracker.IsIntervalOver == false)
			{
				float t = Easing.Linear(tracker.IntervalRate01);
				RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
				yield return WaitFor.Update();
			}
			RectTr.anchoredPosition = to;
		}

		void UpdateView(ButterflyCollectingEventModule.State eventState)
		{
			if(eventState == ButterflyCollectingEventModule.State.None || eventState == ButterflyCollectingEventModule.State.Ended)
			{
				return;
			}

			// The progress bar appears only in Enter and the timer only in Ranking or Reward, so
			// any other state hides both.
			progressTr.SetActive(eventState == ButterflyCollectingEventModule.State.Enter);
			timerTr.SetActive(eventState == ButterflyCollectingEventModule.State.Ranking || eventState == ButterflyCollectingEventModule.State.Reward);
			if(eventState == ButterflyCollectingEventModule.State.Enter)
			{
				// The proportion is clamped to 0–1, and the gauge uses it raised to 0.8, which
				// lifts low values (0.5 fills about 0.57), while the text shows the floored unbent
				// percentage ("50 %").
				float proportion = Mathf.Clamp01(Number.Proportion(0, eventModule.CollectedCount, 10, 0f, 1f));
				progressImage.fillAmount = Mathf.Pow(proportion, 0.8f);
				progressText.SetText(Mathf.FloorToInt(proportion * 100f) + " %");
			}
			else if(eventState == ButterflyCollectingEventModule.State.Ranking)
			{
				// The remaining time is the event end date minus the current UTC time, and Update
				// redraws it each frame while visible.
				var timeSpan = eventModule.EventEndDateUtc - timeModule.UniversalTime;
				timerText.SetLocalizedTimeSpanShort(timeSpan);
			}
			else if(eventState == ButterflyCollectingEventModule.State.Reward)
			{
				// In Reward the countdown is replaced by a fixed localized title.
				timerText.SetLocalizedText("desc_timeEndTitle");
			}
		}
	}
}
