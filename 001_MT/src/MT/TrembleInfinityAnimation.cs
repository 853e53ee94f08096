/*
 * Shakes a tile without end by replaying one six-point offset path every 0.2 seconds. The path is
 * picked at random once per Start and reused for every repetition.
 */
using Melvezo;
using System.Collections;
using UnityEngine;

namespace MT
{
    public class TrembleInfinityAnimation : TileAnimation
    {
        /// <summary>
        /// Three candidate paths with steps of 0.1; the third uses smaller vertical moves of 0.05.
        /// </summary>
        private static readonly Vector3[][] TREMBLE = new Vector3[][]
        {
            new Vector3[]
            {
                new Vector3( 0.0f,   0.0f),
                new Vector3( 0.1f,   0.0f),
                new Vector3(-0.1f,   0.1f),
                new Vector3( 0.1f,  -0.1f),
                new Vector3(-0.1f,  -0.0f),
                new Vector3( 0.0f,   0.0f)
            },
            new Vector3[]
            {
                new Vector3( 0.0f,   0.0f),
                new Vector3( 0.1f,   0.0f),
                new Vector3(-0.1f,   0.1f),
                new Vector3( 0.1f,  -0.1f),
                new Vector3(-0.1f,  -0.0f),
                new Vector3( 0.0f,   0.0f)
            },
            new Vector3[]
            {
                new Vector3( 0.0f,   0.0f),
                new Vector3( 0.1f,   0.0f),
                new Vector3(-0.1f,   0.05f),
                new Vector3( 0.1f,  -0.05f),
                new Vector3(-0.1f,  -0.0f),
                new Vector3( 0.0f,   0.0f)
            }
        };


        private readonly float TREMBLE_TIME = 0.2f;


        public TrembleInfinityAnimation()
        {
        }

        public override IEnumerator Start()
		{
			this.UseOffset = true;

			var rndIdx = Random.Range(0, TREMBLE.Length);

			var tracker = TimeTracker.Create(this.TREMBLE_TIME, ClockType.UnityFrameTime);
			var twinCount = TREMBLE[rndIdx].Length - 1;
			// Nothing breaks this loop, and the class derives from TileAnimation rather than
			// LoopAnimation, so StopLoop does not match it. Only cancellation, as in
			// TileAnimator.StopAll or cleanup, ends it.
			while (true)
			{
				while (tracker.IsIntervalOver == false)
				{
					var t = tracker.IntervalRate01;
					var index = Mathf.Min((int)Mathf.Ceil(twinCount * t), twinCount - 1);
					this.Offset = Vector3.LerpUnclamped(TREMBLE[rndIdx][index], TREMBLE[rndIdx][index + 1], t);

					yield return WaitFor.Update();
				}

				// Restarting the tracker begins the next 0.2-second repetition of the same path.
				tracker.Reset();
			}
		}
    }
}
