/*
 * Shows a town bar with the current nonstop event's progress: a row of film icons for the phase's
 * levels, plus a gift box. SetProgressUI redraws the bar from the data manager's phase and level
 * without animation. It runs on setup, on data updates and on SetEventProgressCall.
 * UpdateProgressCall instead shows the menu, plays a clear, fail or gift-box animation, hides the
 * menu again unless asked not to, and then dispatches UpdateProgressCompleted. The two click
 * handlers open the event info, the event-end notice or a reward bubble for the next phase.
 */
using System;
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;
using MT.Model;

namespace MT
{
    public class NonstopEventInfoMenu : MenuEntity
    {
        /// <summary>
        /// Asks for an immediate, non-animated redraw of the progress bar.
        /// </summary>
        public class SetEventProgressCall : MessageBase { }
        /// <summary>
        /// Asks for an animated progress update; with KeepMenuShown set, the menu stays up after
        /// the animation instead of sliding back out.
        /// </summary>
        public class UpdateProgressCall : MessageBase
        {
            public ProgressUIType ProgressUIType;
            public bool KeepMenuShown;
        }
        /// <summary>
        /// Dispatched once an UpdateProgressCall has fully finished, so the sender can wait on it.
        /// </summary>
        public class UpdateProgressCompleted : MessageBase { }

        /// <summary>
        /// Picks which animation UpdateProgressUI plays: Film for a level result, Giftbox for a
        /// phase reward.
        /// </summary>
        public enum ProgressUIType
        {
            Film,
            Giftbox,
        }

        /// <summary>
        /// The three per-phase tables are indexed by the current phase, so the phase must be 0, 1
        /// or 2; phase 0 gives a 400-wide bar and phases 1 and 2 give 530.
        /// </summary>
        private static readonly float[] MENU_WIDTH = new[] { 400f, 530f, 530f };
        private static readonly float[] ICON_GAP = new[] { 70f, 70f, 70f };
        private static readonly float[] ICON_SCALE = new[] { 1f, 1f, 1f };

        [SceneObject("UIRoot/TownMenuCanvas/NonstopEventInfo")]
        public override RectTransform RectTr { get; protected set; }
        [SceneObject("UIRoot/TownMenuCanvas/NonstopEventInfo")]
        public override Button Button { get; protected set; }
        [SceneObject("UIRoot/TownMenuCanvas/NonstopEventInfo/ProgressBar")]
        private RectTransform progressBar;
        [SceneObject("UIRoot/TownMenuCanvas/NonstopEventInfo/ProgressBar/Giftbox")]
        private RectTransform giftbox;
        [SceneObject("UIRoot/Camera")]
        private Camera camera;

        [Injection]
        private NonstopEventModule module;
        [Injection]
        private NonstopEventDataManager dataManager;
        [Injection]
        private CharacterViewModule characterViewModule;
        [Injection]
        private TownPopupSequenceModule townPopupSequenceModule;

        public override MenuType MenuType => MenuType.NonstopEventInfo;

        protected override bool OnSetup()
        {
            // Draws the bar before base setup runs, so it has the right layout from the start.
            SetProgressUI();

            return base.OnSetup();
        }

        [Handler("TownMenuCanvas/InfoBtn", ChoreScheme.Single)]
        private IEnumerator Handler_InfoBtn(InputAssistant.Clicked msg)
        {
            if (!IsVisible)
                yield break;

            SoundModule.PlaySound("ButtonClick");

            // While the event runs, the button shows the event info; otherwise it shows the
            // event-end notice for the same event id.
            if (module.IsEventAvailable())
            {
                yield return module.NoticeEventInfo(module.CurrentEventId);
            }
            else
            {
                yield return module.NoticeEventEnd(module.CurrentEventId);
            }
        }

