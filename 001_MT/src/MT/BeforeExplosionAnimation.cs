/*
 * Pulses the tile while the loop runs. Scale swings between 1 and 1.2 and the color vector between
 * (1,1,1) and (1,0,0). It eases in with a quartic and a sine curve, going out and back every half
 * second.
 */
using DG.Tweening;
using Melvezo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
    public class BeforeExplosionAnimation : LoopAnimation
    {
        protected override IEnumerator OnStart()
        {

            UseScale = true;
            UseColor = true;

            float startTime = Time.time;

            var targetColor = new Vector3(1, 0, 0);
            var targetScale = Vector3.one * 1.2f;
            while (IsLooping)
            {
                // With the factor 4 and PingPong over 1, t climbs from 0 to 1 in 0.25 s of game
                // time and falls back in the next 0.25 s.
                var t = (Time.time - startTime) * 4f;
                t = Mathf.PingPong(t, 1f);
                Scale = Vector3.LerpUnclamped(Vector3.one, targetScale, Easing.QuartIn(t));
                Color = Vector3.LerpUnclamped(Vector3.one, targetColor, Easing.SineIn(t));

                yield return WaitFor.Update();
            }
        }

    }

}
