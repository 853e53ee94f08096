/*
 * Shows a pulsing highlight sprite on one board cell until stopped, then fades it out and cleans
 * itself up. Show places the sprite and starts a managed chore, which loops while the recommending
 * flag is set. Stop only clears that flag, and the chore finishes the fade over the following
 * frames.
 */
using System.Collections;
using Melvezo;
using UnityEngine;

namespace MT
{
	public class Recommend : ResettableEntity
	{
		[PrefabPool("Stage/Highlight", "2DRoot/Background")]
		private Transform tr;

		[PrefabPool("Stage/Highlight")]
		private SpriteRenderer spriteRenderer;

		private const float HIGHLIGHT_ALPHA_RATIO = 0.4f;	// HIGHLIGHT의 알파 값에 곱해짐.

		private bool recommending;

		[Managed]
		private Chore recommendingChore;

		public Recommend()
		{
		}

		protected override bool OnSetup()
		{
			tr.SetActive(false);

			recommendingChore = Chore.Create(RecommendingChore);

            return true;
		}

		protected override void OnCleanup()
		{
		}

		/// <summary>
		/// PingPong(elapsed, 1) climbs from 0 to 1 over the first second and falls back over the
		/// next, so 1.5 s gives 0.5 before both easings reshape it. After Stop, the fade starts
		/// from the last t and scales it down to zero over 0.5 s.
		/// </summary>
		private IEnumerator RecommendingChore()
		{
			tr.SetActive(true);

			var startTime = Time.time;
			var t = 0f;
			while(recommending)
			{
				var elapsedTime = Time.time - startTime;

				t = Mathf.PingPong(elapsedTime, 1);
				t = Easing.CubicIn(t);
				t = Easing.BackOut(t);

				SetAlpha(t);

				yield return WaitFor.Update();
			}

            var tracker = TimeTracker.Create(0.5f, ClockType.UnityFrameTime);	// 마무리 되는 데 걸릴 시간

            while (!tracker.IsIntervalOver)
            {
                var t2 = Easing.CubicOut(tracker.IntervalRate01);
                SetAlpha(t * (1f - t2));

                yield return WaitFor.Update();
            }

            yield return Exitable.Cleanup(this);
		}

		public void Show(PointI cell)
		{
			// A second Show while the highlight is running is ignored, so it stays at its first
			// cell.
			if(recommendingChore.IsExecuting)
			{
				Debug.LogWarning("Highlight is already executing...");
				return;
			}

			tr.localPosition = Coordinates.CellToWorld(cell, 0f);

			recommending = true;
			recommendingChore.Execute();
		}

		public void Stop()
		{
			recommending = false;
		}

		/// <summary>
		/// Each alpha is scaled by the ratio, so t = 1 gives an alpha of 0.4.
		/// </summary>
		private void SetAlpha(float alpha)
		{
			spriteRenderer.color = spriteRenderer.color.OverrideAlpha(alpha * HIGHLIGHT_ALPHA_RATIO);
		}
    }

}