        [Handler("TownMenuCanvas/Giftbox", ChoreScheme.Single)]
        private IEnumerator Handler_Giftbox(InputAssistant.Clicked msg)
        {
            if (!IsVisible)
                yield break;

            // Clicks are ignored while the event's enter process is running.
            if (module.IsEnterProcessRunning())
                yield break;
            
            SoundModule.PlaySound("ButtonClick");
            
            if (module.IsEventAvailable())
            {
                // Looks up the reward for the next phase (Phase + 1, so phase 0 asks for 1). It
                // stops quietly when that reward has no id or no server items.
                var rewardItem = EventRewardDB.Get(dataManager.EventInfo.Id, dataManager.EventInfo.Type, dataManager.CurrentProgress.Phase + 1);
                if (rewardItem.Id.IsNullOrEmpty() || rewardItem.ServerItems == null || rewardItem.ServerItems.Count == 0)
                    yield break;

                // The bubble is placed just above and right of the gift box, and its text gets the
                // same Phase + 1 number.
                RewardBubble.Show(new RewardBubble.Option
                {
                    RewardItems = rewardItem.ServerItems,
                    Style = RewardBubble.Style.Upper,
                    TipDir = RewardBubble.TipDir.Left,
                    Position = giftbox.position + new Vector3(0.015f, 0.1f),
                    Scale = 1f,
                    Text = string.Format(I18N.GetText("desc_studioReward_3"), dataManager.CurrentProgress.Phase + 1),
                });
            }
            else
            {
                yield return module.NoticeEventEnd(module.CurrentEventId);
            }
        }

        [Handler]
        private void Handler(NonstopEventDataManager.EventDataUpdated msg)
        {
            SetProgressUI();
        }

        [Handler]
        private void Handler(TownPopupSequenceModule.Finished msg)
        {
            SetVisible(MenuType.ToString(), true);
        }

        [Handler]
        private void Handler(NonstopEventModule.EnterProcessCompleted msg)
        {
            // Shows the menu only if the town popup sequence has already ended; otherwise the
            // Finished handler shows it later.
            if (townPopupSequenceModule.Current == TownPopupSequenceModule.Sequence.End)
                SetVisible(MenuType.ToString(), true);
        }

        [Handler]
        private void Handler(SetEventProgressCall call)
        {
            SetProgressUI();
        }

        [Handler(ChoreScheme.SingleManaged)]
        private IEnumerator Handler(UpdateProgressCall call)
        {
            // Runs as a single managed chore, and the completion message goes out only after every
            // animation and the optional hide are done.
            yield return UpdateProgressUI(call.ProgressUIType, call.KeepMenuShown);
            new UpdateProgressCompleted().Dispatch();
        }

        protected override void Show()
        {
            // Y 20 is the shown position and Y -140 the hidden one; the animations move between
            // these same two values.
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(20f);
        }

        protected override void Hide()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideY(-140f);
        }

        /// <summary>
        /// Slides in over 0.3 s with a back-out ease. The unclamped lerp lets the bar overshoot
        /// past Y 20 before it settles.
        /// </summary>
        protected override IEnumerator ShowAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideY(-140f);
            var to = RectTr.anchoredPosition.OverrideY(20f);

            var tracker = TimeTracker.Create(0.3f);
            while (!tracker.IsIntervalOver)
            {
                var t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            // Snaps to the exact end point, since the last frame's rate may stop short of 1.
            RectTr.anchoredPosition = to;
        }

        protected override IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideY(20f);
            var to = RectTr.anchoredPosition.OverrideY(-140f);

            var tracker = TimeTracker.Create(0.15f);
            while (!tracker.IsIntervalOver)
            {
                var t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }

