/*
 * Tracks the player's hearts, which are persisted in Model.BasicStorage. One heart is added every
 * 30 minutes up to MAX_COUNT, and a timed infinite mode lets hearts be used without decreasing.
 * Init loads the count and the last charge time; StartTimer, which runs when TimeModule reports
 * Initialized, starts the UpdateCount chore, which once per game second turns elapsed time into
 * Charge calls. Use, Charge and Modify change the count, ResetChargeTimer moves the charge
 * reference time, and SaveInfo writes both values back. StateUpdated messages tell the UI to
 * refresh. Buy runs the coroutine for the buy, transfer and Facebook-link dialogs.
 */
using Melvezo;
using System;
using System.Collections;
using UnityEngine;

namespace MT
{
    public class Heart : Melvezo.Module
    {
        //---------------------------------------------------------------------
        // SETTINGS
        //---------------------------------------------------------------------
        public const int MAX_COUNT = 5; // 최대 보유 하트
        /// <summary>
        /// Coin price shown in the buy dialogs and compared with SyncResources.Coin before TryBuy.
        /// </summary>
        public const int BUY_PRICE = 900;
        public static bool BuyAtTown = false;

        private const int CHARGE_DURATION = 30 * 60; // 30분
        /// <summary>
        /// One day in DateTime ticks (100 ns each): 24 × 3600 × 10,000,000.
        /// </summary>
        private const long DAY_TICK = 864000000000; // 하루

        //---------------------------------------------------------------------
        // STATICS
        //---------------------------------------------------------------------
        private static int count;
        /// <summary>
        /// Last elapsed-seconds value for which UpdateCount dispatched StateUpdated, so it
        /// dispatches only when the value changes.
        /// </summary>
        private static int chargeDeltaTime;
        /// <summary>
        /// UTC moment from which the next 30-minute charge is counted; it is stored as ticks in
        /// LastHeartChargeTick.
        /// </summary>
        private static DateTime lastChargeDateTime;
        /// <summary>
        /// Guards Init so storage is loaded only once; it also decides whether CurrentState reads
        /// the live count or the stored one.
        /// </summary>
        private static bool isInitialzed;
        /// <summary>
        /// The UpdateCount loop; it is cleaned up before a restart and on unregister.
        /// </summary>
        private static Melvezo.Chore chore;

        /// <summary>
        /// Message instances are created once and dispatched again on every update.
        /// </summary>
        private static StateUpdated stateUpdatedMsg = new StateUpdated();
        private static Used usedMsg = new Used();

        public class StateUpdated : Melvezo.MessageBase { }
        public class Used : Melvezo.MessageBase { }
        public class InfiniteStateUpdated : Melvezo.MessageBase { }

        /// <summary>
        /// A heart set aside for later use. While it is set, CanUse counts one heart fewer; Init
        /// consumes it, and the setter saves at once.
        /// </summary>
        public static bool ReserveUse
        {
            get { return Model.BasicStorage.ReserveHeartUse; }
            set
            {
                Model.BasicStorage.ReserveHeartUse = value;
                SaveInfo();
            }
        }

        //---------------------------------------------------------------------
        // STRUCT
        //---------------------------------------------------------------------
        public struct State
        {
            public int Count;
            public bool InfiniteStatus;
            public DateTime InfiniteEndTime;
        }

        //---------------------------------------------------------------------
        // PROPERTIES
        //---------------------------------------------------------------------
        // > Heart State
        public static State CurrentState
        {
            get {
                // Before Init, the count comes straight from storage and InfiniteStatus is always
                // false, even if the stored end time is still in the future.
                return new State() {
                    Count = isInitialzed ? count : Model.BasicStorage.HeartCount,
                    InfiniteStatus = isInitialzed && IsInfinite(),
                    InfiniteEndTime = Model.BasicStorage.InfiniteHeartEndTime
                };
            }
        }

        //---------------------------------------------------------------------
        // UNITY
        //---------------------------------------------------------------------
        public override void OnUnregistering()
        {
            // Stops the charge loop so it does not run after the module is gone.
            Melvezo.Smart.Cleanup(ref chore);
        }

