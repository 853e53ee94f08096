/*
 * Shows the stage's used-butterfly count in a UI panel. It plays one scale bounce per
 * butterfly-bomb flight and slides the panel off the left edge when the stage-finish
 * remaining-turn step ends. Each FlightStart message adds one pending bounce. A single chore works
 * through the pending count, so the shown number catches up to StageData one step per bounce.
 */
using Melvezo;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
	public class ButterflyCollectCountPanel : ResettableEntity<RectTransform>
	{
		#region Fields

		[PrefabPool("UI/ButterflyCollectCountPanel", DoNotInitializeTransform = true)]
		private RectTransform panelTr = null;

		[PrefabPool("UI/ButterflyCollectCountPanel", ChildPath = "ValueText")]
		private Text valueText = null;

		[Injection]
		private StageData stageData = null;

		private Chore bounceAnimationChore = null;
		private int bounceCount = 0;

		#endregion


		#region Initialize-Cleanup

		protected override bool OnSetup(RectTransform parentTr)
		{
			panelTr.SetParent(parentTr, false);

			TextExForLocalize.SetText(valueText, "0");

			panelTr.localScale = Vector3.one;
			valueText.transform.localScale = Vector3.one;

			// Created but not started here; Bounce starts it when needed, and it ends once no
			// bounces are pending.
			bounceAnimationChore = Chore.Create(BounceAnimationChore);

			return true;
		}


		protected override void OnCleanup()
		{
			Smart.Cleanup(ref bounceAnimationChore);
		}
		#endregion


		#region Chore
		private IEnumerator BounceAnimationChore()
		{
			while (bounceCount > 0)
			{
				var intervalRate01 = 0.0f;
				bounceCount -= 1;

				// Shows the total minus the bounces still pending: with 5 used and 3 pending, the
				// successive bounces show 3, 4, then 5.
				TextExForLocalize.SetText(valueText, (stageData.UsedButterflyCountOnStage - bounceCount).ToString());

				while (intervalRate01 < 1.0f)
				{
					// Uses 0.1s while two or more bounces are still queued and 0.3s otherwise. The
					// value is read every frame, so a new FlightStart can switch a running bounce
					// to the short interval.
					var interval = bounceCount > 1 ? 0.1f : 0.3f;
					intervalRate01 = Mathf.Clamp01(intervalRate01 + Time.deltaTime / interval);

					var t = Easing.CircOut(intervalRate01);
					// PingPong turns a 0-to-1 ramp into 0, 1, 0, so the scale peaks at 1.25
					// halfway through the bounce and returns to 1.
					var t2 = Mathf.PingPong(t, 0.5f) * 2.0f;

					var scale = Vector3.LerpUnclamped(Vector3.one, new Vector3(1.25f, 1.25f, 1), t2);
					panelTr.localScale = scale;
					valueText.transform.localScale = scale;

					yield return WaitFor.Update();
				}

				panelTr.localScale = Vector3.one;
				valueText.transform.localScale = Vector3.one;
			}
		}
		#endregion


		#region Handler

		[Handler(ChoreScheme.SingleRebootManaged)]
		private void Handler(ButterflyBomb.FlightStart msg)
		{
			Bounce();
		}

		[Handler]
		private IEnumerator Handler(StageFinishDirect.RemainTurnUseStepFinished msg)
		{
			var parentTr = (RectTransform)panelTr.parent;
			var rootTr = (RectTransform)parentTr.parent;
			// The gap between the root's and the parent's left edges is added to the target, so
			// the panel also clears any inset of the parent from the root.
			float safeAreaLeft = rootTr.rect.xMin - parentTr.rect.xMin;

			var fromPos = panelTr.anchoredPosition;
			var toPos = panelTr.anchoredPosition.OverrideX(-panelTr.rect.size.x * 1.5f + safeAreaLeft);

			var tracker = TimeTracker.Create(0.7f, ClockType.UnityFrameTime);
			while (tracker.IsIntervalOver == false)
			{
				var t = Easing.QuintIn(tracker.IntervalRate01);
				panelTr.anchoredPosition = Vector3.LerpUnclamped(fromPos, toPos, t);

				yield return WaitFor.Update();
			}
			panelTr.anchoredPosition = toPos;
		}
		#endregion
		#region Private

		private void Bounce()
		{
			bounceCount += 1;

			if(bounceAnimationChore.IsExecuting == false)
			{
				bounceAnimationChore.Execute();
			}
		}

		#endregion
	}
}
