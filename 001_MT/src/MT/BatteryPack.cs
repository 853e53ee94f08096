/*
 * Tracks a regenerating stock of battery packs in static state. Init restores the count and the
 * last charge time from basic storage once, and every change goes through Modify or
 * ResetChargeTimer, which both save. When the time module is initialized, StartTimer launches one
 * UpdateCount loop that turns elapsed UTC seconds into whole charges and dispatches StateUpdated
 * for display. Use, Charge and the coin purchase in Buy/TryBuy all change the count through the
 * same path. A reserved use is spent on Init or through CheckAndUseReserved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;

namespace MT
{
	// NOTE : 배터리가 Full 상태일때 저장되는 데이터를 초기화하기 때문에 리셋이 필요 없다
	public class BatteryPack : Melvezo.Module
	{
		public class StateUpdated : MessageBase { }
		public class Used : MessageBase { }

		/// <summary>
		/// Regular charging stops at this count, because Modify clamps to it unless over-charging
		/// is allowed.
		/// </summary>
		public const int MAX_COUNT = 5;
		public  const int BUY_PRICE = 900;

		public static bool BuyAtTown = false; // 마을에서 구매 연출 구분을 위한 flag

		const int CHARGE_DURATION = 30 * 60; // 30분 (초)

		static int count;
		/// <summary>
		/// Last elapsed-seconds value seen by UpdateCount; StateUpdated is sent only when it
		/// changes, which gives one refresh per second rather than per frame.
		/// </summary>
		static int chargeDeltaTime;
		/// <summary>
		/// Start of the current charge interval in UTC; SaveInfo stores it as ticks together with
		/// the count.
		/// </summary>
		static DateTime lastChargeDateTime;
		static bool isInitialzed = false;

		static Chore chore = null;

		static StateUpdated stateUpdatedMsg = new StateUpdated();
		static Used usedMsg = new Used();

		/// <summary>
		/// Setting this saves at once; while it is true, CanUse holds one pack back.
		/// </summary>
		public static bool ReserveUse
		{
			get { return Model.BasicStorage.ReserveBatteryPackUse; }
			set
			{
				Model.BasicStorage.ReserveBatteryPackUse = value;
				SaveInfo();
			}
		}

		public static int CurrentCount
		{
			// Before Init the stored count is returned, so readers get a value even if the timer
			// has not started.
			get { return isInitialzed ? count : Model.BasicStorage.BatteryPackCount; }
		}
		public override void OnUnregistering()
		{
			Smart.Cleanup(ref chore);
		}

		[Handler]
		void Handler(TimeModule.Initialized msg)
		{
			StartTimer();
		}
		
		
		public static void Init()
		{
			// Because the state is static, only the first call restores from storage.
			if (isInitialzed)
				return;

			// 남아있는 시간을 계산하기 위한 복원
			count = Model.BasicStorage.BatteryPackCount;
			lastChargeDateTime = new DateTime(Model.BasicStorage.LastBatteryPackChargeTick);

			// 라이프팩 리저브 사용 여부 판단
			CheckAndUseReserved(false, true);
			
			isInitialzed = true;
		}

		public static void StartTimer()
		{
			Init();

			// Stopping any previous loop first keeps a single UpdateCount running even when
			// StartTimer is called again.
			Smart.Cleanup(ref chore);
			chore = Chore.Execute(UpdateCount);

			stateUpdatedMsg.Dispatch();
		}

		public static int GetChargeRemainTime()
		{
			// Seconds since the interval start, e.g. 1,200 elapsed gives 600 remaining; past 1,800
			// the result stays at 0.
			var chargeElapsedTime = (int)(UtcNow() - lastChargeDateTime).TotalSeconds;
			return Math.Max(CHARGE_DURATION - chargeElapsedTime, 0);
		}

		public static int GetChargeElapsedTime()
		{
			return CHARGE_DURATION - GetChargeRemainTime();
		}

		public static string GetChargeRemainTimeString()
		{
			var ts = TimeSpan.FromSeconds(GetChargeRemainTime());
			// Only the Minutes and Seconds parts are used; the remaining time is at most 1,800 s,
			// so a fresh interval shows 30:00.
			var tsMinsPad = ts.Minutes.ToString().PadLeft(2, '0');
			var tsSecsPad = ts.Seconds.ToString().PadLeft(2, '0');

			return string.Format("{0}:{1}", tsMinsPad, tsSecsPad);
		}

		public static bool CanUse(int cost)
		{
			// With a reserve pending, one pack is set aside: count 3 and cost 3 gives 3 <= 2,
			// which is false.
			return cost <= count - (ReserveUse ? 1 : 0);
		}

		public static bool Use(int cost, bool silentUpdate = false, bool keepChargeTimer = false)
		{
			if (count < cost) return false;
			Model.BasicStorage.LastBatteryPackUseTime = UtcNow();

			int prevCount = count;

			var isSuccess = Modify(-cost, silentUpdate, false);

			if (keepChargeTimer == false && isSuccess)
			{
				// Only the step from full to below full restarts the timer. Going 5 -> 4 starts a
				// new 30-minute interval, while 4 -> 3 keeps the interval already running.
				if (prevCount >= MAX_COUNT && count < MAX_COUNT)
				{
					// FULL 에서 처음 소모했다면, 충전 타이머 리셋 (30분 부터 차감)
					ResetChargeTimer(0, silentUpdate);
				}
			}

			if (isSuccess)
				usedMsg.Dispatch();

			return isSuccess;
		}

		/// <summary>
		/// 예약 사용 유무 판단
		/// </summary>
		/// <param name="cancel">사용을 안하고 예약을 노재시킬때</param>
		/// <param name="keepChargeTimer">이어서 충전을 유지할때</param>
		public static void CheckAndUseReserved(bool cancel, bool keepChargeTimer = false)
		{
			if (ReserveUse == false) return;

			// With cancel, the reserve is dropped without spending a pack.
			if (cancel == false)
				Use(1, false, keepChargeTimer);

			ReserveUse = false;

		}

		public static bool Charge(int amount, int chargeTimeOffset = 0, bool allowOverCharge = false, bool silentUpdate = false)
		{
			if (amount <= 0)
			{
				Debug.LogWarning("BatteryPack.Charge 실패: 0이하의 값은 인자로 사용할 수 없습니다.");
				return false;
			}

			
			var isSuccess = Modify(amount, allowOverCharge, silentUpdate);
			if (isSuccess)
			{
				// A successful charge starts a new interval shifted by the offset, so leftover
				// seconds carry over.
				ResetChargeTimer(chargeTimeOffset, silentUpdate);
			}

			return isSuccess;
		}

		public static IEnumerator Buy(Action funcOnSuccess = null, Action funcOnFail = null, Action funcOnCancel = null)
		{
			while (true)
			{
				// 레이어 작업
				new PlayerStatus.ChangerOrderLayer() { IsLayerOverDialog = true }.Dispatch();
				new PlayerStatus.SetEnableCall() { Enable = false }.Dispatch();

				// 구매 다이얼로그를 표시하고 선택을 기다립니다.
				var dialog = BuyBatteryPackDialog.Show(BUY_PRICE, DialogOptions.AutoClose | DialogOptions.CancelWhenTouchOutside);
				yield return dialog.WaitForClose();

				// 구매 여부 확인
				if (dialog.IsConfirmed == false)
				{
					// 취소 시 호출할 함수가 있으면 호출
					funcOnCancel.Fire();
					break;
				}

				// If there are not enough coins, the coin purchase flow runs and then the loop
				// shows the buy dialog again.
				if (SyncResources.Coin < BUY_PRICE)
				{
					yield return DialogSequence.PurchaseCoin(true, Model.I18N.GetText("dialog_noCoin"));
					continue;
				}

				yield return TryBuy(funcOnSuccess, funcOnFail);
				// Both break paths lead to the restore below, which undoes the layer and enable
				// state set at the top of the loop.
				break;
			}

			// 레이어 회복
			new PlayerStatus.ChangerOrderLayer() { IsLayerOverDialog = false }.Dispatch();
			new PlayerStatus.SetEnableCall() { Enable = true }.Dispatch();
		}

		public static DateTime GetFullChargedTime()
		{
			// 현재 Full 충전상태
			if (count == BatteryPack.MAX_COUNT)
			{
				// If the stock is already full, the full time is the current clock time.
				return Now();
			}

			// 현재 충전 상태
			var chargeTime = GetChargeRemainTime() + CHARGE_DURATION * Mathf.Max((MAX_COUNT - count - 1), 0);
			return Now().Add(TimeSpan.FromSeconds(chargeTime));
		}

		public static bool Remove_Dev()
		{
			// Subtracting the whole count always reaches zero, and then the interval restarts.
			var isSuccess = Modify(-count);
			if (isSuccess)
			{
				ResetChargeTimer();
			}
			return isSuccess;
		}

		static IEnumerator UpdateCount()
		{
			while (true)
			{
				var deltaTime = (int)(UtcNow() - lastChargeDateTime).TotalSeconds;

				// 하나 이상 충전시킴
				if (count < MAX_COUNT && deltaTime >= CHARGE_DURATION)
				{
					// Whole intervals become packs and the leftover is kept. For example, 4,000 s
					// gives Charge(2, -400), so the next interval already has 400 s behind it.
					var chargeOffset = deltaTime % CHARGE_DURATION;
					Charge(deltaTime / CHARGE_DURATION, -chargeOffset);
				}
				// 충전시키는 데는 이르지 않았음
				else if (chargeDeltaTime != deltaTime)
				{
					stateUpdatedMsg.Dispatch();
					chargeDeltaTime = deltaTime;
				}
				yield return WaitFor.Update();
			}
		}
		static DateTime UtcNow()
		{
			var timeModule = GameSystem.FindModule<TimeModule>();
			return timeModule.UniversalTime;
		}
		/// <summary>
		/// Uses clock time rather than UTC; GetFullChargedTime builds on this.
		/// </summary>
		static DateTime Now()
		{
			var timeModule = GameSystem.FindModule<TimeModule>();
			return timeModule.ClockTime;
		}
		static bool Modify(int delta, bool allowOverCharge = false, bool silentUpdate = false)
		{
			// A change that would go below zero is refused, and nothing is saved or dispatched.
			if (count + delta < 0) return false;

			count += delta;

			if (allowOverCharge == false && count > MAX_COUNT)
				count = MAX_COUNT;

			if (silentUpdate == false)
				stateUpdatedMsg.Dispatch();

			SaveInfo();
			return true;
		}
		static void ResetChargeTimer(int chargeTimeOffset = 0, bool silentUpdate = false)
		{
			var now = UtcNow();
			lastChargeDateTime = now.AddSeconds(chargeTimeOffset);
			// This equals minus the offset, e.g. 400 for -400, so UpdateCount sees no change
			// within the same second.
			chargeDeltaTime = (int)(now - lastChargeDateTime).TotalSeconds;

			if (silentUpdate == false)
				stateUpdatedMsg.Dispatch();

			SaveInfo();
		}

		static void SaveInfo()
		{
			Model.BasicStorage.BatteryPackCount = count;
			Model.BasicStorage.LastBatteryPackChargeTick = lastChargeDateTime.Ticks;

			StorageModule.SaveNow<Model.BasicStorage>();
		}

		static IEnumerator TryBuy(Action funcOnSuccess, Action funcOnFail)
		{
			// The purchase result is awaited; false calls the fail action.
			var purchaseReturn = PurchaseHelper.WaitForPurchaseReturn(MT.Protocol.PurchaseKind.BatteryFull);
			yield return purchaseReturn;
			if (purchaseReturn.Value == false)
			{
				funcOnFail.Fire();
			}
			else
			{
				// Adds 5 packs, which Modify clamps to MAX_COUNT: a count of 3 becomes 8, then 5.
				var success = Charge(5);
				if (success) { funcOnSuccess.Fire(); }
				else { funcOnFail.Fire(); }
			}
		}
	}
}