        //---------------------------------------------------------------------
        // MESSAGE HANDLERS
        //---------------------------------------------------------------------
        [Melvezo.Handler]
        void Handler(TimeModule.Initialized msg)
        {
            // The timer can only start once TimeModule is ready, because UtcNow reads from that
            // module.
            StartTimer();
        }

        //---------------------------------------------------------------------
        // STATICS
        //---------------------------------------------------------------------
        public static void Init()
        {
            // A second call is ignored, so the stored count is not reloaded over the in-memory
            // one.
            if (isInitialzed)
                return;

            count = Model.BasicStorage.HeartCount;
            lastChargeDateTime = new DateTime(Model.BasicStorage.LastHeartChargeTick);
            // Caps the offline gap at one day, which also keeps the later (int)TotalSeconds casts
            // in range for very old or zero ticks. Example: a last charge three days ago becomes
            // exactly 86,400 s ago, giving 48 charges, which Modify clamps to 5.
            if (DAY_TICK < (UtcNow().Ticks - lastChargeDateTime.Ticks))
                lastChargeDateTime = new DateTime(UtcNow().Ticks - DAY_TICK);

            // A heart reserved in the previous session is spent now, with keepChargeTimer set so
            // that spending it does not restart the refill timer.
            CheckAndUseReserved(false, true);
            isInitialzed = true;
        }

        public static void StartTimer()
        {
            Init();

            // Removes any running loop first, so calling StartTimer again never leaves two loops
            // charging in parallel.
            Melvezo.Smart.Cleanup(ref chore);
            chore = Melvezo.Chore.Execute(UpdateCount);

            stateUpdatedMsg.Dispatch();
        }

        public static int GetChargeRemainTime()
        {
            // Example: the last charge was 750 s ago, so 1800 − 750 = 1050 s remain. The result
            // never goes below 0, even when charging is overdue or the count is full.
            var deltaSeconds = (int)(UtcNow() - lastChargeDateTime).TotalSeconds;
            return Math.Max(CHARGE_DURATION - deltaSeconds, 0);
        }

        public static int GetChargeElapsedTime()
        {
            // Lies between 0 and CHARGE_DURATION, because the remaining time is clamped.
            return CHARGE_DURATION - GetChargeRemainTime();
        }

        public static string GetChargeRemainTimeString()
        {
            var timeSpan = TimeSpan.FromSeconds(GetChargeRemainTime());
            // The remaining time is at most 1800 s, so the minutes and seconds fields are enough.
            // Example: 1050 s gives "17:30".
            var minute = timeSpan.Minutes.ToString().PadLeft(2, '0');
            var second = timeSpan.Seconds.ToString().PadLeft(2, '0');
            return string.Format("{0}:{1}", minute, second);
        }

        public static bool CanUse(int cost)
        {
            // Infinite mode allows any cost, including more hearts than are owned.
            if (IsInfinite())
                return true;

            // Example: with 3 hearts and a reserved use, costs up to 2 are allowed.
            return (cost <= (count - (ReserveUse ? 1 : 0)));
        }

        public static bool Use(int cost, bool silentUpdate = false, bool keepChargeTimer = false)
        {
            // In infinite mode the count stays the same and no Used message is sent, but the
            // result is still true.
            if (IsInfinite())
                return true;

            // Spending hearts that are not there fails without changing anything.
            if (count < cost)
                return false;

            Model.BasicStorage.LastHeartUseTime = UtcNow();

            var prevCount = count;
            var result = Modify(-cost, false, silentUpdate);
            // The refill timer restarts only when a use drops the count from full to below full;
            // otherwise a running countdown continues. Example: 5→4 restarts the timer, while 4→3
            // keeps it.
            if (!keepChargeTimer && result && prevCount >= 5 && count < 5)
                ResetChargeTimer(0, silentUpdate);

            if (result)
                usedMsg.Dispatch();

            return result;
        }

        public static void CheckAndUseReserved(bool cancel, bool keepChargeTimer = false)
        {
            // Without a reservation, both cancel and use are no-ops.
            if (!ReserveUse)
                return;

            // With cancel set, the reservation is simply cleared and no heart is spent.
            if (!cancel)
                Use(1, false, keepChargeTimer);

            ReserveUse = false;
        }

