/*
 * Tracks the main-stage limit and a time-limited repeat stage whose unlock and countdown state are
 * persisted in BasicStorage. Defaults are set at registration and replaced by the sync reply. The
 * repeat stage unlocks once the player's stage number passes the main limit. Its countdown starts
 * only after the time module is initialized, and the stored end time then decides when it expires.
 * Dev commands reset, force or inspect the stored state.
 */
using System;
using System.Collections;
using Melvezo;
using MT.Model;
using MT.Protocol;
using UnityEngine;

namespace MT
{
    public class StageProgressModule : Module
    {
        public class RepeatStageUnlocked : MessageBase {}

        #region Fields

        /// <summary>
        /// Set to defaults at registration and replaced by each successful SyncReqV2 reply.
        /// </summary>
        public int MainStageNumberLimit { get; private set; }
        public string RepeatStageGroup { get; private set; }

        /// <summary>
        /// Unlocked when a group is stored and the countdown either has not started or ends after
        /// the current universal time.
        /// </summary>
        public bool IsRepeatStageUnlocked
        {
            get
            {
                if (BasicStorage.RepeatStageGroup.IsNullOrEmpty())
                    return false;
                if (BasicStorage.RepeatStageCountDownStarted == false)
                    return true;
                return BasicStorage.RepeatStageEndTime > timeModule.UniversalTime;
            }
        }

        /// <summary>
        /// TimeSpan.MaxValue stands for an open-ended unlock whose countdown has not started;
        /// otherwise the end time minus now, e.g. end 10:00 and now 09:30 gives 30 minutes.
        /// </summary>
        public TimeSpan RemainTimeForRepeatStage
        {
            get
            {
                if (IsRepeatStageUnlocked == false)
                    return TimeSpan.Zero;
                if (BasicStorage.RepeatStageCountDownStarted == false)
                    return TimeSpan.MaxValue;
                return BasicStorage.RepeatStageEndTime - timeModule.UniversalTime;
            }
        }

        #endregion

        [Injection]
        private TimeModule timeModule;
        #region Module 구현

        public override void OnRegistered()
        {
            MainStageNumberLimit = 200;
            RepeatStageGroup = "RepeatS01";
        }

        #endregion
        #region Handlers

        /// <summary>
        /// Failed sync replies are ignored, so the previous limit and group stay in use.
        /// </summary>
        [ReplyHandler]
        void Handler(SyncReqV2 req)
        {
            if (req.Success == false)
                return;

            MainStageNumberLimit = req.MainStageLimit;
            RepeatStageGroup = req.RepeatStageGroup;
            CheckRepeatStageCountDown();
        }

        [Handler]
        void Handler(TimeModule.Initialized msg)
        {
            CheckRepeatStageUnlock();
            CheckRepeatStageCountDown();
        }

        /// <summary>
        /// Only checked after time initialization, since the countdown check and end-time
        /// comparisons rely on timeModule.UniversalTime.
        /// </summary>
        [Handler]
        void Handler(AppStateModule.StateChanged msg)
        {
            if (timeModule.IsInitialized)
                CheckRepeatStageUnlock();
        }

        /// <summary>
        /// Waits out the remaining time and then checks again; with the stage locked the wait is
        /// zero, and with the countdown not yet started it is very long.
        /// </summary>
        [Handler(MenuType.PlayRepeatStage)]
        IEnumerator Handler(MenuEntity.Hidden msg)
        {
            yield return WaitFor.Seconds((float)RemainTimeForRepeatStage.TotalMilliseconds / 1000f);
            CheckRepeatStageUnlock();
        }

        #endregion
        #region InnerMethod

        /// <summary>
        /// Does nothing while unlocked. After an unlock expires, a new one needs the limit raised
        /// to at least the stage number recorded at the last unlock.
        /// </summary>
        void CheckRepeatStageUnlock()
        {
            if (IsRepeatStageUnlocked)
                return;

            if (MainStageNumberLimit < BasicStorage.RepeatStageUnlockedMainStageNumber)
                return;

            // Example: limit 200 and stage 201 unlock it and record 201; after expiry, limit 200
            // is below 201, so nothing happens until the sync raises it.
            if (MainStageNumberLimit < SyncResources.StageNumber)
            {
                BasicStorage.RepeatStageGroup = RepeatStageGroup;
                BasicStorage.RepeatStageUnlockedMainStageNumber = SyncResources.StageNumber;
                BasicStorage.RepeatStageCountDownStarted = false;
                // The end time stays at MaxValue and the countdown flag false until
                // CheckRepeatStageCountDown runs.
                BasicStorage.RepeatStageEndTime = DateTime.MaxValue;
                BasicStorage.RepeatStageCurrent = 1;
                BasicStorage.RepeatStageLast = 0;
                StorageModule.SaveNow<BasicStorage>();

                var unlocked = new RepeatStageUnlocked();
                unlocked.Dispatch(null);
            }
        }

