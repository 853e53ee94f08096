/*
 * Status-bar entry that shows the player's event ticket count and opens a ticket description
 * dialog when clicked. The value refreshes whenever the inventory reports an event ticket change.
 * In track mode it mirrors SyncResources.EventTicket, and otherwise it shows a fixed value set by
 * the caller. The entry slides in and out vertically, and its horizontal position can be moved but
 * is reset on cleanup.
 */
using System;
using System.Collections;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class EventTicketStatus : StatusEntity
    {
        [SceneObject("UIRoot/PlayerStatusCanvas/EventTicketStatus")]
        public override RectTransform RectTr { get; protected set; }

        [SceneObject("UIRoot/PlayerStatusCanvas/EventTicketStatus")]
        public override Button Button { get; protected set; }

        [SceneObject("UIRoot/PlayerStatusCanvas/EventTicketStatus/Text")]
        private Text eventTicketText;

        [SceneObject("UIRoot/PlayerStatusCanvas/EventTicketStatus/Image")]
        private Image eventTicketImageTr;

        public override StatusType StatusType => MT.StatusType.EventTicket;

        public bool IsTrackMode { get; private set; }

        public int EventTicketValue { get; private set; }

        /// <summary>
        /// The X position captured at setup, so that OnCleanup can undo any SetPositionX shift.
        /// </summary>
        private float originalPositionX;

        protected override bool OnSetup()
        {
            // Setup always starts in track mode, so the text shows the synced ticket count
            // immediately.
            SetTrackMode(true);
            originalPositionX = this.RectTr.anchoredPosition.x;
            return base.OnSetup();
        }

        protected override void OnCleanup()
        {
            this.RectTr.anchoredPosition = this.RectTr.anchoredPosition.OverrideX(this.originalPositionX);
            base.OnCleanup();
        }

        [Handler("PlayerStatusCanvas/EventTicketStatus")]
        private void Handler(InputAssistant.Clicked msg)
        {
            // Clicks on a hidden entry are ignored entirely, with no sound or selection message.
            if (IsVisible == false)
                return;

            SoundModule.PlaySound("ButtonClick");
            // The selection message goes out even during the town tutorial. Only the notice dialog
            // is suppressed.
            SelectedMsg.Dispatch();

            if (TownTutorial.IsRunning())
            {
                return;
            }

            Chore.Execute(ShowNoticeDialog);
        }

        [Melvezo.Handler]
        private void Handler(Inventory.ItemUpdated msg)
        {
            // Only event ticket updates refresh the text, and other item types are ignored.
            if(msg.Type == ServerItemType.EventTicket) {
                UpdateValue();
            }
        }

        public void SetPositionX(float value)
        {
            this.RectTr.anchoredPosition = this.RectTr.anchoredPosition.OverrideX(value);
        }

        public override RectTransform GetIconTransform()
        {
            return eventTicketImageTr.RectTransform();
        }

        public void SetTrackMode(bool isTrackMode, int customValue = 0)
        {
            IsTrackMode = isTrackMode;
            // customValue is stored even in track mode, but UpdateValue then overwrites it with
            // the synced count. It is only displayed when tracking is off.
            EventTicketValue = customValue;
            UpdateValue();
        }

        public IEnumerator ShowNoticeDialog()
        {
            // Town canvas input is blocked while the dialog is open and unblocked after it closes.
            TownCanvasController.SetBlockStatus(true);

            var dialog = ImagePrefabDialog.Show("UI/TicketDescDialog", DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);

            yield return DialogEx.WaitForClose(dialog);

            TownCanvasController.SetBlockStatus(false);
        }

        /// <summary>
        /// Drops from y = 70 to y = -20 over 0.3 seconds. BackOut combined with LerpUnclamped lets
        /// t exceed 1, so the entry overshoots past -20 before settling.
        /// </summary>
        protected override IEnumerator ShowAnimation()
        {
            Vector2 from = RectTr.anchoredPosition.OverrideY(70f);
            Vector2 to = RectTr.anchoredPosition.OverrideY(-20f);
            TimeTracker tracker = TimeTracker.Create(0.3f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }
            // Snaps to the exact end point, because the last frame's rate may stop just short of
            // 1.
            RectTr.anchoredPosition = to;
        }

        /// <summary>
        /// Hides in half the show time with linear easing, moving from -20 back up to 70.
        /// </summary>
        protected override IEnumerator HideAnimation()
        {
            Vector2 from = RectTr.anchoredPosition.OverrideY(-20f);
            Vector2 to = RectTr.anchoredPosition.OverrideY(70f);
            TimeTracker tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }
            RectTr.anchoredPosition = to;
        }

        private void UpdateValue()
        {
            if (this.IsTrackMode)
                EventTicketValue = SyncResources.EventTicket ;

            // The text field is null-checked, so the value can be updated before the scene object
            // is bound.
            if (this.eventTicketText != null)
                this.eventTicketText.SetText(this.EventTicketValue.ToString());
        }

    }

}
