/*
 * Hands out one event ticket reward per eight-hour cooldown once the stage number reaches
 * MIN_STAGE_LEVEL. Its state lives in StashStorage under three keys: the last receipt time, the
 * number of receipts and the total tickets received. TryReceiveTicket checks CanReceiveTicket and
 * sends the reward through SyncReportModule. It then writes the new state and dispatches
 * TicketReceived.
 */
using Melvezo;
using MT.Model;
using System;

namespace MT
{
    public class TicketMachineModule : Module
    {
        [Injection]
        TimeModule timeModule;

        [Injection]
        SyncReportModule syncModule;

        public class TicketReceived : MessageBase { }

        // 상수
        static readonly TimeSpan COOLDOWN_TIME = TimeSpan.FromHours(8);
        public const int AUTO_POP_UP_LEVEL = 5;

        // 닷지가 겹치지 않도록 다른 곳에서는 아래 상수들을 사용하지 말자
        const string EVENT_ID = "ticketMachine"; // 이벤트 DB에 있어야 함
        /// <summary>
        /// The stored count plus one fills the placeholder, so the fourth claim sends
        /// ticketMachine_4.
        /// </summary>
        const string EVENT_REWARD_ID_FORMAT = EVENT_ID + "_{0}"; // 보상으로 지급하면서 사용하는 고유 ID
        const int MIN_STAGE_LEVEL = 6; // 스테이지 레벨이 이 값에 도달하면 해당 기능사용이 가능합니다

        /// <summary>
        /// 유저레벨 이상 도달 시 타운으로 진입할 때 자동으로 팝업을 띄웁니다,
        /// 팝업을 띄운 시점에 바로 AUTO_POP_UP_LEVEL 레벨 이상인 경우에만 처리합니다
        /// </summary>
        public static bool NeedAutoPopUp = false;

        [DevCommand("MT", "티켓 자판기 쿨타임 제거")]
        void Dev_RemoveTicketMachineCooldownTime()
        {
            // Backdates the last receipt by one full cooldown, so GetRemainCooldownTime returns
            // zero at once.
            StashStorage.SetDateTime("TicketMachineLastReceiptDate", timeModule.UniversalTime - COOLDOWN_TIME);
        }

        public bool CanAccessMachine()
        {
            return (MIN_STAGE_LEVEL <= SyncResources.StageNumber);
        }

        public bool CanReceiveTicket()
        {
            if (CanAccessMachine() == false)
                return false;

            return (GetRemainCooldownTime() == TimeSpan.Zero);
        }

        /// <summary>
        /// A missing key reads as DateTime.MinValue, so a player who never claimed has no cooldown;
        /// a last receipt at 10:00 UTC gives 3 hours left at 15:00 and zero from 18:00 on, never a
        /// negative span.
        /// </summary>
        public TimeSpan GetRemainCooldownTime()
        {
            DateTime lastTime = StashStorage.GetDateTime("TicketMachineLastReceiptDate", DateTime.MinValue);
            if ((lastTime + COOLDOWN_TIME) <= timeModule.UniversalTime)
                return TimeSpan.Zero;

            return (lastTime + COOLDOWN_TIME) - timeModule.UniversalTime;
        }

        public bool TryReceiveTicket()
        {
            if (CanReceiveTicket() == false)
                return false;

            var raw_item = EventRewardDB.Get(EVENT_ID, EVENT_ID, 1);
            // With no reward defined for the event, it fails before the server or the stored state
            // is touched.
            if (raw_item.Id.IsNullOrEmpty())
                return false;

            // 기존 기록을 불러온다
            int accumulateCount = StashStorage.GetInt("TicketMachineAccumulateReceiptCount", 0);
            int accumulateAmount = StashStorage.GetInt("TicketMachineAccumulateReceiptTicketAmount", 0);

            // 서버에 연결해서 보상처리
            var itemId = raw_item.ServerItems.Find(x => x.Type == Common.ServerItemType.EventTicket).Count;
            syncModule.GainEventReward(string.Format(EVENT_REWARD_ID_FORMAT, accumulateCount + 1), raw_item);

            // 보상을 처리한다
            StashStorage.SetDateTime("TicketMachineLastReceiptDate", timeModule.UniversalTime);
            StashStorage.SetInt("TicketMachineAccumulateReceiptCount", accumulateCount + 1);
            StashStorage.SetInt("TicketMachineAccumulateReceiptTicketAmount", accumulateAmount + itemId);

            new TicketReceived().Dispatch(null);

            return true;
        }

        public TicketMachineDialog ShowDialog()
        {
            return TicketMachineDialog.Show(I18N.GetText("btn_ok"), DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
        }
    }
}
