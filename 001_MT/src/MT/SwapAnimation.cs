/*
 * Slides a swapped tile from its old spot into its new cell over 0.2 seconds. From is the old raw
 * position minus the new one, so Offset eases from From to zero. Scale swells to 1.3 for the upper
 * tile or shrinks to 0.7 for the lower one, peaking halfway, while a switch effect travels from
 * the old spot to the new.
 */
using Melvezo;
using System.Collections;
using UnityEngine;

namespace MT
{
	public class SwapAnimation : TileAnimation
	{
		public SwapAnimation(Vector3 from, Vector3 toPos, bool isUpper)
		{
            this.From = from;
            this.ToPosition = toPos;
            this.IsUpper = isUpper;
		}

        public Vector3 From { get; private set; }
        public Vector3 ToPosition { get; private set; }
        public bool IsUpper { get; private set; }

        public override IEnumerator Start()
		{
			var pos = ToPosition + From;

			var angle = 0f;
			// The effect faces the side the tile comes from: 90 when From is above, 270 when
			// below, 180 when left, otherwise 0.
			if (0 < From.y)
				angle = 90;
			else if (From.y < 0)
				angle = 270;
			else if (From.x < 0)
				angle = 180;

			var fx = FXPlayer.PlayOneShot("FX/Prefab/Fx_puzzle_switch_01", pos, 0.5f, angle, "2DRoot");
			UseOffset = true;
			UseScale = true;

			var scale = this.IsUpper ? new Vector3(1.3f, 1.3f, 1) : new Vector3(0.7f, 0.7f, 1);

			var tracker = TimeTracker.Create(0.2f, ClockType.UnityFrameTime);
			while (tracker.IsIntervalOver == false)
			{
				var t = Easing.CubicInOut(tracker.IntervalRate01);
				Offset = Vector3.LerpUnclamped(From, Vector3.zero, t);

				var t2 = Mathf.PingPong(tracker.IntervalRate01 * 1, 0.5f) * 2;
                Scale = Vector3.LerpUnclamped(Vector3.one, scale, t2);

				if (fx != null) {
					fx.SetPosition(Vector3.LerpUnclamped(pos, this.ToPosition, t));
				}

				yield return WaitFor.Update();
			}
		}
	}
}
