/*
 * Runs the episode-start popup. Setup turns off the player status UI, puts the dialog canvas just
 * below the status and menu canvases, and finds the title, notice and heart children. The
 * in-animation plays the title and character chores alongside the fold-in, then runs the heart
 * refill. Only after the refill does the notice appear and a click anywhere close the dialog. The
 * out-animation stops any chores still running, plays the reverse title and character animations,
 * and folds out. Cleanup restores the sorting order and the status UI.
 */
namespace MT
{
    using System;
    using System.Collections;
    using Melvezo;
    using UnityEngine;
    using UnityEngine.UI;

    public class EpisodeStartDialog : Dialog
    {
        public override string PrefabName
        {
            get { return "UI/EpisodeStartDialog"; }
        }

        protected override bool OnSetup(RectTransform parentTr)
        {
            base.OnSetup(parentTr);
            // Dialog-specific setup runs after the base setup. Returning true reports that setup
            // succeeded.
            SetupDialog();
            return true;
        }

        protected override void OnCleanup()
        {
            // Cleanup runs in reverse order of setup: this dialog's own state is undone first,
            // then the base cleanup runs.
            CleanupDialog();
            base.OnCleanup();
        }

        [Handler]
        private IEnumerator Handler_Anywhere(InputAssistant.PointerClicked msg)
        {
            // isClosable stays false until ShowContents finishes the heart refill, so clicks
            // during the intro are ignored.
            if (!isClosable)
                yield break;

            HapticModule.TriggerHaptic(HapticType.UI);

            // Cleared before Cancel so a second click that arrives before the dialog closes cannot
            // cancel it again.
            isClosable = false;
            Cancel(DialogCancelType.Cancel);
        }

        public static EpisodeStartDialog Show(DialogOptions options = DialogOptions.AutoClose)
        {
            var dialog = new EpisodeStartDialog
            {
                Options = options
            };
            DialogModule.Show(dialog);
            return dialog;
        }

        protected override IEnumerator InAnimation()
        {
            SoundModule.PlaySound("DayStart_jingle");

            // 캐릭터 연출 대기 상태를 위해 비활성상태로 변경 처리

            titleTr.SetActive(false);
            noticeTr.SetActive(false);
            heartTr.SetActive(false);
            // The root is activated while its three children stay hidden, so the fold-in shows the
            // frame and ShowTitle reveals the title separately.
            Tr.SetActive(true);

            yield return ShowContents();
        }

        protected override IEnumerator OutAnimation()
        {
            yield return HideContents();

            // Tr is deactivated only after the fold-out has finished playing.
            Tr.SetActive(false);
        }

        //// Private

        [Injection]
        private HeartStatus heartStatus;

        [SceneObject("UIRoot/DialogCanvas")]
        private Canvas canvas;

        [SceneObject("UIRoot/DialogCanvas/Background")]
        private CanvasGroup backgroundCg;

        [SceneObject("UIRoot/TownMenuCanvas")]
        private Canvas menuCanvas;

        [SceneObject("UIRoot/PlayerStatusCanvas")]
        private Canvas statusCanvas;

        /// <summary>
        /// All delays and durations are in seconds. The delays go through WaitFor.GameSeconds and
        /// the title tween uses TitleAnimation durations.
        /// </summary>
        private const float CHARACTER_ANIMATION_DELAY = 0.2f;

        private const float TITLE_ANIMATION_DURATION = 0.5f;
        /// <summary>
        /// The title scales between 0.3 and 1: it grows in ShowTitle and shrinks back in HideTitle.
        /// </summary>
        private static readonly Vector2 TITLE_START_SCALE = new Vector3(0.3f, 0.3f, 1.0f);

        private const float HEART_STATUS_SHOW_DELAY = 0.2f;
        /// <summary>
        /// RefillHeart waits 0.2 s, shows the heart status for 1 s, flies the hearts, then waits 1
        /// s more before hiding it.
        /// </summary>
        private const float HEART_STATUS_HIDE_DELAY = 1.0f;
        private const float HEART_STATUS_STAY_DURATION = 1.0f;

        private UICharacterEffect uiCharacterEffect;

        /// <summary>
        /// Saved in SetupDialog before the canvas order is changed, and written back in
        /// CleanupDialog.
        /// </summary>
        private int originalSortingOrder;

