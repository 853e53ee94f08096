/*
 * Plays a refused swap over 0.4 seconds. The tile's Offset eases out toward To and back to zero,
 * and its scale pulses once on each leg. A spawned switch effect faces To's direction, is reversed
 * at the halfway mark and is then left to despawn itself.
 */
using Melvezo;
using System.Collections;
using UnityEngine;

namespace MT
{
	public class SwapFailAnimation : TileAnimation
	{
		public SwapFailAnimation(Vector3 to, Vector3 toPos, bool isUpper)
		{
            this.To = to;
            this.ToPosition = toPos;
            this.IsUpper = isUpper;
		}

        public Vector3 To { get; private set; }
        public Vector3 ToPosition { get; private set; }
        public bool IsUpper { get; private set; }

        private FXPlayer fx;

        public override IEnumerator Start()
		{
			var pos = ToPosition + To;

			var angle = 0f;
			if (0 < this.To.y)
				angle = 90;
			else if (this.To.y < 0)
				angle = 270;
			else if (this.To.x < 0)
				angle = 180;

			this.fx = FXPlayer.Spawn("FX/Prefab/Fx_puzzle_switch_01", pos, "2DRoot");
			if (fx != null) {
				fx.Rotate(angle);
				fx.Run();
			}

			UseOffset = true;
			UseScale = true;

			var scale = this.IsUpper ? new Vector3(1.3f, 1.3f, 1) : new Vector3(0.7f, 0.7f, 1);

			var tracker = TimeTracker.Create(0.4f, ClockType.UnityFrameTime);
			var halfTime = false;
			while (tracker.IsIntervalOver == false)
			{	
				var t = Mathf.PingPong(tracker.IntervalRate01, 0.5f) * 2;
				var easeT = Easing.CubicInOut(t);
				Offset = Vector3.LerpUnclamped(Vector3.zero, this.To, easeT);

				// Doubling the rate gives two pulses: rates 0.25 and 0.75 reach the full scale,
				// while 0.5 and 1 return to one.
				var t2 = Mathf.PingPong(tracker.IntervalRate01 * 2, 0.5f) * 2;
				Scale = Vector3.LerpUnclamped(Vector3.one, scale, t2);

				if (fx != null) {
					fx.SetPosition(Vector3.LerpUnclamped(pos, this.ToPosition, easeT));

					if(false == halfTime && 0.5f < tracker.IntervalRate01)
					{
						halfTime = true;
						fx.Stop();
						fx.Rotate(angle + 180); 
						fx.RunAndDespawn(0.5f);
					}
				}
				yield return WaitFor.Update();
			}

			fx = null;
		}

		/// <summary>
		/// Despawns the effect only while this animation still holds it, as when it is canceled
		/// before Start reaches its end.
		/// </summary>
		public override void CleanUp()
		{
			if (fx != null) {
				FXPlayer.Despawn(fx);
			}
		}
	}
}
