/*
 * Static coroutine helpers that cover the screen with a transition curtain, run work or wait while
 * it is covered, then uncover it. TransitionOn records the type in shared static state, starts the
 * matching TransitionModule effect and waits for its Ended message before stamping DarkStartTime.
 * TransitionOff plays the reverse effect for the stored type and clears that state. The
 * PlayTransition variants skip TransitionOn when a transition is already active, so nested calls
 * reuse the current curtain. PlayNotice and PlayIllustration do nothing unless a transition is
 * active. Illustrations are built on the module's board, swept in, held until a foreground click,
 * then swept out and destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Melvezo;
using MT.Model;
using UnityEngine;
using static MT.TransitionType;

namespace MT
{
    public class TransitionManager
    {
        #region Public Field
        /// <summary>
        /// Anchors stretch each illustration over its parent, and the offsets inset it 100 units on
        /// every side, so a 1920 by 1080 board leaves a 1720 by 880 area.
        /// </summary>
        static readonly Vector2 ILLUSTRATION_ANCHOR_MIN  = Vector2.zero;
        static readonly Vector2 ILLUSTRATION_ANCHOR_MAX  = Vector2.one;
        static readonly Vector2 ILLUSTRATION_OFFSET_MIN  = new Vector2(100.0f, 100.0f);
        static readonly Vector2 ILLUSTRATION_OFFSET_MAX  = new Vector2(-100.0f, -100.0f);
        static readonly Vector2 ILLUSTRATION_PIVOT       = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// Default seconds to hold the curtain or a notice when no duration is given.
        /// </summary>
        private const float DEFAULT_WAIT_DURATION                 = 0.2f;
        private const float ILLUSTRATION_SHOW_DURATION            = 0.5f;
        private const float ILLUSTRATION_HIDE_DURATION            = 0.4f;
        /// <summary>
        /// Z tilt in degrees an illustration starts from when sweeping in and ends at when sweeping
        /// out.
        /// </summary>
        private const float ILLUSTRATION_START_ROTATION_Z         = -50.0f;
        private const float ILLUSTRATION_END_ROTATION_Z           = 50.0f;
        /// <summary>
        /// Tolerance for treating DarkStartTime as unset.
        /// </summary>
        private const float FLOAT_TOLELANCE                       = 0.00001f;

        /// <summary>
        /// Shared state, true and holding the type from TransitionOn until TransitionOff;
        /// TransitionOff reads the type to pick the matching reverse effect.
        /// </summary>
        public static bool OnTransition = false;
        public static TransitionType OnTransitionType = TransitionType.None;

        /// <summary>
        /// Time.time one frame after the curtain finished closing; 0 means no dark time is being
        /// counted.
        /// </summary>
        public static float DarkStartTime = 0.0f;
        #endregion

        #region Public Methods
        /// <summary>
        /// The action runs while the screen is covered, followed by waitDuration game seconds. With
        /// waitTransitionOff the coroutine also waits until the uncovering effect reports Ended.
        /// </summary>
        public static IEnumerator PlayTransition(TransitionType transitType = Focus, Action action = null, bool waitTransitionOff = false,
                                                 float waitDuration = DEFAULT_WAIT_DURATION)
        {
            if (OnTransition == false)
                yield return TransitionOn(transitType);

            action?.Invoke();

            yield return WaitFor.GameSeconds(waitDuration);

            if (waitTransitionOff)
                yield return TransitionOffWithWaiting();
            else
                TransitionOff();
        }

        /// <summary>
        /// Same as the timed version, but holds the curtain until a message of type T arrives after
        /// the action has run.
        /// </summary>
        public static IEnumerator PlayTransition<T>(TransitionType transitType = Focus, Action action = null, bool waitTransitionOff = false)
            where T : MessageBase
        {
            if (OnTransition == false)
                yield return TransitionOn(transitType);

            action?.Invoke();

            yield return WaitFor.Message<T>();

            if (waitTransitionOff)
                yield return TransitionOffWithWaiting();
            else
                TransitionOff();
        }

        /// <summary>
        /// Shows a notice on the curtain for waitDuration instead of running an action.
        /// </summary>
        public static IEnumerator PlayTransitionWithNotice(string noticeText, TransitionType transitType = Focus, bool waitTransitionOff = false,
                                                           float waitDuration = DEFAULT_WAIT_DURATION)
        {
            if (OnTransition == false)
                yield return TransitionOn(transitType);

            yield return PlayNotice(noticeText, waitDuration);

            if (waitTransitionOff)
                yield return TransitionOffWithWaiting();
            else
                TransitionOff();
        }

        /// <summary>
        /// Does nothing without an active transition; otherwise the notice stays for waitDuration
        /// game seconds and is then hidden.
        /// </summary>
        public static IEnumerator PlayNotice(string noticeText, float waitDuration)
        {
            if (OnTransition == false)
                yield break;

            TransitionModule.ShowNotice(noticeText);

            yield return WaitFor.GameSeconds(waitDuration);

            TransitionModule.HideNotice();
        }

        /// <summary>
        /// Each file name is loaded as a sprite from Resources, swept in, and held until a
        /// foreground click. Its hide is then started as a Chore without waiting, so the next
        /// illustration sweeps in while the previous one sweeps out. An empty list activates and
        /// then deactivates the board at once.
        /// </summary>
        public static IEnumerator PlayIllustration(List<string> fileNames)
        {
            if (OnTransition == false)
                yield break;

            RectTransform board = TransitionModule.GetIllustrationBoard();
            if (board == null)
                yield break;
            
            board.SetActive(true);

            Chore hideChore = null;
            
            foreach (string fileName in fileNames)
            {
                RectTransform tr = MakeIllustration(fileName, board);
                
                yield return ShowIllustration(tr);
			    yield return WaitFor.Message<TransitionModule.ForegroundClicked>();
                
                hideChore = Chore.Execute(HideAndDestroyIllustration(tr));
            }

            // Only the last hide is awaited, so the board is not disabled while that animation is
            // still running.
            if (hideChore is {IsExecuting: true})
                yield return WaitFor.Chore(hideChore);

            // 컷씬 이미지 표시 UI 비활성화
            board.SetActive(false);
        }

        /// <summary>
        /// State is set before the effect starts, so OnTransition is already true while the curtain
        /// closes. With fadeBGM, the BGM stops over the same duration as the chosen curtain effect.
        /// </summary>
        public static IEnumerator TransitionOn(TransitionType transitType = Focus, bool fadeBGM = false)
        {
            OnTransition     = true;
            OnTransitionType = transitType;

            var fadeTime = 0.0f;
            switch (transitType)
            {
                case Fade:
					TransitionModule.Fade(TransitionDirection.Out, TransitionOptions.FocusCurtainTime, Color.black);
                    fadeTime = TransitionOptions.FocusCurtainTime;
                    break;
                case Focus:
					TransitionModule.Focus(TransitionDirection.Out, TransitionOptions.FocusCurtainTime, Vector2.zero);
                    fadeTime = TransitionOptions.FocusCurtainTime;
                    break;
                case Point:
					TransitionModule.Point(TransitionDirection.Out, TransitionOptions.FocusCurtainTime, Vector2.zero);
                    fadeTime = TransitionOptions.FocusCurtainTime;
                    break;
                case PatternSwipe:
					TransitionModule.PatternSwipe(TransitionDirection.Out, TransitionOptions.PatternSwipeTime);
                    fadeTime = TransitionOptions.PatternSwipeTime;
                    break;
            }

            if (fadeBGM)
                SoundModule.StopBGM(fadeTime);

            // Waits for the closing effect's Ended message plus one more frame before recording
            // DarkStartTime.
            yield return WaitFor.Message<TransitionModule.Ended>();

            yield return WaitFor.Update();
            DarkStartTime = Time.time;
        }

        /// <summary>
        /// Focus is the fallback for any other stored type, including None. The state is reset
        /// right after starting the opening effect, not after it finishes.
        /// </summary>
        public static void TransitionOff()
        {
            switch (OnTransitionType)
            {
                case Fade:
                    TransitionModule.Fade(TransitionDirection.In, TransitionOptions.FocusCurtainTime, Color.black);
                    break;
                case Point:
                    TransitionModule.Point(TransitionDirection.In, TransitionOptions.FocusCurtainTime, Vector2.zero);
                    break;
                case PatternSwipe:
                    TransitionModule.PatternSwipe(TransitionDirection.In, TransitionOptions.PatternSwipeTime);
                    break;
                default:
                    TransitionModule.Focus(TransitionDirection.In, TransitionOptions.FocusCurtainTime, Vector2.zero);
                    break;
            }

            OnTransition     = false;
            OnTransitionType = None;
            DarkStartTime    = 0.0f;
        }

        /// <summary>
        /// Starts the opening effect and also waits for its Ended message.
        /// </summary>
        public static IEnumerator TransitionOffWithWaiting()
        {
            TransitionOff();

            yield return WaitFor.Message<TransitionModule.Ended>();
        }

        /// <summary>
        /// Seconds since the curtain fully closed. Returns 0 with no transition or while
        /// TransitionOn has not yet stamped the time. For example, DarkStartTime 12.5 and Time.time
        /// 14.0 give 1.5.
        /// </summary>
        public static float GetDarkElapsedTime()
        {
            // 트랜지션 중이 아니거나 소요시간을 세는 중이 아닌 경우
            if (OnTransition == false || Math.Abs(DarkStartTime) < FLOAT_TOLELANCE)
                return 0.0f;

            return Time.time - DarkStartTime;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Creates a child named "illustration" with the stretched, inset rect. preserveAspect
        /// keeps the sprite's proportions inside that area.
        /// </summary>
        static RectTransform MakeIllustration(string fileName, RectTransform parent)
        {
            var go = parent.AddChild("illustration");
            var tr = go.GetOrAddComponent<RectTransform>();

            tr.anchorMin = ILLUSTRATION_ANCHOR_MIN;
            tr.anchorMax = ILLUSTRATION_ANCHOR_MAX;
            tr.offsetMin = ILLUSTRATION_OFFSET_MIN;
            tr.offsetMax = ILLUSTRATION_OFFSET_MAX;
            tr.pivot     = ILLUSTRATION_PIVOT;

            var image = tr.GetOrAddComponent<UnityEngine.UI.Image>();
            image.sprite = Resources.Load<Sprite>(fileName);
            image.preserveAspect = true;

            return tr;
        }

        static IEnumerator ShowIllustration(RectTransform tr)
        {
            // Starts half the screen width plus the rect's own width to the right and half its
            // height up. On a 1080-wide screen an 800 by 600 rect starts at (1340, 300) from its
            // resting position.
            Vector2 anchoredPositionFrom = tr.anchoredPosition + new Vector2(Screen.width / 2f + tr.rect.width, tr.rect.height / 2f);
            Vector2 anchoredPositionTo   = tr.anchoredPosition;

            Quaternion rotationFrom = Quaternion.Euler(new Vector3(0, 0, ILLUSTRATION_START_ROTATION_Z));
            // The resting tilt is random between -10 and 10 degrees, so stacked illustrations sit
            // at slightly different angles.
            Quaternion rotationTo   = Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.Range(-10f, 10f)));

            // 컷씬 중앙으로 이동시키는 트윈 시간
            yield return TweenAnimation.Play(new List<TweenAnimation.Data>
            {
                new TweenAnimation.Data
                {
                    AnimType           = TweenAnimation.AnimationType.AnchoredPosition,
                    EasingFunc         = Easing.CircOut,
                    RectTr             = tr,
                    AnchoredPositionFrom = anchoredPositionFrom,
                    AnchoredPositionTo   = anchoredPositionTo,
                    Duration           = ILLUSTRATION_SHOW_DURATION
                },
                new TweenAnimation.Data
                {
                    AnimType       = TweenAnimation.AnimationType.Rotation,
                    EasingFunc     = Easing.CircOut,
                    RectTr         = tr,
                    RotationFrom   = rotationFrom,
                    RotationTo     = rotationTo,
                    Duration       = ILLUSTRATION_SHOW_DURATION
                }
            });

            // 안내 문구 표시
            TransitionModule.ShowIllustrationNotice();
        }

        /// <summary>
        /// Hides the notice, then sweeps the illustration left by the same distance it came in from
        /// and up half its height. It rotates from its current tilt to ILLUSTRATION_END_ROTATION_Z
        /// with CircIn easing.
        /// </summary>
        static IEnumerator HideAndDestroyIllustration(RectTransform tr)
        {
            TransitionModule.HideIllustrationNotice();

            Vector2 anchoredPositionFrom = tr.anchoredPosition;
            Vector2 anchoredPositionTo   = tr.anchoredPosition + new Vector2(-(Screen.width / 2f + tr.rect.width), tr.rect.height / 2f);

            Quaternion rotationFrom = tr.localRotation;
            Quaternion rotationTo   = Quaternion.Euler(new Vector3(0, 0, ILLUSTRATION_END_ROTATION_Z));

            // 컷씬 중앙에서 이동시키는 트윈 시간
            yield return TweenAnimation.Play(new List<TweenAnimation.Data>
            {
                new TweenAnimation.Data
                {
                    AnimType           = TweenAnimation.AnimationType.AnchoredPosition,
                    EasingFunc         = Easing.CircIn,
                    RectTr             = tr,
                    AnchoredPositionFrom = anchoredPositionFrom,
                    AnchoredPositionTo   = anchoredPositionTo,
                    Duration           = ILLUSTRATION_HIDE_DURATION
                },
                new TweenAnimation.Data
                {
                    AnimType     = TweenAnimation.AnimationType.Rotation,
                    EasingFunc   = Easing.CircIn,
                    RectTr       = tr,
                    RotationFrom = rotationFrom,
                    RotationTo   = rotationTo,
                    Duration     = ILLUSTRATION_HIDE_DURATION
                }
            });

            // The object is destroyed only after both tweens have finished.
            UnityEngine.Object.Destroy(tr.gameObject);
        }
        #endregion
    }
}
