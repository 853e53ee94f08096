/*
 * Menu slot for a limited offer, displayable only while an offer is on sale and its args have Type
 * "MothersDay". CheckVisibleCondition also runs the countdown: it stops any running timer and
 * starts a new one when the slot becomes visible. The timer refreshes the remaining-time text once
 * per game second. When that text comes back empty, it hides the text and dispatches
 * LimitedOfferExpired. Offer begin and end messages ask the owning menu to refresh visibility.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.UI;
using static MT.SpecialOfferModule;

namespace MT
{
	public class MothersDayOfferMenu : MenuSlotEntity
	{
		// 한정 오퍼 인자(type=...)로 구분한다
		const string OFFER_TYPE = "MothersDay";

		[Injection]
		SpecialOfferModule specialOfferModule;

		[Managed]
		Chore timerChore;

		[Prefab("Town/Menu/MothersDayOffer")]
		public override RectTransform RectTr { get; protected set; }

		[Prefab("Town/Menu/MothersDayOffer")]
		public override Button Button { get; protected set; }

		[Prefab("Town/Menu/MothersDayOffer", ChildPath = "Timer/Text")]
		public Text TimeText { get; protected set; }

		protected override bool OnSetup()
		{
			CheckVisibleCondition = value =>
			{
				// Cleared on every evaluation so repeated refreshes never leave two timers
				// running.
				Smart.Cleanup(ref timerChore);
				if (value && IsDisplayable())
				{
					timerChore = Chore.Execute(TimerChore);
					return true;
				}
				return false;
			};
			// Fills or hides the time text before the slot is first shown.
			UpdateTime();
			return base.OnSetup();
		}

		protected override void OnCleanup()
		{
			CheckVisibleCondition = null;
			base.OnCleanup();
		}

		[Handler("TownMenuCanvas/MothersDayOffer")]
		void Handler(InputAssistant.Clicked msg)
		{
			// Clicks on a hidden slot are ignored.
			if (IsVisible == false)
				return;

			SoundModule.PlaySound("ButtonClick");
			new OpenLimitedOffer().Dispatch();
		}

		[Handler]
		void Handler(LimitedOfferBegin msg)
		{
			RefreshVisible();
		}

		[Handler]
		void Handler(LimitedOfferEnd msg)
		{
			RefreshVisible();
		}

		public override float GetPriority()
		{
			var diff = specialOfferModule.LimitedOfferEndTime - TimeModule.Now();
			// The sooner the offer ends, the higher the priority: 24 hours left gives 976, and 2
			// hours gives 998.
			return 1000f - (float)diff.TotalHours;
		}

		public override bool IsDisplayable()
		{
			if (specialOfferModule.IsLimitedOfferOnSale == false)
				return false;

			var args = specialOfferModule.FindSpecialOfferArgsById(specialOfferModule.GetCurrentLimitedOfferId());
			return args != null && args.Type == OFFER_TYPE;
		}

		System.Collections.IEnumerator TimerChore()
		{
			// Re-activated because UpdateTime may have hidden the text earlier.
			TimeText.SetActive(true);
			while (true)
			{
				if (UpdateTime() == false)
				{
					new LimitedOfferExpired().Dispatch();
					break;
				}

				yield return WaitFor.GameSeconds(1f);
			}
		}

		bool UpdateTime()
		{
			var remainTimeText = specialOfferModule.GetLimitedOfferRemainTimeText();
			if (remainTimeText.IsNullOrEmpty() == false)
			{
				TimeText.SetText(remainTimeText);
				return true;
			}

			TimeText.SetActive(false);
			return false;
		}
	}
}
