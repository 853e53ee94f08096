/*
 * Shakes a tile for 0.3 seconds by moving its Offset along one of three fixed six-point paths. The
 * path index is kept in a static field, so a later tap can repeat the same path.
 */
using Melvezo;
using System.Collections;
using UnityEngine;

namespace MT
{
    public class TapTrembleAnimation : TileAnimation
    {
        public TapTrembleAnimation(bool playLastIndex)
        {
            // Passing false picks a new path index from 0 to 2; passing true keeps whatever index
            // an earlier instance left, starting at 0.
            if (playLastIndex == false)
            {
                lastPlayedIndex = Random.Range(0, TREMBLE.Length);
            }
        }

        static int lastPlayedIndex = 0;

        private readonly Vector3[][] TREMBLE = new Vector3[][]
        {
            new Vector3[] {
                new Vector3( 0.0f,   0.0f),
                new Vector3( 0.1f,   0.0f),
                new Vector3(-0.1f,   0.05f),
                new Vector3( 0.1f,  -0.1f),
                new Vector3(-0.1f,  -0.0f),
                new Vector3( 0.0f,   0.0f)
            },
            new Vector3[] {
                new Vector3( 0.0f,   0.0f),
                new Vector3(-0.1f,   0.05f),
                new Vector3( 0.1f,  -0.05f),
                new Vector3(-0.1f,  -0.0f),
                new Vector3( 0.1f,   0.0f),
                new Vector3( 0.0f,   0.0f)
            },
            new Vector3[] {
                new Vector3( 0.0f,   0.0f),
                new Vector3( 0.1f,  -0.05f),
                new Vector3(-0.1f,  -0.0f),
                new Vector3( 0.1f,   0.0f),
                new Vector3(-0.1f,   0.05f),
                new Vector3( 0.0f,   0.0f)
            }
        };

        private readonly float TREMBLE_TIME = 0.3f;

        public override IEnumerator Start()
        {
            this.UseOffset = true;

            var tracker = TimeTracker.Create(this.TREMBLE_TIME, ClockType.UnityFrameTime);
            var twinCount = TREMBLE[lastPlayedIndex].Length - 1;
            while (tracker.IsIntervalOver == false)
            {
                var t = tracker.IntervalRate01;
                // There are five segments, and the rate is rounded up and capped at 4. So rate 0.3
                // gives index 2 and blends points 2 and 3 by 0.3, using the whole-animation rate
                // as the blend factor rather than the position within the segment.
                var index = Mathf.Min((int)Mathf.Ceil(twinCount * t), twinCount - 1);
                this.Offset = Vector3.LerpUnclamped(TREMBLE[lastPlayedIndex][index],
                                                     TREMBLE[lastPlayedIndex][index + 1], t);
                yield return WaitFor.Update();
            }
        }
    }
}
