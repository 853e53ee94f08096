/*
 * Loops a scale pulse between one and TargetScale until stopped. After a 0.1 second wait, elapsed
 * time times Speed is ping-ponged over 0 to 1 and eased quad-in-out. One full out-and-back cycle
 * therefore takes 2 / Speed seconds; Speed 0.5 gives 4 seconds.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    public class BreathingAnimation : LoopAnimation
    {
        public Vector3 TargetScale;
        public float Speed;
        
        public BreathingAnimation(Vector3 targetScale, float speed)
        {
            this.TargetScale = targetScale;
            this.Speed = speed;
        }
        
        protected override System.Collections.IEnumerator OnStart()
        {
            yield return WaitFor.GameSeconds(0.1f);
            UseScale = true;
            float startTime = Time.time;
            while (IsLooping)
            {
                float t = (Time.time - startTime) * Speed;
                t = Mathf.PingPong(t, 1f);
                t = Easing.QuadInOut(t);
                Scale = Vector3.LerpUnclamped(Vector3.one, TargetScale, t);
                yield return WaitFor.Update();
            }
        }
    }
}
