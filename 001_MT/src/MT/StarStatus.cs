/*
 * Drives the star counter in the player status bar. It shows either the live synced star total or
 * a fixed value set by the caller, and it slides in and out through the StatusEntity state
 * machine. A click plays a sound and sends Selected; outside the town tutorial it also opens a
 * description dialog while the town canvas is blocked. FlyToTarget starts one staggered chore per
 * star and ends when all of them have finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using UnityEngine.UI;
using MT.Common;

namespace MT
{
    public class StarStatus : StatusEntity
    {
        [SceneObject("UIRoot/PlayerStatusCanvas/StarStatus")]
        public override RectTransform RectTr { get; protected set; }

        [SceneObject("UIRoot/PlayerStatusCanvas/StarStatus")]
        public override Button Button { get; protected set; }

        [SceneObject("UIRoot/PlayerStatusCanvas/StarStatus/Text")]
        Text starText;

        [SceneObject("UIRoot/PlayerStatusCanvas/StarStatus/Image")]
        RectTransform starImageTr;

        const float STAR_FLYING_DELAY = 0.15f;
        const float STAR_FLYING_DURATION = 0.85f;

        public override StatusType StatusType { get { return StatusType.Star; } }

        public bool IsTrackMode { get; private set; }
        public int Star { get; private set; }

        protected override bool OnSetup()
        {
            // Track mode is set before base setup, so the text shows the current total from the
            // start.
            SetTrackMode(true);
            return base.OnSetup();
        }

        [Handler("PlayerStatusCanvas/StarStatus")]
        void Handler(InputAssistant.Clicked msg)
        {
            // Clicks on a hidden panel are ignored.
            if (false == IsVisible)
                return;

            SoundModule.PlaySound("ButtonClick");
            SelectedMsg.Dispatch();

            // During the town tutorial the click still counts as a selection, but no dialog opens.
            if( TownTutorial.IsRunning())
                return;

            Chore.Execute(ShowNoticeDialog);
        }

        [Handler]
        void Handler(Inventory.ItemUpdated msg)
        {
            if (msg.Type == ServerItemType.Star)
                UpdateValue();
        }

        public IEnumerator FlyToTarget(RectTransform targetTr, int count)
        {
            // A zero or negative count ends at once, with no sound and no clones.
            if (count <= 0)
                yield break;

            var choreSignals = new List<ChoreSignal>();
            for (int i = 0; i < count; i++)
            {
                // Star i waits i × 0.15 seconds. With count 3, stars leave at 0, 0.15 and 0.3
                // seconds, and the last one lands at 1.15 seconds.
                var chore = Chore.Execute(FlyToTargetImpl(targetTr, i * STAR_FLYING_DELAY));
                choreSignals.Add((ChoreSignal)WaitFor.Chore(chore));
            }
            yield return WaitFor.All<ChoreSignal>(choreSignals);
        }

        public override RectTransform GetIconTransform()
        {
            return starImageTr.RectTransform();
        }

        /// <summary>
        /// With track mode off, customValue is shown as given and star item updates do not change
        /// it. With track mode on, customValue is replaced at once by the synced total.
        /// </summary>
        public void SetTrackMode(bool isTrackMode, int customValue = 0)
        {
            IsTrackMode = isTrackMode;
            Star = customValue;
            UpdateValue();
        }

        protected override IEnumerator ShowAnimation()
        {
            // Only y changes: the panel drops from 70 to -20 over 0.3 seconds with BackOut easing.
            var from = RectTr.anchoredPosition.OverrideY(70);
            var to = RectTr.anchoredPosition.OverrideY(-20);

            var tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
            while (false == tracker.IsIntervalOver)
            {
                var t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }
            // Snaps to the end point in case the last frame stopped short of it.
            RectTr.anchoredPosition = to;
        }

        protected override IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideY(-20);
            var to = RectTr.anchoredPosition.OverrideY(70);

            // The hide slide reuses STAR_FLYING_DELAY as its length, so it moves linearly back up
            // to 70 over 0.15 seconds.
            var tracker = TimeTracker.Create(STAR_FLYING_DELAY, ClockType.UnityFrameTime);
            while (false == tracker.IsIntervalOver)
            {
                var t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }
            RectTr.anchoredPosition = to;
        }

        void UpdateValue()
        {
            if (IsTrackMode)
                Star = SyncResources.Star;

            // When starText is unassigned only the text is skipped; Star is still updated.
            if (starText != null)
                TextExForLocalize.SetText(starText, Star.ToString());
        }

        IEnumerator ShowNoticeDialog()
        {
            // The town canvas stays blocked until the dialog closes.
            TownCanvasController.SetBlockStatus(true);
            var dialog = ImagePrefabDialog.Show("UI/StarDescDialog", DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
            yield return DialogEx.WaitForClose(dialog);
            TownCanvasController.SetBlockStatus(false);

        }

        IEnumerator FlyToTargetImpl(RectTransform targetTr, float delay = 0f)
        {
            if (0f < delay)
                yield return WaitFor.Seconds(delay);

            SoundModule.PlaySound("QuestStarFlyBegin");

            // A copy of the icon does the flying, so the real icon stays in place.
            var cloned = UnityEngine.Object.Instantiate(starImageTr, starImageTr.parent);
            var positionFrom = starImageTr.position;
            // The copy starts at 1.5 times the icon size, scaled by the panel's local scale, and
            // changes linearly to the target's sizeDelta.
            var sizeFrom = new Vector2(cloned.sizeDelta.x * RectTr.localScale.x * 1.5f, cloned.sizeDelta.y * RectTr.localScale.y * 1.5f);
            var diffMagnitude = (targetTr.position - positionFrom).magnitude;

            var tracker = TimeTracker.Create(STAR_FLYING_DURATION, ClockType.UnityFrameTime);
            while (!tracker.IsIntervalOver)
            {
                // 포지션
                var t = Easing.Linear(tracker.IntervalRate01);
                cloned.position = Vector3.LerpUnclamped(positionFrom, targetTr.position, t);

                // 좌우로 살살 흔들리는 것도 추가
                t = Easing.BackOut(Mathf.PingPong(tracker.IntervalRate01, 0.5f));
                cloned.position += new Vector3()
                {
                    x = t * -(diffMagnitude*0.5f),
                    y = t * (diffMagnitude/4),
                    z = 0,
                };

                // 사이즈
                t = Easing.Linear(tracker.IntervalRate01);
                cloned.sizeDelta = Vector2.LerpUnclamped(sizeFrom, targetTr.sizeDelta, t);

                yield return WaitFor.Update();
            }
            UnityEngine.Object.Destroy(cloned.gameObject);

            // The pickup effect is parented to the status canvas and moved to the UI layer so that
            // it appears at the target.
            var fx = FXPlayer.PlayOneShot("FX/Prefab/Fx_coin_get_01", targetTr.position, 1f, parent: "UIRoot/PlayerStatusCanvas");
            if (fx != null)
            {
                fx.Fx.SetLayer("UI", true);
                fx.Fx.position = targetTr.position;
            }
            SoundModule.PlaySound("QuestStarFlyEnd");
        }
    }
}
