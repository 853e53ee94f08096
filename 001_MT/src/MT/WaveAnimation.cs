/*
 * Nudges a tile 0.3 units in a grid direction and back over two 0.5-second halves. It tips up to
 * 15 degrees one way on the way out and 15 degrees the other way on the way back.
 */
using Melvezo;
using System.Collections;
using UnityEngine;

namespace MT
{
	public class WaveAnimation : TileAnimation
	{
		private Vector3 direction;

		public WaveAnimation(PointI dir)
		{
			// The grid y is negated for the world offset, so a dir of (0, 1) moves the tile down.
			this.direction = new Vector3(dir.x, -dir.y);
		}

		public override IEnumerator Start()
		{
			this.UseOffset = true;
			this.UseRotation = true;

			var tracker = TimeTracker.Create(0.5f, ClockType.UnityFrameTime);
			while (tracker.IsIntervalOver == false)
			{
				var t = Easing.CubicInOut(tracker.IntervalRate01);
				this.Offset = this.direction * t * 0.3f;

				var t2 = Mathf.PingPong(tracker.IntervalRate01, 0.5f) * 2;
				this.Rotation = Quaternion.Euler(0, 0, t2 * 15);

				yield return WaitFor.Update();
			}

			this.Rotation = Quaternion.identity;
			tracker.Reset();

			while (tracker.IsIntervalOver == false)
			{
				var t = Easing.CubicInOut(tracker.IntervalRate01);
				this.Offset = this.direction * (1 - t) * 0.3f;

				var t2 = Mathf.PingPong(tracker.IntervalRate01, 0.5f) * 2;
				this.Rotation = Quaternion.Euler(0, 0, t2 * -15);

				yield return WaitFor.Update();
			}

			this.Rotation = Quaternion.identity;
		}
	}
}