        private RectTransform titleTr;
        private RectTransform noticeTr;
        private RectTransform heartTr;

        /// <summary>
        /// The three chore handles are kept so that CleanupChore can stop them when the dialog
        /// hides or is cleaned up.
        /// </summary>
        private Chore titleChore;

        private Chore characterChore;

        private Chore heartChore;

        private bool isClosable;

        private void SetupDialog()
        {
            // Status UI input is turned off while the popup is up; CleanupDialog turns it back on.
            new PlayerStatus.SetEnableCall { Enable = false }.Dispatch();

            this.originalSortingOrder = this.canvas.sortingOrder;
            // Example: status canvas order 10 and menu canvas order 5 give Min = 5, so the dialog
            // canvas gets 4 and draws beneath both canvases.
            this.canvas.sortingOrder = Math.Min(this.statusCanvas.sortingOrder, this.menuCanvas.sortingOrder) - 1;

            this.uiCharacterEffect = new UICharacterEffect();
            this.uiCharacterEffect.Setup();

            this.titleTr = this.Tr.FindChildByPath<RectTransform>("Title");
            this.noticeTr = this.Tr.FindChildByPath<RectTransform>("Notice");
            // The heart child under Slate is the start point that heartStatus uses to spawn the
            // flying hearts.
            this.heartTr = this.Tr.FindChildByPath<RectTransform>("Slate/Heart");
        }

        private void CleanupDialog()
        {
            new PlayerStatus.SetEnableCall { Enable = true }.Dispatch();

            // The children are hidden again so that a later show starts from the same hidden state
            // that InAnimation expects.
            this.titleTr.SetActive(false);
            this.noticeTr.SetActive(false);
            this.heartTr.SetActive(false);

            this.canvas.sortingOrder = this.originalSortingOrder;

            if (this.uiCharacterEffect != null)
                this.uiCharacterEffect.Cleanup();

            CleanupChore();
        }

        private void CleanupChore()
        {
            // Each field is passed by ref, so the helper can stop its chore and reset the field
            // itself.
            Melvezo.Smart.Cleanup(ref this.titleChore);
            Melvezo.Smart.Cleanup(ref this.characterChore);
            Melvezo.Smart.Cleanup(ref this.heartChore);
        }

        private IEnumerator ShowContents()
        {
            // The title and character chores are started without waiting, so they run alongside
            // the fold-in below.
            this.titleChore = Chore.Execute(this.ShowTitle);
            this.characterChore = Chore.Execute(this.ShowCharacter);

            // UI 애니메이션 재생

            yield return DialogAnimation.FoldIn(Tr, backgroundCg, true);

            // UI 애니메이션 완료 후 하트 충전 연출

            this.heartChore = Chore.Execute(this.RefillHeart);

            // Only the heart chore is awaited; the title and character chores may still be running
            // at this point.
            yield return this.heartChore;

            this.isClosable = true;

            this.noticeTr.SetActive(true);
        }

        private IEnumerator HideContents()
        {
            // Stops any show chores still running, such as an unfinished refill, so they do not
            // fight the hide tweens over the same transforms.
            CleanupChore();

            this.titleChore = Chore.Execute(this.HideTitle);
            this.characterChore = Chore.Execute(this.HideCharacter);

            yield return DialogAnimation.FoldOut(Tr, backgroundCg, true);

            // The scale is reset to one so the next show does not start from whatever scale the
            // fold-out left behind.
            this.Tr.localScale = Vector3.one;
        }

        private IEnumerator ShowCharacter()
        {
            if (this.uiCharacterEffect != null)
            {
                yield return WaitFor.GameSeconds(CHARACTER_ANIMATION_DELAY);

                new UICharacterEffect.Show
                {
                    // The characters are drawn two orders above the dialog canvas, which is itself
                    // one below the status and menu canvases.
                    SortingOrder = this.canvas.sortingOrder + 2,
                }.Dispatch();

                // The animation request is sent only after the effect reports Shown, so it is not
                // sent before the characters exist.
                yield return WaitFor.Message<UICharacterEffect.Shown>();

                new UICharacterEffect.Animation
                {
                    LeftCharacter = CharacterAnimation.AnimType.Success,
                    RightCharacter = CharacterAnimation.AnimType.Success,
                }.Dispatch();
            }
        }