        private void SetProgressUI()
        {
            // Leaves the bar as it is when no event is available, so the phase and level are never
            // read then.
            if (!module.IsEventAvailable())
                return;

            var phase = dataManager.CurrentProgress.Phase;
            var level = dataManager.CurrentProgress.Level;

            // Only the width changes with the phase; the height is kept.
            RectTr.sizeDelta = RectTr.sizeDelta.OverrideX(MENU_WIDTH[phase]);

            foreach (RectTransform rectTr in progressBar)
            {
                // Resets the gift box to its closed look, undoing any earlier phase-clear
                // animation.
                if (rectTr.name == "Giftbox")
                {
                    rectTr.FindChildByName<RectTransform>("normal").SetActive(true);
                    rectTr.FindChildByName<RectTransform>("open").SetActive(false);
                    continue;
                }

                // Other children must be named like "Film_3": the part after the underscore is the
                // slot index. A name with no underscore, or with a non-number there, is skipped.
                var elements = rectTr.name.Split('_');
                if (elements.IsNullOrEmpty() || elements.Length < 2)
                    continue;

                int index = elements[1].ToInt(-1);
                if (index == -1)
                    continue;

                // A slot shows only if its index is below the phase's level count. Slots below the
                // current level show the roll (done) and the rest show the case; for example, with
                // level 2, slots 0 and 1 show rolls and slot 2 shows a case.
                rectTr.SetActive(index < NonstopEventDataManager.EVENT_PHASE_LEVEL_COUNT[phase]);
                rectTr.FindChildByName("Roll").SetActive(index < level);
                rectTr.FindChildByName("Case").SetActive(level <= index);
                // Slots are spaced by the phase's gap, so slot 3 sits at x 210 with the 70 gap.
                rectTr.anchoredPosition = rectTr.anchoredPosition.OverrideX(ICON_GAP[phase] * index);
                rectTr.localScale = Vector3.one * ICON_SCALE[phase];
            }
        }

        private IEnumerator UpdateProgressUI(ProgressUIType progressUIType, bool keepMenuShown)
        {
            // Forces the menu visible and waits for Showed if it is still sliding in, so the
            // animation plays on a fully shown bar.
            SetVisible(MenuType.ToString(), true, true);
            if (CurrentState == State.Showing)
            {
                yield return WaitFor.Message<Showed>();
            }

            // A Giftbox update animates only on the last level; on other levels it plays nothing.
            switch (progressUIType)
            {
                case ProgressUIType.Film:
                {
                    if (dataManager.CurrentProgress.IsStageCleared)
                    {
                        yield return ShowLevelClearAnimation();
                    }
                    else
                    {
                        yield return ShowLevelFailAnimation(0.2f);
                    }

                    break;
                }
                case ProgressUIType.Giftbox:
                {
                    if (dataManager.IsLastLevel())
                    {
                        yield return ShowPhaseClearAnimation();
                    }

                    break;
                }
            }

            // Hides the menu again and waits for Hidden, so the completion message is sent only
            // after the slide-out ends.
            if (!keepMenuShown)
            {
                SetVisible(MenuType.ToString(), true, false);
                if (CurrentState == State.Hiding)
                {
                    yield return WaitFor.Message<Hidden>();
                }
            }
        }

        private IEnumerator ShowLevelClearAnimation()
        {
            // Uses the slot whose index equals the current level. It first flies a copy of that
            // slot's roll image into place, then plays CaseToRoll and waits for the length of the
            // Film_Ani clip.
            var film = progressBar.FindChildByName<RectTransform>("Film_" + dataManager.CurrentProgress.Level);
            yield return FlyFilmToTarget(film.FindChildByPath<RectTransform>("Roll/Image"), film);

            var animator = film.GetComponent<Animator>();
            animator.Play("CaseToRoll");
            yield return WaitFor.GameSeconds(TownUtility.GetAnimationClipLength(animator, "Film_Ani"));
        }

