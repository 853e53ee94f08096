/*
 * Runs the daily attendance check. A CheckAttendanceRequest is handled by a coroutine that first
 * claims the new-user daily reward and then the regular daily reward. Each claim blocks input,
 * makes sure of login, sends a server request and shows a reward dialog when it succeeds.
 * Successful sync and reward replies all feed one reused StateUpdated message, which the reward
 * objects handle to refresh their local state. A failed claim starts a six-hour cooldown that
 * later requests respect unless they ask to ignore it. The other members are developer commands
 * that move attendance times, switch the regular table on the server, or replay reward
 * presentations with fake state.
 */
using Melvezo;
using System;
using System.Collections;
using MT.Protocol;
using MT.Common;

namespace MT
{
    public class AttendanceModule : Module
    {
        /// <summary>
        /// Tells Rewarded listeners which track paid out: First is the new-user reward and Basic is
        /// the regular daily reward.
        /// </summary>
        public enum Type
        {
            First, 
            Basic,
        }

        public class CheckAttendanceRequest : RequestBase
        {
            /// <summary>
            /// When false, the check replies at once while the town popup sequence has not ended.
            /// When true, that gate is skipped.
            /// </summary>
            public bool FromPopupSequence = false;
            /// <summary>
            /// When true, the cooldown set after a failed claim is bypassed. The developer command
            /// sets this.
            /// </summary>
            public bool IgnoreCoolTime = false;
        }

        public class StateUpdated : MessageBase
        {
            public DailyRewardSolid Solid = null;
        }

        public class Rewarded : MessageBase
        {
            public Type AttendanceType;
            /// <summary>
            /// Day number taken from the successful reward reply.
            /// </summary>
            public int Day;
        }

        [Injection] private TimeModule timeModule = null;
        /// <summary>
        /// Earliest clock time at which a check may run again. MinValue means no cooldown. It is
        /// reset on registration and pushed six hours ahead after a failed claim.
        /// </summary>
        private DateTime nextCheckAvailableTime = DateTime.MinValue;
        private FirstDailyReward firstDailyReward = new FirstDailyReward();
        private BasicDailyReward basicDailyReward = new BasicDailyReward();
        /// <summary>
        /// Shared by all three reply handlers, so it always carries the latest server state.
        /// TestAll dispatches it again at the end to replace the fake state it sent.
        /// </summary>
        private StateUpdated stateUpdatedMsg = new StateUpdated();

        public override void OnRegistered()
        {
            firstDailyReward.Setup();
            basicDailyReward.Setup();
            nextCheckAvailableTime = DateTime.MinValue;
        }

        public override void OnUnregistering()
        {
            firstDailyReward.Cleanup();
            basicDailyReward.Cleanup();
        }