        private IEnumerator RefillHeart()
        {
            yield return WaitFor.GameSeconds(HEART_STATUS_SHOW_DELAY);

            new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.Heart }.Dispatch();

            yield return WaitFor.GameSeconds(HEART_STATUS_STAY_DURATION);

            SoundModule.PlaySound("EpisodeClear");

            // Example: MAX_COUNT 5 and current count 2 give 3 hearts to fly. When the hearts are
            // already full, the fly step is skipped, but the hide delay and the status hide still
            // run.
            var missingValue = Heart.MAX_COUNT - Heart.CurrentState.Count;
            if (0 < missingValue)
                yield return this.heartStatus.FlyAndAddHeart(this.heartTr, missingValue, this.FlyToTargetTween);

            yield return WaitFor.GameSeconds(HEART_STATUS_HIDE_DELAY);

            new PlayerStatus.SetVisibleCall { VisibleStatus = StatusType.None }.Dispatch();
        }

        private IEnumerator FlyToTargetTween(RectTransform cloned, RectTransform target)
        {
            var positionFrom = cloned.position;
            // The pop target is a random offset from the start: x within ±0.25 and y within 0.5 ±
            // 0.15 world units.
            var positionTo = positionFrom + new Vector3(UnityEngine.Random.Range(-0.25f, 0.25f), 0.5f + UnityEngine.Random.Range(-0.15f, 0.15f), 0);
            var scaleFrom = Vector3.zero;
            var sizeFrom = cloned.sizeDelta;

            // Phase one lasts 0.4 s. BackOut overshoots past 1, and LerpUnclamped keeps that
            // overshoot, so position, scale and size bounce slightly past their targets.
            var tracker = TimeTracker.Create(0.4f, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                var t = Easing.BackOut(tracker.IntervalRate01);

                cloned.position = Vector3.LerpUnclamped(positionFrom, positionTo, t);
                cloned.localScale = Vector3.LerpUnclamped(scaleFrom, target.localScale, t);
                cloned.sizeDelta = Vector2.LerpUnclamped(sizeFrom, target.sizeDelta, t);

                yield return WaitFor.Update();
            }

            // A 0.2 s pause follows before phase two starts from wherever the bounce ended.
            yield return WaitFor.GameSeconds(0.2f);

            positionFrom = cloned.position;
            tracker = TimeTracker.Create(0.5f, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                // Phase two lasts 0.5 s. QuartIn accelerates toward the target, and
                // target.position is read every frame, so the heart follows the target if it
                // moves.
                var t = Easing.QuartIn(tracker.IntervalRate01);

                cloned.position = Vector3.LerpUnclamped(positionFrom, target.position, t);

                yield return WaitFor.Update();
            }
        }

        private IEnumerator HideCharacter()
        {
            if (this.uiCharacterEffect != null)
            {
                new UICharacterEffect.Animation
                {
                    LeftCharacter = CharacterAnimation.AnimType.Standing,
                    RightCharacter = CharacterAnimation.AnimType.Standing,
                }.Dispatch();

                new UICharacterEffect.Hide().Dispatch();

                yield return WaitFor.Message<UICharacterEffect.Hidden>();
            }
        }

        private IEnumerator ShowTitle()
        {
            // The title is activated before the tween so the scale-up is visible from its 0.3
            // start.
            this.titleTr.SetActive(true);

            yield return TweenAnimation.Play(new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Scale,
                EasingFunc = Easing.BackOut,
                RectTr = this.titleTr,
                ScaleFrom = TITLE_START_SCALE,
                ScaleTo = Vector3.one,
                Duration = TITLE_ANIMATION_DURATION,
            });
        }

        private IEnumerator HideTitle()
        {
            yield return TweenAnimation.Play(new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Scale,
                EasingFunc = Easing.BackIn,
                RectTr = this.titleTr,
                ScaleFrom = Vector3.one,
                ScaleTo = TITLE_START_SCALE,
                Duration = TITLE_ANIMATION_DURATION,
            });

            // The title is deactivated only after the shrink finishes, which matches the hidden
            // state InAnimation sets.
            this.titleTr.SetActive(false);
        }
    }
}