        public static bool Charge(int amount, int chargeTimeOffset = 0, bool allowOverCharge = false, bool silentUpdate = false)
        {
            // 1) 조건이 맞는지 확인한다.
            if (amount <= 0)
            {
                Debug.LogWarning($"{nameof(Heart)}.{nameof(Charge)} 실패: 0이하의 값은 인자로 사용할 수 없습니다.");
                return false;
            }

            // 2) 보유 하트 수를 올림
            var result = Modify(amount, allowOverCharge, silentUpdate);

            // 3) Charge를 도중에 한 경우, 현재 하트 상태에 따라 시간을 재지정해줌
            if (result)
                ResetChargeTimer(chargeTimeOffset, silentUpdate);

            return result;
        }

        public static System.Collections.IEnumerator Buy(Action funcOnSuccess = null,
            Action funcOnFail = null, Action funcOnCancel = null)
        {
            // The loop repeats only after the player buys coins, so the heart dialog is shown
            // again. Every other path ends with yield break.
            while (true)
            {
                // 초기 상태 셋업
                new MT.PlayerStatus.ChangerOrderLayer() { IsLayerOverDialog = true }.Dispatch();
                new PlayerStatus.SetEnableCall() { Enable = false }.Dispatch();

                var isConfirmed = false;
                var heartTransferOrder = HeartTransfer.Order.None;

                // 1) 하트가 없는 경우에만 Shortage Dialog를, 아니라면 구매 Dialog를 출력
                if (SyncResources.StageNumber <= 28 && CurrentState.Count == 0)
                {
                    var shortageDialog = HeartShortageDialog.Show(Heart.BUY_PRICE, DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
                    yield return DialogEx.WaitForClose(shortageDialog);

                    isConfirmed = shortageDialog.IsConfirmed;
                    heartTransferOrder = shortageDialog.Order;
                }
                else
                {
                    BuyHeartDialog buyHeartDialog = BuyHeartDialog.Show(BUY_PRICE, DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
                    yield return DialogEx.WaitForClose(buyHeartDialog);

                    isConfirmed = buyHeartDialog.IsConfirmed;
                    heartTransferOrder = buyHeartDialog.Order;
                }

                // A dialog that was not confirmed may still have asked for a heart send or request
                // through its Order.
                if (!isConfirmed)
                {
                    var toy = Melvezo.GameSystem.FindModule<Melvezo.ToyModule>();
                    // The flow cancels when there is no transfer order, or on a non-editor build
                    // that is not a player, has no ToyModule or is not logged in.
                    if (heartTransferOrder == HeartTransfer.Order.None ||
                        ((!Melvezo.UnityPlatform.IsEditor) && (!Melvezo.UnityPlatform.IsPlayer || toy == null || !toy.IsLogined)))
                    {
                        Melvezo.DelegateExtMethod.Fire(funcOnCancel);
                    }
                    else if (Melvezo.UnityPlatform.IsPlayer == false ||
                        toy.IsSnsConnected(WELVIVIK.NPSnsType.NPSnsFacebook))
                    {
                        // 2) 연동되어 있을 경우에는 그대로 하트 요청/받기 창으로 이동시킨다.
                        if (heartTransferOrder == HeartTransfer.Order.Send)
                            HeartTransferDialog.Show(HeartTransfer.Order.Send, new Vector3(0, 50), DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
                        else if (heartTransferOrder == HeartTransfer.Order.Request)
                            HeartTransferDialog.Show(HeartTransfer.Order.Request, new Vector3(0, 50), DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
                    }
                    else
                    {
                        // 3) 연동되어 있지 않은 경우에는 페이스북 연동을 시도하도록 한다.
                        new PlayerStatus.ChangerOrderLayer() { IsLayerOverDialog = false }.Dispatch();
                        new PlayerStatus.SetEnableCall() { Enable = true }.Dispatch();

                        ClosableDialog dialog = ClosableDialog.Show(Model.I18N.GetText("dialog_notice"), Model.I18N.GetText("dialog_facebookConnectNeeded"),
                            Model.I18N.GetText("btn_optionFacebookLogin"), DialogOptions.AutoClose);
                        yield return DialogEx.WaitForClose(dialog);

                        // 4) 연동 버튼을 누르면 연동 시도를 하도록 하고, 연동 여부를 확인한다.
                        if (dialog.IsConfirmed)
                        {
                            // If the connect attempt cannot start, the coroutine ends without
                            // firing any callback.
                            if (!toy.ConnectToSns(WELVIVIK.NPSnsType.NPSnsFacebook))
                                yield break;

                            // Waits for the next AccountLinkResult message, which reports whether
                            // the link succeeded.
                            var linkResult = Melvezo.WaitFor.Message<ToyModule.AccountLinkResult>(null);
                            yield return linkResult;

                            if (linkResult.Message.Result)
                            {
                                // After a successful link, asks the mail module to check mail
                                // (Count 5, Interval 3), then shows a confirmation and treats the
                                // flow as cancelled.
                                new MailModule.CheckMail() { Count = 5, Interval = 3f }.Dispatch();

                                yield return BasicDialog.Wait(string.Empty, Model.I18N.GetText(
                                    "dialog_facebookConnected"), Model.I18N.GetText("btn_ok"), DialogOptions.AutoClose);

                                Melvezo.DelegateExtMethod.Fire(funcOnCancel);
                            }
                            else
                                yield return BasicDialog.Wait(string.Empty, Model.I18N.GetText("dialog_facebookConnectFailed"),
                                    Model.I18N.GetText("btn_ok"), DialogOptions.AutoClose);
                        }
                        else
                        {
                            Melvezo.DelegateExtMethod.Fire(funcOnCancel);
                        }
                    }
                }
                else
                {
                    // 구매였다면 구매 로직으로 이어서 진행
                    if (BUY_PRICE <= SyncResources.Coin)
                    {
                        yield return TryBuy(funcOnSuccess, funcOnFail);
                    }
                    else
                    {
                        // 코인 구매 후 처음부터 다시 진행
                        yield return DialogSequence.PurchaseCoin(
                            true, Model.I18N.GetText("dialog_noCoin"), DialogOptions.AutoClose);
                        continue;
                    }
                }

                // 원래대로 초기화
                new PlayerStatus.ChangerOrderLayer() { IsLayerOverDialog = false }.Dispatch();
                new PlayerStatus.SetEnableCall() { Enable = true }.Dispatch();
                yield break;
            }
        }

        public static DateTime GetFullChargedTime()
        {
            // Only an exact match returns now; an over-charged count falls through, and the Max
            // clamp reduces it to the current remaining time.
            if (count == MAX_COUNT)
                return Now();

            // Example: with 2 hearts and 600 s left on the current charge, 600 + 1800 × 2 = 4200 s
            // until full.
            var remainSec = GetChargeRemainTime()
                + CHARGE_DURATION * Mathf.Max(MAX_COUNT - count - 1, 0);

            return Now().Add(TimeSpan.FromSeconds(remainSec));
        }

        public static void AddInifiniteTime(TimeSpan duration)
        {
            // Extends active infinite time from its current end; otherwise counts from now.
            // Example: 10 minutes left plus 1 hour ends 70 minutes from now.
            if (IsInfinite())
                Model.BasicStorage.InfiniteHeartEndTime += duration;
            else Model.BasicStorage.InfiniteHeartEndTime = UtcNow() + duration;

            stateUpdatedMsg.Dispatch();
            new InfiniteStateUpdated().Dispatch();
            SaveInfo();
        }

        public static int GetInfiniteRemainTime(long customEndTimeTick = 0)
        {
            // A tick of 0 means the stored end time is used; any other value is treated as a
            // custom end time, as the status UI passes for its own state.
            var endTimes = (customEndTimeTick == 0) ? Model.BasicStorage.InfiniteHeartEndTime : new DateTime(customEndTimeTick);
            var deltaSeconds = (int)(endTimes - UtcNow()).TotalSeconds;
            return Math.Max(deltaSeconds, 0);
        }

        public static string GetInfiniteRemainTimeString(long customEndTimeTick = 0)
        {
            var timeSpan = TimeSpan.FromSeconds(GetInfiniteRemainTime(customEndTimeTick));
            return Model.I18N.GetLocalizedTimeSpanForStatus(timeSpan);
        }

        /// <summary>
        /// Development helper: sets the count to zero and restarts the refill countdown from now.
        /// </summary>
        public static bool Remove_Dev()
        {
            var result = Modify(-count);

            if (result)
                ResetChargeTimer();

            return result;
        }

        public static void RemoveInfiniteTime_Dev()
        {
            // DateTime.MinValue is always earlier than now, so IsInfinite becomes false at once.
            Model.BasicStorage.InfiniteHeartEndTime = DateTime.MinValue;
            SaveInfo();
        }

        //---------------------------------------------------------------------
        // PRIVATES
        //---------------------------------------------------------------------
        private static System.Collections.IEnumerator UpdateCount()
        {
            while (true)
            {
                var deltaSeconds = (int)(UtcNow() - lastChargeDateTime).TotalSeconds;
                // Charges whole elapsed periods while below max and keeps the leftover seconds as
                // a negative offset. At max no charge happens, and StateUpdated is sent each
                // second while the elapsed time changes.
                if (count < MAX_COUNT && CHARGE_DURATION <= deltaSeconds)
                    Charge(deltaSeconds / CHARGE_DURATION, -(deltaSeconds % CHARGE_DURATION));
                else if (chargeDeltaTime != deltaSeconds)
                {
                    stateUpdatedMsg.Dispatch();
                    chargeDeltaTime = deltaSeconds;
                }

                yield return Melvezo.WaitFor.GameSeconds(1);
            }
        }

        private static DateTime UtcNow()
        {
            var timeModule = Melvezo.GameSystem.FindModule<TimeModule>();
            // TimeModule must be registered; this helper and Now dereference the module without a
            // null check.
            return timeModule.UniversalTime;
        }

        private static DateTime Now()
        {
            var timeModule = Melvezo.GameSystem.FindModule<TimeModule>();
            return timeModule.ClockTime;
        }

        private static bool Modify(int delta, bool allowOverCharge = false,
            bool silentUpdate = false)
        {
            // A change that would make the count negative is refused, which is how Use and
            // Remove_Dev avoid underflow.
            if ((count + delta) < 0)
                return false;

            count += delta;
            // The count is clamped to MAX_COUNT unless over-charging is allowed.
            if (!allowOverCharge && MAX_COUNT < count)
                count = MAX_COUNT;

            if (!silentUpdate)
                stateUpdatedMsg.Dispatch();

            // Each successful change writes the count and the charge time to storage immediately.
            SaveInfo();

            return true;
        }

        private static void ResetChargeTimer(int chargeTimeOffset = 0, bool silentUpdate = false)
        {
            var utc = UtcNow();
            lastChargeDateTime = utc.AddSeconds(chargeTimeOffset);
            // Equals −offset (for example, 400 for an offset of −400), so UpdateCount does not
            // dispatch StateUpdated again for the same elapsed value.
            chargeDeltaTime = (int)(utc - lastChargeDateTime).TotalSeconds;
            if (!silentUpdate)
                stateUpdatedMsg.Dispatch();

            SaveInfo();
        }

        private static void SaveInfo()
        {
            Model.BasicStorage.HeartCount = count;
            Model.BasicStorage.LastHeartChargeTick = lastChargeDateTime.Ticks;
            StorageModule.SaveNow<Model.BasicStorage>();
        }

        private static IEnumerator TryBuy(Action funcOnSuccess, Action funcOnFail)
        {
            ChoreReturnEnumerator<bool> returnEnumerator;
            // Waits for the purchase of the HeartFull product and reads its boolean result.
            yield return returnEnumerator =
                PurchaseHelper.WaitForPurchaseReturn(Protocol.PurchaseKind.HeartFull);

            if (!returnEnumerator.Value)
            {
                funcOnFail.Fire();
                yield break;
            }

            // A charge of MAX_COUNT is clamped to full, and the refill timer is reset to now.
            var success = Heart.Charge(MAX_COUNT);
            if (success)
                funcOnSuccess.Fire();
            else funcOnFail.Fire();
        }

        private static bool IsInfinite()
        {
            // Infinite mode is still active at the exact end moment, because the comparison is
            // inclusive.
            return (UtcNow() <= Model.BasicStorage.InfiniteHeartEndTime);
        }
    }
}
