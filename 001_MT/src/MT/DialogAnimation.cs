/*
 * Coroutines that animate a dialog in and out by scaling its RectTransform and fading a background
 * CanvasGroup. Each overload that takes a CanvasGroup starts the scale and the fade as separate
 * chores and waits for both. Scales run for 0.4 seconds with a Back easing, and fades run linearly
 * for 0.2 seconds. A flag can swap the fade direction.
 */
using System;
using System.Collections;

using Melvezo;

using UnityEngine;



namespace MT
{
    public static class DialogAnimation
    {
        public const float DIALOG_ANIMATION_DURATION = 0.4f;
        public const float BACKGROUND_ANIMATION_DURATION = 0.2f;

        public static IEnumerator ZoomIn(RectTransform tr)
        {
            // Starts at a quarter size in X and Y; BackOut overshoots past full size before
            // settling at 1.
            yield return ScaleAnim(tr, new Vector3(0.25f, 0.25f, 1), Vector3.one, Easing.BackOut, DIALOG_ANIMATION_DURATION);
        }
        public static IEnumerator ZoomIn(RectTransform tr, CanvasGroup bgCg, bool bgIn = true)
        {
            var dialogChore = Chore.Execute(ZoomIn(tr));
            // With bgIn false the background fades out instead, while the dialog still zooms in.
            var backgroundChore = Chore.Execute(bgIn ? BackgroundIn(bgCg) : BackgroundOut(bgCg));
            yield return WaitFor.All(WaitFor.Chore(dialogChore), WaitFor.Chore(backgroundChore));
        }

        public static IEnumerator ZoomOut(RectTransform tr)
        {
            yield return ScaleAnim(tr, Vector3.one, new Vector3(0.25f, 0.25f, 1), Easing.BackIn, DIALOG_ANIMATION_DURATION);
        }
        public static IEnumerator ZoomOut(RectTransform tr, CanvasGroup bgCg, bool bgOut = true)
        {
            var dialogChore = Chore.Execute(ZoomOut(tr));
            var backgroundChore = Chore.Execute(bgOut ? BackgroundOut(bgCg) : BackgroundIn(bgCg));
            yield return WaitFor.All(WaitFor.Chore(dialogChore), WaitFor.Chore(backgroundChore));
        }



        public static IEnumerator ZoomOut2(RectTransform tr)
        {
            // Shrinks from three times size down to normal size.
            yield return ScaleAnim(tr, new Vector3(3, 3, 1), Vector3.one, Easing.BackOut, DIALOG_ANIMATION_DURATION);
        }
        public static IEnumerator ZoomOut2(RectTransform tr, CanvasGroup bgCg, bool bgOut = true)
        {
            var dialogChore = Chore.Execute(ZoomOut2(tr));
            var backgroundChore = Chore.Execute(bgOut ? BackgroundOut(bgCg) : BackgroundIn(bgCg));
            yield return WaitFor.All(WaitFor.Chore(dialogChore), WaitFor.Chore(backgroundChore));
        }



        public static IEnumerator FoldIn(RectTransform tr)
        {
            // Only Y is squashed, so the dialog unfolds vertically.
            yield return ScaleAnim(tr, new Vector3(1, 0.25f, 1), Vector3.one, Easing.BackOut, DIALOG_ANIMATION_DURATION);
        }
        public static IEnumerator FoldIn(RectTransform tr, CanvasGroup bgCg, bool bgIn = true)
        {
            var dialogChore = Chore.Execute(FoldIn(tr));
            var backgroundChore = Chore.Execute(bgIn ? BackgroundIn(bgCg) : BackgroundOut(bgCg));
            yield return WaitFor.All(WaitFor.Chore(dialogChore), WaitFor.Chore(backgroundChore));
        }

        public static IEnumerator FoldOut(RectTransform tr)
        {
            yield return ScaleAnim(tr, Vector3.one, new Vector3(1, 0.25f, 1), Easing.BackIn, DIALOG_ANIMATION_DURATION);
        }
        public static IEnumerator FoldOut(RectTransform tr, CanvasGroup bgCg, bool bgOut = true)
        {
            var dialogChore = Chore.Execute(FoldOut(tr));
            var backgroundChore = Chore.Execute(bgOut ? BackgroundOut(bgCg) : BackgroundIn(bgCg));
            yield return WaitFor.All(WaitFor.Chore(dialogChore), WaitFor.Chore(backgroundChore));
        }



        public static IEnumerator BackGroundOnly(CanvasGroup bgCg, bool bgIn = true)
        {
            var backgroundChore = Chore.Execute(bgIn ? BackgroundIn(bgCg) : BackgroundOut(bgCg));
            // Yields the chore itself rather than wrapping it in WaitFor.Chore.
            yield return backgroundChore;
        }




        static IEnumerator ScaleAnim(RectTransform tr, Vector3 from, Vector3 to, Func<float, float> easing, float interval)
        {
            var tracker = TimeTracker.Create(interval, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                // LerpUnclamped keeps the Back easing's overshoot, where t goes outside 0 to 1.
                var t = easing(tracker.IntervalRate01);
                tr.localScale = Vector3.LerpUnclamped(from, to, t);

                yield return WaitFor.Update();
            }
            // Sets the exact end scale, since the last loop frame may have used a rate below 1.
            tr.localScale = to;
        }

        static IEnumerator BackgroundIn(CanvasGroup cg)
        {
            yield return TweenAnimation.Play(new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Alpha,
                EasingFunc = Easing.Linear,
                CanvasGroup = cg,
                AlphaFrom = 0,
                AlphaTo = 1,
                Duration = BACKGROUND_ANIMATION_DURATION
            });
        }
        static IEnumerator BackgroundOut(CanvasGroup cg)
        {
            yield return TweenAnimation.Play(new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Alpha,
                EasingFunc = Easing.Linear,
                CanvasGroup = cg,
                AlphaFrom = 1,
                AlphaTo = 0,
                Duration = BACKGROUND_ANIMATION_DURATION,
                Delay = Mathf.Max(BACKGROUND_ANIMATION_DURATION, 0.0f),
            });
        }
    }
}