        private IEnumerator ShowLevelFailAnimation(float timeGap)
        {
            float animationLength = 0f;
            // Turns the filled slots back to cases from the newest down. For example, with level 3
            // and a 0.2 s gap, Film_2 starts at 0 s, Film_1 at 0.2 s and Film_0 at 0.4 s. With
            // level 0 nothing is scheduled.
            for (int i = dataManager.CurrentProgress.Level - 1; 0 <= i; --i)
            {
                var filmAnimator = progressBar.FindChildByName<Animator>("Film_" + i);

                // filmAnimator is declared inside the loop, so each delayed call captures its own
                // animator, not the last one.
                DPC.Reserve((dataManager.CurrentProgress.Level - 1 - i) * timeGap, () =>
                {
                    filmAnimator.Play("RollToCase");
                });

                // Only the newest slot's clip length is counted, since the later starts are
                // covered by the gap total added below.
                if (i == dataManager.CurrentProgress.Level - 1)
                {
                    animationLength += TownUtility.GetAnimationClipLength(filmAnimator, "Film_Aniback");
                }
            }
            // The total wait is the clip length plus the last start delay; with level 3 that is
            // the clip length plus 0.4 s.
            animationLength += (dataManager.CurrentProgress.Level - 1) * timeGap;

            yield return WaitFor.GameSeconds(animationLength);
        }

        private IEnumerator ShowPhaseClearAnimation()
        {
            // Swaps the closed gift box for the open one and waits for the length of the
            // NonstopEvent_Giftbox clip on that object's animator.
            var normalGift = progressBar.FindChildByPath<RectTransform>("Giftbox/normal");
            var openGiftAnimator = progressBar.FindChildByPath<Animator>("Giftbox/open");
            normalGift.SetActive(false);
            openGiftAnimator.gameObject.SetActive(true);

            yield return WaitFor.GameSeconds(TownUtility.GetAnimationClipLength(openGiftAnimator, "NonstopEvent_Giftbox"));
        }
        
        private IEnumerator FlyFilmToTarget(RectTransform targetTr, RectTransform parentTr)
        {
            // The flying copy is a clone placed under the slot, so the real image stays put and
            // the clone can be destroyed afterwards; the CanvasGroup lets its alpha fade.
            var cloned = UnityEngine.Object.Instantiate(targetTr, parentTr);
            var canvasGroup = cloned.GetOrAddComponent<CanvasGroup>();
            
            var character = characterViewModule.FindCharacter("justin");
            // The flight starts at a named bone of a town character, converted from screen to
            // world space by the UI camera and then nudged by a small offset.
            var characterPosition = camera.ScreenToWorldPoint(character.CalcScreenPoint("arm-lower-rear"));
            
            var positionFrom = characterPosition + new Vector3(0.01f, -0.1f);
            var scaleFrom = new Vector3(0.65f, 0.65f, 1f);
            var alphaFrom = 0.7f;

            var diffMagnitude = (targetTr.position - positionFrom).magnitude;
            
            // Each frame over 0.5 s, the clone moves on a straight line toward the target's
            // current position, so it still arrives if the target moves.
            var tracker = TimeTracker.Create(0.5f);
            while (!tracker.IsIntervalOver)
            {
                var t = Easing.Linear(tracker.IntervalRate01);
                cloned.position = Vector3.LerpUnclamped(positionFrom, targetTr.position, t);

                // PingPong with length 0.5 rises from 0 to 0.5 at mid-flight and returns to 0, so
                // the extra offset bends the path up and to the left and is zero at both ends. Its
                // size scales with the start distance: a quarter of it upward and 40% of it
                // leftward.
                var t2 = Easing.BackOut(Mathf.PingPong(tracker.IntervalRate01, 0.5f));
                cloned.position += new Vector3()
                {
                    x = t2 * -(diffMagnitude * 0.4f),
                    y = t2 * (diffMagnitude / 4f)
                };

                t = Easing.Linear(tracker.IntervalRate01);
                // At the same time, the scale grows from 0.65 to 1 and the alpha from 0.7 to 1.
                cloned.localScale = Vector2.LerpUnclamped(scaleFrom, Vector3.one, t);
                canvasGroup.alpha = Mathf.Lerp(alphaFrom, 1f, t);

                yield return WaitFor.Update();
            }

            // The clone is removed on arrival, and the end sound marks the hand-off to the slot's
            // own animation.
            UnityEngine.Object.Destroy(cloned.gameObject);
            SoundModule.PlaySound("QuestStarFlyEnd");
        }
    }
}
