/*
 * Shows a town button that opens the offerwall and checks the result with the server once the
 * offerwall closes. Every visibility check restarts a chore that waits 60 game seconds and then
 * refreshes visibility, so the button's state is looked at again after that delay. When the
 * offerwall closes, the handler tries up to five times to log in and send the check request. On
 * success it asks the mail module to check for mail.
 */
using System.Collections;
using Melvezo;
using DG.Tweening;
using MT.Protocol;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class OfferwallMenu : MenuEntity
    {
        [SceneObject("UIRoot/TownMenuCanvas/Offerwall")] 
        public override RectTransform RectTr { get; protected set; }
        [SceneObject("UIRoot/TownMenuCanvas/Offerwall")]
        public override Button Button { get; protected set; }

        [Injection] 
        private ToyModule toyModule;

        [Injection] 
        private ServerModule serverModule;

        /// <summary>
        /// Holds the delayed visibility refresh; it is replaced on every visibility check.
        /// </summary>
        [Managed]
        private Chore visibleChecker = null;

        public override MenuType MenuType => MenuType.Offerwall;
        
        protected override bool OnSetup()
        {
            // The refresh chore restarts even when visibility is being turned off. The result is
            // true only when visibility is requested and the offerwall is available.
            CheckVisibleCondition = value =>
            {
                Smart.Cleanup(ref visibleChecker);

                visibleChecker = Chore.Execute(VisibleCheckerChore);

                if (value && toyModule.IsAvailableOfferwall())
                    return true;
                else
                    return false;
            };
            return base.OnSetup();
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();
        }

        [Handler("TownMenuCanvas/Offerwall", ChoreScheme.Single)]
        private IEnumerator Handler(InputAssistant.Clicked msg)
        {
            if (!IsVisible)
                yield break;
                        
            SoundModule.PlaySound("ButtonClick");
            
            // The selection message goes out before the availability check, so it is sent even
            // when the offerwall does not open.
            SelectedMsg.Dispatch();

            if (toyModule.IsAvailableOfferwall())
            {
                toyModule.ShowOfferwall();
            }
        }

        [Handler(ChoreScheme.Single)]
        IEnumerator Handler(ToyModule.OfferwallClosed msg)
        {
            // At most five attempts are made. A closed server waits 3 s and a closed channel waits
            // 5 s before the next try, and a reply that is not closed ends the loop whether it
            // succeeded or not. After five failures the handler just ends.
            for (int i=0;i<5;i++)
            {
                yield return ServerModule.AssureLogin();

                if (serverModule.IsOpened)
                {
                    CheckOfferwallReq checkOfferwallReq = new CheckOfferwallReq();
                    yield return WaitFor.Reply(checkOfferwallReq);

                    if(checkOfferwallReq.ChannelClosed)
                    {
                        Debug.Log("CheckOfferwallReq ChannelClosed");
                        yield return WaitFor.GameSeconds(5);
                    }
                    else
                    {
                        if (checkOfferwallReq.Success)
                        {
                            // On success, it asks the mail module for a mail check with a count of
                            // 3 and an interval of 5.
                            new MailModule.CheckMail{Count = 3, Interval =5}.Dispatch();
                        }
                        break;
                    }
                }
                else
                {
                    yield return WaitFor.GameSeconds(3);
                    continue;
                }
            }
        }
        
        // 강제 비활성화
        public void SetActiveDirectly(bool status)
        {
            // Does nothing while the menu is hidden; otherwise it only toggles the object's active
            // state and does not move it.
            if(!IsVisible)
                return;
            
            RectTr.SetActive(status);
        }

        protected override void Show()
        {
            // X -52 is the shown position and X 140 the hidden one, to the right; both animations
            // move between these two values.
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(-52);
        }
        
        protected override void Hide()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(140);
        }
        
        /// <summary>
        /// Slides in over 0.3 s with a back-out overshoot, then snaps to x -52.
        /// </summary>
        protected override IEnumerator ShowAnimation()
        {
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
        
        /// <summary>
        /// Slides out linearly over 0.15 s, then snaps to x 140.
        /// </summary>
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

        private IEnumerator VisibleCheckerChore()
        {
            // Waits in game time, then refreshes visibility through an exitable action after the
            // 60 s delay.
            yield return WaitFor.GameSeconds(60);

            yield return Exitable.Action(() => {
                RefreshVisible(false);
            });
        }
    }
}
