/*
 * Grants a comeback reward when a Check request arrives while the app's last state was the title
 * screen and more than four days have passed since the stored last date. The last date and a grant
 * counter persist in StashStorage, and OnRegistered seeds them on first run. Each check that
 * reaches the date test refreshes the last date, rewarded or not. A dev command back-dates it for
 * testing.
 */
using System;
using System.Collections;
using Melvezo;
using MT.Model;

namespace MT
{
    public class ComebackRewardModule : Module
    {
        [Injection] SyncReportModule syncReportModule;
        [Injection] AppStateModule appStateModule;
        const string EVENT_REWARD_ID = "comebackReward";

        public DateTime LastDate
        {
            get => StashStorage.GetDateTime("ComebackRewardLastDate", DateTime.MinValue);
            set => StashStorage.SetDateTime("ComebackRewardLastDate", value);
        }
        public int Count
        {
            get => StashStorage.GetInt("ComebackRewardCount", -1);
            set => StashStorage.SetInt("ComebackRewardCount", value);
        }
        /// <summary>
        /// Strictly more than four days: a last date of Monday 10:00 enables the reward only after
        /// Friday 10:00.
        /// </summary>
        public bool IsEnable => LastDate.AddDays(4) < TimeModule.Now();

        public class Check : RequestBase
        {

        }

        public override void OnRegistered()
        {
            // MinValue and -1 mean "never stored", so a first launch starts the four-day window
            // from now instead of granting at once.
            if(LastDate == DateTime.MinValue)
            {
                LastDate = TimeModule.Now();
            }
            if(Count == -1)
            {
                Count = 0;
            }
        }

        [RequestHandler]
        IEnumerator Handler(Check req)
        {
            // Checks made when the last state was not Title reply at once and leave LastDate
            // untouched.
            if(appStateModule.LastState != AppStateModule.State.Title)
            {
                req.Reply();
                yield break;
            }
            if (IsEnable)
            {
                // An empty Id skips the grant, though LastDate is still refreshed below.
                var reward = EventRewardDB.Get(EVENT_REWARD_ID, EVENT_REWARD_ID, 1);
                if (false == reward.Id.IsNullOrEmpty())
                {
                    LastDate = TimeModule.Now();
                    // Incremented before use, so the first grant is reported as "comebackReward_1"
                    // and each grant gets its own key.
                    Count = Count + 1;
                    syncReportModule.GainEventReward("comebackReward_" + Count, reward);
                    // The request's reply is held until the popup closes.
                    yield return ShowPopupChore(reward);
                }
            }

            LastDate = TimeModule.Now();
            req.Reply();
        }

        IEnumerator ShowPopupChore(EventRewardDB.Item reward)
        {
            var rewardDialog = RewardDialog.Show(
            reward,
            I18N.GetText("desc_welcomBack_01"),
            I18N.GetText("desc_specialLevel_04"),
            DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside | DialogOptions.ChildDialog);

            yield return DialogEx.WaitForClose(rewardDialog);
        }

        #region Comeback

        /// <summary>
        /// Sets LastDate to N whole days before now; for example, 5 makes IsEnable true on the next
        /// Title check. Cancelled or non-integer input changes nothing.
        /// </summary>
        [DevCommand("MT TOWN", "최종 접속 일자 입력")]
        IEnumerator DevLastLoginedDateForceInput()
        {
            var dialog = InputDialog.Show("최종 접속 일자 입력", "X(일 전)");
            yield return DialogEx.WaitForClose(dialog);

            if (dialog.IsConfirmed == false
                || dialog.Input.IsNullOrEmpty())
            {
                yield break;
            }

            if (dialog.Input.IsIntFormat() == false)
            {
                yield break;
            }
            int days = dialog.Input.ToInt();
            LastDate = TimeModule.Now().AddDays(-days);
            BasicDialog.Show($"{days}일 전", LastDate.ToString(), I18N.GetText("btn_ok"), DialogOptions.AutoClose); 
        }
        #endregion
    }
}