        [RequestHandler]
        private IEnumerator Handler(CheckAttendanceRequest req)
        {
            // Every early exit still calls Reply, so a caller waiting on WaitFor.Reply resumes
            // even when nothing was claimed.
            if (req.IgnoreCoolTime == false && timeModule.ClockTime < nextCheckAvailableTime)
            {
                req.Reply();
                yield break;
            }
            if (req.FromPopupSequence == false && TownPopupSequenceModule.IsSequenceEnd() == false)
            {
                req.Reply();
                yield break;
            }

            // 신규 유저 일일 보상
            if (firstDailyReward.IsAvailable())
            {
                // Passes the current coin, heart and ticket values to their status displays while
                // the claim and its dialog run. Tracking is turned back on after the dialog, on
                // both the success and failure paths.
                SetTrackMode(false);
                InputBlockModule.Block(null, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);
                // Login is assured before the request is built and sent.
                yield return ServerModule.AssureLogin();
                var firstRewardReq = firstDailyReward.BuildRequest();
                yield return WaitFor.Reply(firstRewardReq);
                // Waits one extra frame after the reply arrives before input is allowed again.
                yield return WaitFor.Update();
                InputBlockModule.Allow();
                // On success the attendance record is increased, Rewarded is dispatched with the
                // day from the reply, and the dialog is awaited until it closes.
                if (firstRewardReq.Success == true)
                {
                    UserRecord.Increase(UserRecordType.GetAttendanceReward);
                    new Rewarded { AttendanceType = Type.First, Day = firstRewardReq.DayNumber }.Dispatch();
                    yield return ShowFirstDailyReward();
                }
                SetTrackMode(true);

                // A failed new-user claim ends the whole check, so the regular reward is not
                // tried. For example, a clock time of 10:00 gives a next check at 16:00, because
                // TimeSpan(0, 6, 0, 0, 0) is six hours.
                if (firstRewardReq.Success == false)
                {
                    UnityEngine.Debug.Log("FirstDailyReward request fail: " + firstRewardReq.Result);
                    nextCheckAvailableTime = timeModule.ClockTime + new TimeSpan(0, 6, 0, 0, 0);
                    req.Reply();
                    yield break;
                }
            }

            // 일반 일일 보상
            if (basicDailyReward.IsAvailable())
            {
                SetTrackMode(false);
                InputBlockModule.Block(null, InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);
                yield return ServerModule.AssureLogin();
                var basicRewardReq = basicDailyReward.BuildRequest();
                yield return WaitFor.Reply(basicRewardReq);
                yield return WaitFor.Update();
                InputBlockModule.Allow();
                if (basicRewardReq.Success == true)
                {
                    UserRecord.Increase(UserRecordType.GetAttendanceReward);
                    new Rewarded { AttendanceType = Type.Basic, Day = basicRewardReq.DayNumber }.Dispatch();
                    yield return ShowBasicDailyReward();
                }
                SetTrackMode(true);

                // Same cooldown and early reply as the new-user failure path.
                if (basicRewardReq.Success == false)
                {
                    UnityEngine.Debug.Log("BasicDailyReward request fail: " + basicRewardReq.Result);
                    nextCheckAvailableTime = timeModule.ClockTime + new TimeSpan(0, 6, 0, 0, 0);
                    req.Reply();
                    yield break;
                }
            }

            req.Reply();
        }

        /// <summary>
        /// Only successful replies update the shared state message. Failed replies leave the
        /// previous state in place.
        /// </summary>
        [ReplyHandler]
        private void Handler(SyncReqV2 req)
        {
            if (req.Success == true)
            {
                stateUpdatedMsg.Solid = req.DailyRewardSolid;
                stateUpdatedMsg.Dispatch();
            }
        }

        [ReplyHandler]
        private void Handler(FirstDailyRewardReq req)
        {
            if (req.Success == true)
            {
                stateUpdatedMsg.Solid = req.Solid;
                stateUpdatedMsg.Dispatch();
            }
        }

        [ReplyHandler]
        private void Handler(BasicDailyRewardReq req)
        {
            if (req.Success == true)
            {
                stateUpdatedMsg.Solid = req.Solid;
                stateUpdatedMsg.Dispatch();
            }
        }

        /// <summary>
        /// Ignores the cooldown, but the popup sequence gate still applies because
        /// FromPopupSequence stays false.
        /// </summary>
        [DevCommand("MT", "출석 체크 시도")]
        private IEnumerator CheckAttendanceNow()
        {
            yield return WaitFor.Reply<CheckAttendanceRequest>(new CheckAttendanceRequest { IgnoreCoolTime = true });
        }

        /// <summary>
        /// Also called from the check handler after a successful claim. It closes the debug menu,
        /// then shows the dialog, waits for its Closed message, and cleans it up.
        /// </summary>
        [DevCommand("MT", "신규 유저 일일 보상창 열기")]
        private IEnumerator ShowFirstDailyReward()
        {
            new DebugMenuCanvasController.CloseCall().Dispatch();

            var dialog = new FirstDailyRewardDialog();
            dialog.Setup();
            yield return dialog.Show();
            yield return WaitFor.Message<FirstDailyRewardDialog.Closed>();
            dialog.Cleanup();
        }

