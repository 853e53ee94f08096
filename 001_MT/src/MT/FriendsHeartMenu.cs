/*
 * Town-menu button that opens the mailbox dialog and shows a badge with the number of mails not
 * yet marked as shown. The badge is recounted on setup and when this menu's Changed message or the
 * mail module's Updated or ShownMailIdsUpdated messages arrive. The button slides along x, with
 * -52 as the shown position and 140 as the hidden one. Show and Hide snap straight to these
 * values, and the two animations move between them.
 */
using System.Collections;
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class FriendsHeartMenu : MenuEntity
    {
        public class DialogOpened : MessageBase { }
        /// <summary>
        /// This menu handles this message itself by recounting the badge, so code that changes the
        /// shown-mail set can dispatch it to refresh the count.
        /// </summary>
        public class Changed : MessageBase { }

        [SceneObject("UIRoot/TownMenuCanvas/FriendsHeart")]
        public override RectTransform RectTr { get; protected set; }
        [SceneObject("UIRoot/TownMenuCanvas/FriendsHeart")]
        public override Button Button { get; protected set; }
        [SceneObject("UIRoot/TownMenuCanvas/FriendsHeart/NewMark")]
        private RectTransform newMark = default;
        [SceneObject("UIRoot/TownMenuCanvas/FriendsHeart/NewMark/Text")]
        private Text newMarkText = default;

        [Injection] private MailModule mailModule = default;

        public override MenuType MenuType => MenuType.FriendsHeart;

        protected override bool OnSetup()
        {
            UpdateNewMark();
            return base.OnSetup();
        }

        [Handler("TownMenuCanvas/FriendsHeart", ChoreScheme.Single)]
        private IEnumerator Handler(InputAssistant.Clicked msg)
        {
            // Clicks on a hidden button are ignored, so the dialog only opens from the visible
            // button.
            if (!IsVisible)
                yield break;

            SoundModule.PlaySound("ButtonClick");
            // SelectedMsg is sent before DialogOpened and before the dialog is shown, so selection
            // listeners run first.
            SelectedMsg.Dispatch();

            new DialogOpened().Dispatch();
            MailBoxDialog.ShowDialog();
        }

        [Handler]
        private void Handler(Changed msg)
        {
            UpdateNewMark();
        }

        [Handler]
        private void Handler(MailModule.Updated msg)
        {
            UpdateNewMark();
        }

        [Handler]
        private void Handler(MailModule.ShownMailIdsUpdated msg)
        {
            UpdateNewMark();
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
            var from = RectTr.anchoredPosition.OverrideX(140f);
            var to = RectTr.anchoredPosition.OverrideX(-52f);

            // Over 0.3 seconds, BackOut rises past 1 near the end, and LerpUnclamped lets the
            // button travel slightly beyond -52 before it settles.
            var tracker = TimeTracker.Create(0.3f);
            while (!tracker.IsIntervalOver)
            {
                var t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            // The tracker's last rate can stop short of 1, so the exact target is assigned after
            // the loop.
            RectTr.anchoredPosition = to;
        }

        protected override IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideX(-52f);
            var to = RectTr.anchoredPosition.OverrideX(140f);

            // Hiding is a linear slide with no overshoot and takes half the show duration, 0.15
            // seconds.
            var tracker = TimeTracker.Create(0.15f);
            while (!tracker.IsIntervalOver)
            {
                var t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }

        // 아직 보지 않은 메일 수
        private void UpdateNewMark()
        {
            // Counts the mails whose Id is not in BasicStorage.ShownMailIds. With 5 mails and 3 of
            // their ids stored, the badge shows 2.
            int count = 0;
            foreach (var mail in mailModule.Mails)
            {
                if (!BasicStorage.ShownMailIds.Contains(mail.Id))
                    count++;
            }

            // At zero the badge is hidden, but its text is still set to 0.
            newMark.SetActive(0 < count);
            newMarkText.SetText(count.ToString());
        }
    }
}
