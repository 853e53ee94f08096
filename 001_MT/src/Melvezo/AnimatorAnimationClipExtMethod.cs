/*
 * Extension helpers over an animation clip's info. They read and write the playback position as a
 * 0 to 1 fraction of the clip length, and test the playback state against each PlayState value.
 */
namespace Melvezo
{
    using UnityEngine;

    public static class AnimatorAnimationClipExtMethod
    {
        public static float GetCurrentNormTime(this AnimatorAnimation.IClipInfo info)
        {
            // There is no guard on Length, so a zero-length clip yields NaN or infinity in float
            // division.
            return (info.CurrentTime / info.Length);
        }

        public static bool IsDelaying(this AnimatorAnimation.IClipInfo info)
        {
            return (info.State == AnimatorAnimation.PlayState.Delaying);
        }

        public static bool IsPaused(this AnimatorAnimation.IClipInfo info)
        {
            return (info.State == AnimatorAnimation.PlayState.Paused);
        }

        public static bool IsPlaying(this AnimatorAnimation.IClipInfo info)
        {
            return (info.State == AnimatorAnimation.PlayState.Playing);
        }

        public static bool IsStopped(this AnimatorAnimation.IClipInfo info)
        {
            return (info.State == AnimatorAnimation.PlayState.Stopped);
        }

        public static void SetCurrentNormTime(this AnimatorAnimation.IClipInfo info, float t)
        {
            // Clamping keeps the written time inside the clip. For Length 2, t 1.5 clamps to 1 and
            // sets CurrentTime 2, and t -0.3 sets CurrentTime 0.
            t = Mathf.Clamp01(t);
            info.CurrentTime = t * info.Length;
        }
    }
}