        [DevCommand("MT", "일반 일일 보상창 열기")]
        private IEnumerator ShowBasicDailyReward()
        {
            new DebugMenuCanvasController.CloseCall().Dispatch();

            var dialog = new BasicDailyRewardDialog();
            dialog.Setup();
            yield return dialog.Show();
            // Waits for the same Closed message type as the new-user dialog.
            yield return WaitFor.Message<FirstDailyRewardDialog.Closed>();
            dialog.Cleanup();
        }

        [DevCommand("MT Progress", "신규 유저 일일 보상 출석 시간 수정")]
        private IEnumerator ResetFirstDailyRewardDev()
        {
            yield return ResetDailyRewardDev(true);
        }

        [DevCommand("MT Progress", "일반 일일 보상 출석 시간 수정")]
        private IEnumerator ResetBasicDailyRewardDev()
        {
            yield return ResetDailyRewardDev(false);
        }

        /// <summary>
        /// Asks for an hour offset and sends the current clock time shifted by that amount as the
        /// new attendance time for the chosen track. For example, the default "-24" gives -24 ×
        /// 36,000,000,000 ticks, which is exactly one day earlier. "1.5" would give 90 minutes
        /// later.
        /// </summary>
        private IEnumerator ResetDailyRewardDev(bool isFirstDailyReward)
        {
            var dialog = InputDialog.Show(isFirstDailyReward ? "신규 유저 일일 보상 출석 시간 수정" : "일반 일일 보상 출석 시간 수정", "변경할 시간 변화량 입력 (시)", "확인", "취소", DialogOptions.AutoClose);
            dialog.Input = "-24";

            yield return dialog.WaitForClose();
            // A cancelled dialog or empty input sends nothing.
            if (dialog.IsConfirmed == false || dialog.Input.IsNullOrEmpty() == true)
                yield break;

            var diffHour = Convert.ToDouble(dialog.Input);

            // Table is filled with the current regular table, so only the time is meant to change
            // here.
            var setTimeReq = new DevSetAttendanceTimeReq
            {
                IsFirstDailyReward = isFirstDailyReward,
                Time = timeModule.ClockTime + new TimeSpan(Convert.ToInt64(diffHour * TimeSpan.TicksPerHour)),
                Table = basicDailyReward.Table,
            };
            InputBlockModule.Block("변경중...", InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);
            yield return WaitFor.Reply(setTimeReq);
            InputBlockModule.Allow();

            // On success the new time is shown for four seconds. Otherwise a failure dialog is
            // awaited.
            if (setTimeReq.Success == true)
                NotificationModule.ShowMessage("날짜 변경됨: " + setTimeReq.Time.ToString("G"), 4.0f);
            else
                yield return BasicDialog.Wait("실패", "확인", DialogOptions.AutoClose);
        }

        /// <summary>
        /// Sends the current regular reward timestamp unchanged together with the parsed table, so
        /// only the table changes.
        /// </summary>
        [DevCommand("MT Progress", "일반 일일 보상 테이블 변경")]
        private IEnumerator SetBasicDailyRewardTable()
        {
            var dialog = InputDialog.Show("일반 일일 보상 출석 테이블 수정", "변경할 테이블 입력 (A or B or C)", "확인", "취소", DialogOptions.AutoClose);
            dialog.Input = "A";
            yield return dialog.WaitForClose();
            if (dialog.IsConfirmed == false || dialog.Input.IsNullOrEmpty() == true)
                yield break;

            var table = dialog.Input.Parse<BasicDailyRewardTable>();
            var setTimeReq = new DevSetAttendanceTimeReq
            {
                IsFirstDailyReward = false,
                Time = basicDailyReward.LastRewardTimestamp,
                Table = table,
            };
            InputBlockModule.Block("변경중...", InputBlockModule.Style.Background | InputBlockModule.Style.Waiting);
            yield return WaitFor.Reply(setTimeReq);
            InputBlockModule.Allow();

            if (setTimeReq.Success == true)
                NotificationModule.ShowMessage("테이블 변경됨: " + table, 4.0f);
            else
                yield return BasicDialog.Wait("실패", "확인", DialogOptions.AutoClose);
        }

