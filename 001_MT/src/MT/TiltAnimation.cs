/*
 * Tilts a tile about z toward Angle over 0.15 seconds with a cubic ease-in, then springs it back
 * to zero over 0.4 seconds with a back-out ease. Tilt retargets and restarts a running instance.
 */
using Melvezo;
using System.Collections;
using UnityEngine;

namespace MT
{
	public class TiltAnimation : TileAnimation
	{
		public float Angle { get; private set; }
		public float CurrentAngle { get; private set; }

		public TiltAnimation(float angle)
		{
			this.Angle = angle;
			this.CurrentAngle = 0;
		}

		public override IEnumerator Start()
		{
			this.UseRotation = true;

			var tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
			// Starts from the current rotation, so a restarted tilt continues from wherever the
			// last one left the tile.
			var from = this.EulerRotation.z;
			while (tracker.IsIntervalOver == false)
			{
				var t = Easing.CubicIn(tracker.IntervalRate01);
				this.CurrentAngle = Mathf.LerpAngle(from, this.Angle, t);
				this.EulerRotation = new Vector3(0, 0, this.CurrentAngle);

				yield return WaitFor.Update();
			}

			from = this.CurrentAngle;

			var tracker2 = TimeTracker.Create(0.4f, ClockType.UnityFrameTime);
			while (tracker2.IsIntervalOver == false)
			{
				var t = Easing.BackOut(tracker2.IntervalRate01);
				this.CurrentAngle = Mathf.LerpAngle(from, 0f, t);
				var euler = new Vector3(0, 0, this.CurrentAngle);
				this.EulerRotation = euler;

				yield return WaitFor.Update();
			}
		}

		/// <summary>
		/// A same-sign angle adds to the current angle, and an opposite sign replaces it. With
		/// Angle 10 and CurrentAngle 6, Tilt(10) aims for 16 and Tilt(-10) aims for -10.
		/// </summary>
		public void Tilt(float angle)
		{
			var currentIsPositive = this.Angle > 0;
			var nextIsPositive = angle > 0;

			this.Angle = currentIsPositive == nextIsPositive ? this.CurrentAngle + angle : angle;

			this.Reset();
			this.Execute();
		}
	}
}
