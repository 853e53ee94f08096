/*
 * Flies a sprite and its shadow across the stage effect canvas from one point to another over one
 * second, optionally carrying a spawned FX along, then dispatches Completed. OnSetup hides the
 * transform and assigns the sprite to both renderers. AddEffect must be called before Play for the
 * FX to run, since RunAndDespawn is called only at the start of the animation.
 */
using Melvezo;
using System.Collections;
using UnityEngine;

namespace MT
{
	public class CollectingEffect : ResettableEntity<Sprite>
	{
		#region Messages

		public class Completed : MessageBase
		{
		}

		#endregion


		#region Fields

		public string Layer = "UI";

		[PrefabPool("UI/CollectingEffect", "UIRoot/StageEffectCanvas")]
		private Transform tr = null;

		[PrefabPool("UI/CollectingEffect", ChildPath = "Sprite")]
		private SpriteRenderer spriteRenderer = null;

		[PrefabPool("UI/CollectingEffect", ChildPath = "Shadow")]
		private SpriteRenderer shadowRenderer = null;

		[Injection]
		private StageEffectCanvasController effectCanvasController = null;

		[Managed]
		private Chore animationChore = null;

		private FXPlayer fx;

		#endregion


		#region Properties

		public bool IsPlaying => (animationChore != null && animationChore.IsExecuting);

		#endregion


		#region Initialize-Cleanup

		protected override bool OnSetup(Sprite sprite)
		{
			tr.SetActive(false);
			tr.SetLayer(Layer, true);

			spriteRenderer.sortingOrder = effectCanvasController.SortingOrder;
			spriteRenderer.sprite = sprite;

			shadowRenderer.sortingOrder = effectCanvasController.SortingOrder;
			shadowRenderer.sprite = sprite;

			return true;
		}


		protected override void OnCleanup()
		{
			spriteRenderer.sprite = null;
			shadowRenderer.sprite = null;
			if (fx != null)
			{
				fx = null;
			}
		}

		#endregion


		#region Public

		public void Play(Vector3 from, Vector3 to)
		{
			animationChore = Chore.Execute<Vector3, Vector3>(AnimationChore, from, to);
		}

		public void AddEffect(string name)
		{
			if (name.IsNullOrEmpty())
				return;

			fx = FXPlayer.Spawn(name, Vector3.zero, "UIRoot/StageEffectCanvas");
		}
		#endregion


		#region Private

		private IEnumerator AnimationChore(Vector3 from, Vector3 to)
		{
			tr.SetActive(true);
			if (fx != null)
			{
				// The cleanup callback clears fx, so the per-frame follow below stops once the FX
				// is gone.
				fx.RunAndDespawn(0.95f);
				fx.SetActionOnCleanup(() =>
				{
					if (fx != null)
					{
						fx = null;
					}
				});
			}

			var tracker = TimeTracker.Create(1.0f, ClockType.UnityFrameTime);
			while (tracker.IsIntervalOver == false)
			{
				// BackIn dips below zero before rising, so with LerpUnclamped the effect first
				// pulls back past from, then flies to to.
				var t = Easing.BackIn(Easing.SineOut(tracker.IntervalRate01));
				tr.position = Vector3.LerpUnclamped(from, to, t);
				tr.localRotation = Quaternion.LerpUnclamped(Quaternion.Euler(0.0f, 0.0f, -5.0f), Quaternion.Euler(0.0f, 0.0f, 10.0f), t);

				// Goes 0 to 1 and back over the flight, peaking halfway; it lifts the sprite up to
				// 2 units and drives the scale and shadow pulse.
				var t2 = Mathf.PingPong(tracker.IntervalRate01, 0.5f) * 2.0f;
				spriteRenderer.transform.localPosition = spriteRenderer.transform.localPosition.OverrideY(t2 * 2.0f);
				if (fx != null && fx.Fx != null)
				{
					// FX is snapped to the effect's position each frame, then raised by the same
					// lift as the sprite.
					fx.Fx.position = tr.position;
					fx.Fx.localPosition = new Vector3(fx.Fx.localPosition.x, fx.Fx.localPosition.y + t2 * 2.0f);
				}

				var t3 = Easing.CircOut(t2);
				spriteRenderer.transform.localScale = Vector3.LerpUnclamped(Vector3.one, new Vector3(1.5f, 1.5f, 1.0f), t3);
				shadowRenderer.color = shadowRenderer.color.OverrideAlpha(Number.Proportion(0.0f, t3, 1.0f, 0.7f, 0.3f));

				yield return WaitFor.Update();
			}

			// Completed is dispatched with this as the sender once the flight ends.
			yield return Exitable.Dispatch(new Completed(), this);
		}
		#endregion
	}
}