        /// <summary>
        /// Starts the three-day countdown at most once per unlock, and only when the limit is not
        /// below the stage number recorded at unlock.
        /// </summary>
        void CheckRepeatStageCountDown()
        {
            if (timeModule.IsInitialized == false) return;
            if (IsRepeatStageUnlocked == false) return;
            if (BasicStorage.RepeatStageCountDownStarted) return;

            if (MainStageNumberLimit < BasicStorage.RepeatStageUnlockedMainStageNumber)
                return;

            BasicStorage.RepeatStageEndTime = timeModule.UniversalTime + new TimeSpan(3, 0, 0, 0);
            BasicStorage.RepeatStageCountDownStarted = true;
            StorageModule.SaveNow<BasicStorage>();
        }

        #endregion
        #region Dev Commands

        [DevCommand("MT Progress", "런웨이 레벨 상태 초기화")]
        void ResetRepeatStage()
        {
            // Clearing the group alone makes IsRepeatStageUnlocked false; the rest returns the
            // fields to their starting values.
            BasicStorage.RepeatStageGroup = null;
            BasicStorage.RepeatStageUnlockedMainStageNumber = 0;
            BasicStorage.RepeatStageCountDownStarted = false;
            BasicStorage.RepeatStageEndTime = DateTime.MinValue;
            BasicStorage.RepeatStageCurrent = 1;
            BasicStorage.RepeatStageLast = 0;
            StorageModule.SaveNow<BasicStorage>();
        }

        /// <summary>
        /// Forces an unlock with the entered group at the current stage number; the countdown flag
        /// is false, so it stays unlocked until CheckRepeatStageCountDown starts the countdown.
        /// </summary>
        [DevCommand("MT Progress", "런웨이 레벨 강제 설정")]
        IEnumerator UnlockRepeatStageChange()
        {
            var input1 = InputDialog.Show("Group 입력", "확인", DialogOptions.AutoClose);
            input1.Input = RepeatStageGroup;
            yield return DialogEx.WaitForClose(input1);
            if (input1.IsConfirmed == false)
                yield break;
            var group = input1.Input;

            BasicStorage.RepeatStageGroup = group;
            BasicStorage.RepeatStageUnlockedMainStageNumber = SyncResources.StageNumber;
            BasicStorage.RepeatStageCountDownStarted = false;
            BasicStorage.RepeatStageEndTime = DateTime.MinValue;
            BasicStorage.RepeatStageCurrent = 1;
            BasicStorage.RepeatStageLast = 0;
            StorageModule.SaveNow<BasicStorage>();

            var unlocked = new RepeatStageUnlocked();
            unlocked.Dispatch(null);
        }

        [DevCommand("MT Progress", "런웨이 레벨 언락 지금 갱신")]
        void RefreshUnlockRepeatStage()
        {
            CheckRepeatStageUnlock();
            CheckRepeatStageCountDown();
        }

        [DevCommand("MT Progress", "런웨이 레벨 상태 출력")]
        void DebugLog()
        {
            Debug.Log("RepeatStageGroup = " + BasicStorage.RepeatStageGroup);
            Debug.Log("RepeatStageUnlockedMainStageNumber = " + BasicStorage.RepeatStageUnlockedMainStageNumber);
            Debug.Log("RepeatStageCountDownStarted = " + BasicStorage.RepeatStageCountDownStarted);
            Debug.Log("RepeatStageEndTime(Local) = " + BasicStorage.RepeatStageEndTime.ToLocalTime());
            Debug.Log("RepeatStageCurrent = " + BasicStorage.RepeatStageCurrent);
            Debug.Log("RepeatStageLast = " + BasicStorage.RepeatStageLast);
        }

        [DevCommand("MT Progress", "런웨이 레벨 진척도 변경")]
        IEnumerator ChangeProgress()
        {
            var dialog = InputDialog.Show("Stage Level Progress", "변경할 스테이지 레벨 입력", "확인", "취소", DialogOptions.AutoClose);
            yield return DialogEx.WaitForClose(dialog);
            if (dialog.IsConfirmed == false || dialog.Input.IsNullOrEmpty())
                yield break;

            BasicStorage.RepeatStageCurrent = dialog.Input.ToInt();
            // Keeps Last at most Current, e.g. Last 7 and input 5 leave both at 5.
            BasicStorage.RepeatStageLast = Mathf.Min(BasicStorage.RepeatStageLast, BasicStorage.RepeatStageCurrent);
            StorageModule.SaveNow<BasicStorage>();
        }

        [DevCommand("MT Progress", "런웨이 레벨 남은 시간 변경")]
        IEnumerator ChangeRemainTime()
        {
            var dialog = InputDialog.Show("런웨이 레벨 남은 시간 변경", "남은 시간(분, 소수점 가능)", "확인", "취소", DialogOptions.AutoClose);
            yield return DialogEx.WaitForClose(dialog);
            if (dialog.IsConfirmed == false || dialog.Input.IsNullOrEmpty())
                yield break;

            // Minutes become rounded seconds, e.g. 1.5 gives 90; the countdown is marked started
            // so the new end time takes effect.
            var seconds = MathfEx.RoundToInt(dialog.Input.ToFloat() * 60);
            BasicStorage.RepeatStageCountDownStarted = true;
            BasicStorage.RepeatStageEndTime = timeModule.UniversalTime + new TimeSpan(0, 0, 0, seconds);
            StorageModule.SaveNow<BasicStorage>();
        }

        #endregion // DevCommand
    }
}
