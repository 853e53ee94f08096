/*
 * Shows a town slot button for a special offer with a countdown label. Its visibility check stops
 * any running timer and starts a new one only while the menu is visible and the offer is on sale.
 * The timer refreshes the label every game second until the remaining-time text comes back empty,
 * then hides the label and dispatches SpecialOfferExpired. Offer begin and end messages re-run the
 * visibility check.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class SpecialOfferMenu : MenuSlotEntity
    {
        [Prefab("Town/Menu/SpecialOffer", "UIRoot/TownMenuCanvas", "SpecialOffer")]
        public override RectTransform RectTr { get; protected set; }
        [Prefab("Town/Menu/SpecialOffer")]
        public override Button Button { get; protected set; }
        [Prefab("Town/Menu/SpecialOffer", ChildPath = "Timer/Text")]
        public Text TimeText { get; protected set; }

        [Injection] private SpecialOfferModule specialOfferModule = default;

        [Managed] private Chore timerChore = default; 
        
        protected override bool OnSetup()
        {
            // Each evaluation first disposes the previous timer, so repeated checks leave at most
            // one running.
            CheckVisibleCondition = value =>
            {
                Smart.Cleanup(ref timerChore);
                if (value && IsDisplayable())
                {
                    timerChore = Chore.Execute(TimerChore);
                    return true;
                }
                
                return false;
            };

            // Fills the label once at setup, before any timer exists.
            UpdateTime();
            return base.OnSetup();
        }

        protected override void OnCleanup()
        {
            // Detaches the lambda that starts timer chores before the base cleanup runs.
            CheckVisibleCondition = null;
            
            base.OnCleanup();
        }
        
        [Handler("TownMenuCanvas/SpecialOffer")]
        private void Handler(InputAssistant.Clicked msg)
        {
            if (IsVisible.Equals(false))
                return;
            
            SoundModule.PlaySound("ButtonClick");
            new SpecialOfferModule.OpenSpecialOffer().Dispatch();
        }

        [Handler]
        private void Handler(SpecialOfferModule.SpecialOfferBegin msg)
        {
            RefreshVisible();
        }

        [Handler]
        private void Handler(SpecialOfferModule.SpecialOfferEnd msg)
        {
            RefreshVisible();
        }

        public override float GetPriority()
        {
            // Remaining hours until the offer ends; e.g. 5 hours left gives 1000 - 5 = 995, so the
            // value rises as the end nears and passes 1000 once the end time is behind.
            var remainTime = (specialOfferModule.SpecialOfferEndTime - TimeModule.Now()).TotalHours;
            return 1000f - (float)remainTime;
        }

        public override bool IsDisplayable()
        {
            return specialOfferModule.IsSpecialOfferOnSale;
        }

        private IEnumerator TimerChore()
        {
            TimeText.SetActive(true);
            while (true)
            {
                if (UpdateTime().Equals(false))
                {
                    new SpecialOfferModule.SpecialOfferExpired().Dispatch();
                    yield break;
                }
                
                yield return WaitFor.GameSeconds();
            }
        }

        private bool UpdateTime()
        {
            var remainTimeText = specialOfferModule.GetSpecialOfferRemainTimeText();
            // A null or empty text is the expiry signal: the label is hidden and false is
            // returned.
            if (string.IsNullOrEmpty(remainTimeText).Equals(false))
            {
                TextExForLocalize.SetText(TimeText, remainTimeText);
                return true;
            }

            TimeText.SetActive(false);
            return false;
        }
    }
}