        /// <summary>
        /// Plays every reward dialog with fake state and sends nothing to the server. Dispatching
        /// the fake StateUpdated reaches the same handlers as real replies, such as
        /// BasicDailyReward's. That gives 8 new-user days with no past maximum, 8 with a past
        /// maximum of 8, and table values 0 to 2 with 7 days each, for 37 dialogs in all.
        /// </summary>
        [DevCommand("MT Progress", "일일 보상 연출 테스트")]
        private IEnumerator TestAll()
        {
            var dialog = BasicDialog.Show("일일 보상 연출 테스트", "전체 일일 보상에 대해 연출 테스트를 진행합니다.\n(실제 보상은 지급되지 않습니다)", "확인", "취소", DialogOptions.AutoClose);
            yield return dialog.WaitForClose();
            // Only an explicit cancel stops the test.
            if (dialog.IsCanceled == true)
                yield break;

            var dummyMsg = new StateUpdated();
            dummyMsg.Solid = new DailyRewardSolid();

            dummyMsg.Solid.MaxFirstRewardDayNumberInPast = 0;
            dummyMsg.Solid.LastFirstRewardDayNumber = 0;
            dummyMsg.Solid.LastFirstRewardTimestamp = DateTime.MinValue;
            dummyMsg.Solid.BasicRewardTable = BasicDailyRewardTable.A;
            dummyMsg.Solid.LastBasicRewardDayNumber = 0;
            dummyMsg.Solid.LastBasicRewardTimestamp = DateTime.MinValue;
            for (int i = 1; i < 9; ++ i)
            {
                dummyMsg.Solid.LastFirstRewardDayNumber = i;
                dummyMsg.Dispatch();
                yield return ShowFirstDailyReward();
            }

            for (int i = 1; i < 9; ++i)
            {
                dummyMsg.Solid.MaxFirstRewardDayNumberInPast = 8;
                dummyMsg.Solid.LastFirstRewardDayNumber = i;
                dummyMsg.Dispatch();
                yield return ShowFirstDailyReward();
            }

            for (int j = 0; j < 3; ++ j)
            {
                dummyMsg.Solid.BasicRewardTable = (BasicDailyRewardTable)j;
                for (int i = 1; i < 8; ++i)
                {
                    dummyMsg.Solid.LastBasicRewardDayNumber = i;
                    dummyMsg.Dispatch();
                    yield return ShowBasicDailyReward();
                }
            }

            // Restores the real state after the fake dispatches, but only if a successful reply
            // has filled the shared message.
            if (stateUpdatedMsg.Solid != null)
                stateUpdatedMsg.Dispatch();
        }

        /// <summary>
        /// When turning tracking off, passes each resource's current value. When turning it on,
        /// passes 0 or default. Each status entity is skipped if it is not present.
        /// </summary>
        private void SetTrackMode(bool isTrackMode)
        {
            var coinStatus = EntitySystem.Get<CoinStatus>();
            if (coinStatus != null)
                coinStatus.SetTrackMode(isTrackMode, isTrackMode ? 0 : SyncResources.Coin);
            var heartStatus = EntitySystem.Get<HeartStatus>();
            if(heartStatus != null)
                heartStatus.SetTrackMode(isTrackMode, isTrackMode ? default : Heart.CurrentState);
            var eventTicketStatus = EntitySystem.Get<EventTicketStatus>();
            if (eventTicketStatus != null)
                eventTicketStatus.SetTrackMode(isTrackMode, isTrackMode ? 0 : SyncResources.EventTicket);
        }
    }
}
