/*
 * Town-menu button for a limited costume sale, visible only while the event module reports an
 * active Halloween or Saint Patrick event. Its visibility check stops any running timer. When the
 * menu may show and a sale is active, it starts a chore that writes the remaining time every game
 * second and hides the menu once the sale ends. A click opens the dialog of whichever event is
 * active and waits for it to close. Event info updates rerun the visibility check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    /// <summary>
    /// 기간 한정 코스튬(할로윈, 성 패트릭) 판매 메뉴
    /// </summary>
    public class LimitedCostumeMenu : MenuEntity
    {
        public const string HALLOWEEN_EVENT_TYPE = "HalloweenEvent";
        public const string SAINT_PATRICK_EVENT_TYPE = "SaintPatrickEvent";

        public static bool NeedAutoPopUp = false;

        [SceneObject("UIRoot/TownMenuCanvas/LimitedCostume")]
        public override RectTransform RectTr { get; protected set; }
        [SceneObject("UIRoot/TownMenuCanvas/LimitedCostume")]
        public override Button Button { get; protected set; }
        [SceneObject("UIRoot/TownMenuCanvas/LimitedCostume/Timer/Text")]
        private Text timeText = default;

        [Injection] private EventModule eventModule = default;

        [Managed] private Chore timerChore = default;

        public override MenuType MenuType => MenuType.LimitedCostume;

        /// <summary>
        /// Each read opens a new dialog. The Saint Patrick dialog is chosen only when that event is
        /// the active one; otherwise the Halloween dialog opens, even when no event is active.
        /// </summary>
        public Dialog ShowEventDialog
        {
            get
            {
                if (GetEventInfo()?.Type == SAINT_PATRICK_EVENT_TYPE)
                    return SaintPatrickEventDialog.Show();
                return HalloweenEventDialog.Show();
            }
        }

        protected override bool OnSetup()
        {
            // The old timer is cleaned up on every check, so repeated checks never leave two
            // timers running.
            CheckVisibleCondition = value =>
            {
                Smart.Cleanup(ref timerChore);
                if (value && IsOnSale())
                {
                    timerChore = Chore.Execute(TimerChore);
                    return true;
                }

                return false;
            };

            return base.OnSetup();
        }

        protected override void OnCleanup()
        {
            CheckVisibleCondition = null;
            base.OnCleanup();
        }

        [Handler("TownMenuCanvas/LimitedCostume", ChoreScheme.Single)]
        private IEnumerator Handler(InputAssistant.Clicked msg)
        {
            if (!IsVisible)
                yield break;

            SoundModule.PlaySound("ButtonClick");
            SelectedMsg.Dispatch();

            yield return ShowEventDialog.WaitForClose();
        }

        [Handler]
        private void Handler(EventModule.EventInfoUpdated msg)
        {
            RefreshVisible();
        }

        public bool IsOnSale()
        {
            return GetEventInfo() != null;
        }

        public TimeSpan GetRemainTimeSpan()
        {
            var info = GetEventInfo();
            if (info == null)
                return TimeSpan.Zero;

            // Clamped at zero: an event that ended 30 seconds ago returns TimeSpan.Zero rather
            // than a negative span.
            var remain = info.UtcEnd - TimeModule.UtcNow();
            return remain < TimeSpan.Zero ? TimeSpan.Zero : remain;
        }

        public bool IsAllCollected()
        {
            // With no active event, the Halloween list is checked. Returns false at the first
            // costume missing from the collected set, and true only when every item of every entry
            // has been collected.
            var items = GetEventInfo()?.Type == SAINT_PATRICK_EVENT_TYPE ? SaintPatrickEventDialog.EVENT_ITMES : HalloweenEventDialog.EVENT_ITMES;
            foreach (var itemInfo in items)
            {
                foreach (var item in itemInfo.Items)
                {
                    if (!CostumeStorage.CollectCostumes.Contains(item))
                        return false;
                }
            }

            return true;
        }

        private EventInfoRow GetEventInfo()
        {
            // Halloween takes priority: when both events are active, the Saint Patrick one is not
            // used.
            return eventModule.GetActiveEvent(HALLOWEEN_EVENT_TYPE) ?? eventModule.GetActiveEvent(SAINT_PATRICK_EVENT_TYPE);
        }

        private IEnumerator TimerChore()
        {
            // Ticks once per game second while the sale lasts; the loop ends on the first tick
            // after GetEventInfo returns null.
            while (IsOnSale())
            {
                TextExForLocalize.SetLocalizedTimeSpanShort(timeText, GetRemainTimeSpan());
                yield return WaitFor.GameSeconds(1f);
            }

            // After the sale ends, visibility is refreshed with false so the menu hides.
            yield return Exitable.Action(() => { RefreshVisible(false); });
        }

        protected override void Show()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(-52f);
        }

        protected override void Hide()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(140f);
        }

        protected override IEnumerator ShowAnimation()
        {
            // The slide starts from the hidden x of 140 whatever the current position, and BackOut
            // may carry it past -52 before the final assignment.
            var from = RectTr.anchoredPosition.OverrideX(140f);
            var to = RectTr.anchoredPosition.OverrideX(-52f);

            var tracker = TimeTracker.Create(0.3f);
            while (!tracker.IsIntervalOver)
            {
                var t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }

        protected override IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideX(-52f);
            var to = RectTr.anchoredPosition.OverrideX(140f);

            var tracker = TimeTracker.Create(0.15f);
            while (!tracker.IsIntervalOver)
            {
                var t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }
    }
}
