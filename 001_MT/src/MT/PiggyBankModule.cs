/*
 * Runs a coin-filling purchase offer whose state is persisted: the coin count lives in
 * StashStorage, while the product id, timers and flags live in BasicStorage, saved after each
 * change. UpdatePiggyBank starts or advances an offer of type A or B once stage 13 is reached.
 * AddCoin fills the count up to the product's ArgMax. OpenDialogReq decides whether the buy dialog
 * opens. Purchased and Expired both end the offer through Expire, which clears the product and
 * schedules the next offer two days later. Each state change dispatches
 * PiggyBankMenu.UpdateVisible so the menu button can refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Melvezo;
using UnityEngine;

using MT.Common;
using MT.Model;

namespace MT
{
	//US1-77368 돼지저금통 모듈
	public class PiggyBankModule : Module
	{
		public class Purchased : MessageBase { }

		public class OpenDialogReq : RequestBase
		{
			public bool Update;		//돼지저금통 갱신
			public bool NotOpen;	//돼지저금통 팝업창을 열지 않도록 함
			public bool FromButton; //메뉴 등 버튼으로부터 왔다면 true
		}

		public class Expired : MessageBase { }

		public class OfferBegined : MessageBase { }

		[Injection]
		BillingModule billingModule;

		public const string TYPE_A_PID = "com.cyletix.melvezo.runwaystory_0041_piggybank";
		public const string TYPE_B_PID = "com.cyletix.melvezo.runwaystory_0042_piggybank";

		/// <summary>
		/// Persisted under "PIGGY_BANK" and defaulting to 0; it is static, so it is readable
		/// without the module instance.
		/// </summary>
		public static int CurrentCoin
		{
			get => StashStorage.GetInt("PIGGY_BANK", 0);
			set => StashStorage.SetInt("PIGGY_BANK", value);
		}

		/// <summary>
		/// LastCurrentCoin and LastAddedCoin hold a snapshot of the latest AddCoin call: the count
		/// before filling and the amount actually added.
		/// </summary>
		public int LastCurrentCoin { get; protected set; }
		public int LastAddedCoin { get; protected set; }

		/// <summary>
		/// Set when AddCoin crosses ArgMin; it forces the next dialog request to open, then gets
		/// cleared.
		/// </summary>
		bool isPurchaseActivated;

		//----------------------------------------------------------------
		public override void OnRegistered()
		{
			LastCurrentCoin = 0;
			LastAddedCoin = 0;
		}

		public override void OnUnregistering()
		{
		}

		//----------------------------------------------------------------

		[RequestHandler(ChoreScheme.Single)]
		IEnumerator Handler(OpenDialogReq req)
		{
			if (req.Update)
				UpdatePiggyBank();

			var now = Now();
			if (!BasicStorage.PiggyBankProductId.IsNullOrEmpty() && !req.NotOpen)
			{
				// && binds tighter than ||, so the check opens the dialog in four cases: when it
				// comes from a button, after activation, when the bank is full and more than 30
				// minutes have passed since the last auto popup, or when the last auto popup fell
				// on another day. For example, a last popup at 23:50 and a time of 00:10 differ in
				// DayOfYear, so the dialog opens.
				if (req.FromButton || isPurchaseActivated || 
					(GetItem() != null && GetItem().ArgMax == CurrentCoin && BasicStorage.LastPiggyBankAutoPopupTime.AddMinutes(30) < now
					|| BasicStorage.LastPiggyBankAutoPopupTime.Year != now.Year || BasicStorage.LastPiggyBankAutoPopupTime.DayOfYear != now.DayOfYear))
				{
					isPurchaseActivated = false;

					// OpenDialog stamps LastPiggyBankAutoPopupTime, so the 30-minute and day
					// checks above measure from this point.
					yield return OpenDialog();
				}
			}

			// The reply is sent on every path, including when no dialog was shown.
			req.Reply();
		}

		[Handler]
		void Handler(Purchased msg)
		{
			CurrentCoin = 0;

			// Only type A is marked sold out, which keeps IsOfferA false afterward; type B can be
			// offered again after the cooldown.
			if (BasicStorage.PiggyBankProductId == TYPE_A_PID)
			{
				BasicStorage.IsPiggyBankASoldOut = true;
				StorageModule.Save<BasicStorage>();
			}

			Expire();
		}

		[Handler]
		void Handler(Expired msg)
		{
			Expire();
		}

		//----------------------------------------------------------------
		[DevCommand("INAPP & TOY", "돼지저금통 초기화")]
		void ClearPiggyBankDev()
		{
			CurrentCoin = 0;
			BasicStorage.PiggyBankProductId = string.Empty;
			BasicStorage.NextPiggyBankTime = DateTime.MinValue;
			BasicStorage.LastPiggyBankAutoPopupTime = DateTime.MinValue;
			BasicStorage.PiggyBankExpireTime = DateTime.MinValue;
			BasicStorage.IsPiggyBankASoldOut = false;
			BasicStorage.IsPiggyBankATimerInitialized = false;
			BasicStorage.IsPiggyBankBTimerInitialized = false;
			BasicStorage.IsFullPiggyBankPopupped = false;
			StorageModule.Save<BasicStorage>();

			new PiggyBankMenu.UpdateVisible().Dispatch();
		}

		[DevCommand("INAPP & TOY", "돼지저금통 받기시도")]
		void ReceivePiggyBankDev()
		{
			UpdatePiggyBank();
		}

		[DevCommand("INAPP & TOY", "돼지저금통 코인수정")]
		IEnumerator SetCurrentCoin()
		{
			var dialog = InputDialog.Show("돼지저금통 코인", "변경 코인값", "확인", "취소", DialogOptions.AutoClose);
			yield return dialog.WaitForClose();
			if (!dialog.IsConfirmed || dialog.Input.IsNullOrEmpty())
				yield break;

			var item = GetItem();

			if (item == null)
				yield break;

			// The input is clamped to the product's range; for example, 9000 with ArgMax 5000
			// stores 5000, and -10 stores 0.
			CurrentCoin = Mathf.Clamp(dialog.Input.ToInt(), 0, item.ArgMax);
		}

		[DevCommand("INAPP & TOY", "돼지저금통 채우기 연출")]
		IEnumerator PiggyBankShowTest()
		{
			var dialog = InputDialog.Show("돼지저금통 연출", "Min,Max,Cur,Add", "확인", "취소", DialogOptions.AutoClose);
			yield return dialog.WaitForClose();
			if (!dialog.IsConfirmed || dialog.Input.IsNullOrEmpty())
				yield break;

			var inputs = dialog.Input.Split(',');
			if (inputs.Length != 4)
				yield break;

			// Example input "4000,5000,4800,500" gives min 4000, max = Max(6000, 5000) = 6000, cur
			// 4800, and add = Min(500, 6000 - 4800) = 500.
			var min = inputs[0].ToInt(3000);
			var max = Mathf.Max(min + 2000, inputs[1].ToInt(5000));
			var cur = Mathf.Clamp(inputs[2].ToInt(min), 0, max);
			var add = Mathf.Min(inputs[3].ToInt(100), max - cur);

			PiggyBankResultDialog.Show(min, max, cur, add, DialogOptions.NoBackground);
		}

		public string GetPid()
			=> BasicStorage.PiggyBankProductId;

		public bool IsExpired()
			=> BasicStorage.PiggyBankExpireTime < Now();

		public PayItemRow GetItem()
			=> billingModule.FindPayItemById(BasicStorage.PiggyBankProductId);

		public void AddCoin(int coin)
		{
			var item = GetItem();

			if (item == null)
				return;

			// Activation triggers only on the call that crosses ArgMin; for example, with ArgMin
			// 1000, a current count of 900 and coin 150, the check is 900 < 1000 and 1000 <= 1050,
			// so it activates.
			if (CurrentCoin < item.ArgMin && item.ArgMin <= CurrentCoin + coin)
				isPurchaseActivated = true;

			LastCurrentCoin = CurrentCoin;
			var addCoin = GetAddCoinValue(coin);
			// The fill is capped at ArgMax; for example, with type A, ArgMax 5000 and a current
			// count of 4900, coin 50 becomes 200, but only 100 is added.
			LastAddedCoin = Mathf.Min(item.ArgMax - LastCurrentCoin, addCoin); //돼지저금통 채우기
			CurrentCoin += LastAddedCoin;
		}

		public int GetAddCoinValue(int coin)
		{
			// Type A multiplies by 4 and type B by 10; with no active product the result is 0, so
			// nothing is added.
			if (GetPid() == TYPE_A_PID)
			{
				return coin * 4;
			}
			else if (GetPid() == TYPE_B_PID)
			{
				return coin * 10;
			}
			else
			{
				return 0;
			}
		}

		public string GetRemainTimeText()
		{
			// Reading the text for an expired offer also advances the offer state through
			// UpdatePiggyBank.
			if (BasicStorage.PiggyBankExpireTime < Now())
			{
				UpdatePiggyBank();
				return string.Empty;
			}

			var time = BasicStorage.PiggyBankExpireTime - Now();
			return I18N.GetLocalizedTimeSpanShort(time);
		}

		/// <summary>
		/// The curve is piecewise around pivot: t below pivot maps into [0, pivot] and the rest
		/// into [pivot, 1], with each half rescaled to x in [0, 1]. At x = 0 the eased term is 0,
		/// and at x = 1 it is 2 - 1 = 1, so both halves meet at pivot. Keep pivot below 1, because
		/// the second branch divides by 1 - pivot.
		/// </summary>
		public static float PiggyBarEase(float t, float pivot)
		{
			t = Mathf.Clamp(t, 0f, 1f);
			if (t < pivot)
			{
				var x = t / pivot;
				return (x * 2f - Easing.SineIn(x)) * pivot;
			}
			else
			{
				var x = (t - pivot) / (1f - pivot);
				return (x * 2f - Easing.SineOut(x)) * (1f - pivot) + pivot;
			}
		}

		//----------------------------------------------------------------
		private void UpdatePiggyBank()
		{
			// Nothing changes before stage 13 or during the cooldown set by Expire.
			if (SyncResources.StageNumber < 13)
				return;

			var now = Now();
			if (now < BasicStorage.NextPiggyBankTime)
				return;

			if (BasicStorage.PiggyBankProductId.IsNullOrEmpty())
			{
				//돼지저금통이 비어있으므로 돼지저금통 갱신
				//A or B
				if (IsOfferA())
				{
					//A
					BasicStorage.PiggyBankProductId = TYPE_A_PID;
					// A new type A offer lasts 11 hours, and its expiry counter starts at 0 for
					// the two-step expiry below.
					BasicStorage.PiggyBankExpireTime = now.AddHours(11);
					BasicStorage.IsPiggyBankATimerInitialized = true;
					BasicStorage.PiggyBankExpiredCount = 0;

					new OfferBegined().Dispatch();
				}
				else
				{
					//B
					BasicStorage.PiggyBankProductId = TYPE_B_PID;
					// A type B offer runs for 6 days.
					BasicStorage.PiggyBankExpireTime = now.AddDays(6);
					BasicStorage.IsPiggyBankBTimerInitialized = true;
					new OfferBegined().Dispatch();
				}
			}
			else if (BasicStorage.PiggyBankProductId == TYPE_A_PID && BasicStorage.PiggyBankExpireTime < now)
			{
				//A타입이며 A가 만료됨

				if (BasicStorage.PiggyBankExpiredCount == 0 || !BasicStorage.IsPiggyBankATimerInitialized)
				{
					//A타입이며 A가 첫 만료 
					BasicStorage.PiggyBankExpireTime = now.AddDays(6);
					BasicStorage.PiggyBankExpiredCount = 1;
					BasicStorage.LastPiggyBankAutoPopupTime = DateTime.MinValue; //팝업 시간을 0으로 해서 바로 노출될 수 있게 처리

					new PiggyBankMenu.UpdateVisible().Dispatch();
				}
				else if (BasicStorage.PiggyBankExpiredCount == 1)
				{
					//A타입이며 A가 2회째 만료
					new Expired().Dispatch();
				}
			}
			else if (BasicStorage.PiggyBankProductId == TYPE_B_PID)
			{
				//B타입이며 B의 타이머가 없음
				if (!BasicStorage.IsPiggyBankBTimerInitialized)
				{
					BasicStorage.PiggyBankExpireTime = now.AddDays(6);
					BasicStorage.IsPiggyBankBTimerInitialized = true;
				}

				//B타입이며 B의 유효시간이 지남
				if(BasicStorage.PiggyBankExpireTime < now)
					new Expired().Dispatch();
			}

			// The save and the menu refresh run for every branch, including those that changed
			// nothing.
			StorageModule.Save<BasicStorage>();
			new PiggyBankMenu.UpdateVisible().Dispatch();
		}

		bool IsOfferA()
		{
			// A is offered only if it is not marked sold out locally and not listed in the
			// server's bought ids.
			return !BasicStorage.IsPiggyBankASoldOut && !SyncResources.InAppPayInfo.BoughtIds.Contains(TYPE_A_PID);
		}

		IEnumerator OpenDialog()
		{
			var pid = BasicStorage.PiggyBankProductId;
			var product = billingModule.FindProductById(pid);
			var item = billingModule.FindPayItemById(pid);
			// Without store product info, the price falls back to "$" plus the table price.
			var price = product == null ? "$" + item.Price : product.LocalizedPrice;

			BasicStorage.LastPiggyBankAutoPopupTime = Now();
			StorageModule.Save<BasicStorage>();

			var showProgressBar = true;
			// For a full bank, the progress bar is shown only the first time; Expire resets the
			// flag for the next offer.
			if (item.ArgMax == CurrentCoin)
			{
				if (BasicStorage.IsFullPiggyBankPopupped)
				{
					showProgressBar = false;
				}
				else
				{
					BasicStorage.IsFullPiggyBankPopupped = true;
					StorageModule.Save<BasicStorage>();
				}
			}

			yield return DialogSequence.BuyPiggyBank(item, CurrentCoin, price, showProgressBar, DialogOptions.AutoCloseChildDialog);
		}

		DateTime Now()
		{
			// The dev time offset is added here, so every expiry and popup check in the module
			// uses the shifted clock.
			return TimeModule.Now() + BasicStorage.TimeAdjustForDev;
		}

		void Expire()
		{
			// Sets the two-day cooldown that UpdatePiggyBank checks before starting a new offer.
			BasicStorage.NextPiggyBankTime = Now().AddDays(2);
			BasicStorage.PiggyBankProductId = string.Empty;
			BasicStorage.IsFullPiggyBankPopupped = false;
			StorageModule.Save<BasicStorage>();

			new PiggyBankMenu.UpdateVisible().Dispatch();
		}
	}
}
