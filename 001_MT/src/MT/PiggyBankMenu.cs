/*
 * Runs the piggy-bank slot in the town menu. OnSetup installs a CheckVisibleCondition callback,
 * and that callback both decides whether the slot shows and starts its countdown. The slot shows
 * only when the module returns a non-empty pid and is not expired. When it does show, the callback
 * starts a timer chore that ticks once per game second and picks one of three piggy step icons
 * from the coin count. A click while visible plays a sound and waits for the reply to an
 * OpenDialogReq. A Purchased message hides the timer, and an UpdateVisible message re-runs
 * RefreshVisible.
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
    public class PiggyBankMenu : MenuSlotEntity
    {
        [Prefab("Town/Menu/PiggyBank", "UIRoot/TownMenuCanvas", "PiggyBank")]
        public override RectTransform RectTr { get; protected set; }
        [Prefab("Town/Menu/PiggyBank")]
        public override Button Button { get; protected set; }

        [Prefab("Town/Menu/PiggyBank", ChildPath = "Timer")]
        public Transform TimerTr { get; protected set; }
        [Prefab("Town/Menu/PiggyBank", ChildPath = "Timer/Text")]
        public Text TimeText { get; protected set; }
        [Prefab("Town/Menu/PiggyBank", ChildPath = "Piggy/Step1")]
        public Transform Step1 { get; protected set; }
        [Prefab("Town/Menu/PiggyBank", ChildPath = "Piggy/Step2")]
        public Transform Step2 { get; protected set; }
        [Prefab("Town/Menu/PiggyBank", ChildPath = "Piggy/Step3")]
        public Transform Step3 { get; protected set; }


        [Injection]
        private PiggyBankModule piggyBankModule;

        /// <summary>
        /// Holds the running countdown. It is cleaned up at the start of every visibility check, so
        /// at most one countdown exists at a time.
        /// </summary>
        [Managed] private Chore timerChore;

        protected override bool OnSetup()
        {
            CheckVisibleCondition = (value) =>
            {
                // Cleaning up first means a hide request, or a failed displayable check, leaves no
                // countdown running. A show request always restarts it from the beginning.
                Smart.Cleanup(ref timerChore);

                if (value)
                {
                    if (IsDisplayable())
                    {
                        timerChore = Chore.Execute(TimerChore);
                        UpdateIcon();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            };

            return base.OnSetup();
        }

        protected override void OnCleanup()
        {
            // Clearing the callback on cleanup drops the closure that captures this instance and
            // its timer field.
            CheckVisibleCondition = null;

            base.OnCleanup();
        }

        #region Handler

        [Handler("TownMenuCanvas/PiggyBank", ChoreScheme.Single)]
        IEnumerator Handler(InputAssistant.Clicked msg)
        {
            if (!IsVisible)
                yield break;            //안보일때 클릭예외

            SoundModule.PlaySound("ButtonClick");

            var req = new PiggyBankModule.OpenDialogReq() { FromButton = true };
            yield return WaitFor.Reply(req);
        }

        [Handler]
        void Handler(PiggyBankModule.Purchased msg)
        {
            TimerTr.SetActive(false);
        }

        #endregion

        public class UpdateVisible : MessageBase
        {
            public UpdateVisible()
            {
            }
        }

        [Handler]
        void Handler(UpdateVisible msg)
        {
            RefreshVisible();
        }




        /// <summary>
        /// Piggy banks closer to expiry rank higher. With 10 hours left the result is 990, and with
        /// 2 hours left it is 998. After expiry the remaining time is negative, so the value rises
        /// above 1000.
        /// </summary>
        public override float GetPriority()
        {
            var remain = BasicStorage.PiggyBankExpireTime - TimeModule.Now();
            return 1000 - (float)remain.TotalHours;
        }

        public override bool IsDisplayable()
        {
            var pid = piggyBankModule.GetPid();
            if (pid.IsNullOrEmpty())
                return false;

            return !piggyBankModule.IsExpired();
        }

        /// <summary>
        /// Shows the timer, then refreshes its text each game second until UpdateTime reports there
        /// is no text left. In that case UpdateTime has already hidden the timer.
        /// </summary>
        IEnumerator TimerChore()
        {
            TimerTr.SetActive(true);
            while (true)
            {
                if (!UpdateTime())
                    break;

                yield return WaitFor.GameSeconds(1);
            }
        }

        private void UpdateIcon()
        {
            var item = piggyBankModule.GetItem();
            // With no item, the step icons keep whatever state they already had.
            if (item == null)
            {
                return;
            }
            int min = item.ArgMin;
            // Coins are capped at ArgMax so that Step3 (cur == max) still matches when the bank
            // holds more than the maximum. Example with min 100 and max 500: 50 coins shows only
            // Step1, 300 shows only Step2, and 700 becomes 500 and shows only Step3.
            int cur = Mathf.Min(item.ArgMax, PiggyBankModule.CurrentCoin);
            int max = item.ArgMax;
            Step1.SetActive(cur < min);
            Step2.SetActive(min <= cur && cur < max);
            Step3.SetActive(cur == max);

        }

        private bool UpdateTime()
        {
            // An empty text is the signal that the countdown is over. It returns false, which ends
            // TimerChore's loop.
            var text = piggyBankModule.GetRemainTimeText();
            if (!text.IsNullOrEmpty())
            {
                TimeText.SetText(text);
                return true;
            }

            TimerTr.SetActive(false);
            return false;
        }
    }
}
