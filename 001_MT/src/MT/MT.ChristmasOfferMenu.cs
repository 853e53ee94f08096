/*
 * A slot menu for a limited-time offer, shown only while the special offer module reports an offer
 * on sale whose current id equals one fixed id. Each visibility check that passes starts a timer
 * chore that rewrites the remaining-time text once per game second, and when that text comes back
 * empty it hides the text and dispatches LimitedOfferExpired. Offer begin and end messages rerun
 * the check, and clicks dispatch OpenLimitedOffer. The priority grows as the end time nears, so a
 * group that sorts by priority puts this slot first as it runs out.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.UI;
using static MT.SpecialOfferModule;

namespace MT
{
	public class ChristmasOfferMenu : MenuSlotEntity
	{
		[Injection]
		SpecialOfferModule specialOfferModule;

		[Managed]
		Chore timerChore;

		[Prefab("Town/Menu/ChristmasOffer")]
		public override RectTransform RectTr { get; protected set; }

		[Prefab("Town/Menu/ChristmasOffer")]
		public override Button Button { get; protected set; }

		[Prefab("Town/Menu/ChristmasOffer", ChildPath = "Timer/Text")]
		public Text TimeText { get; protected set; }
		
		protected override bool OnSetup()
		{
			CheckVisibleCondition = value =>
			{
				// Any earlier timer chore is cleaned up first, so each passing check restarts the
				// timer and a failing one leaves none running.
				Smart.Cleanup(ref timerChore);
				if (value && IsDisplayable())
				{
					timerChore = Chore.Execute(TimerChore);
					return true;
				}
				return false;
			};
			// The text is filled once at setup so it is correct before the first timer tick.
			UpdateTime();
			return base.OnSetup();
		}

		protected override void OnCleanup()
		{
			CheckVisibleCondition = null;
			base.OnCleanup();
		}

		[Handler("TownMenuCanvas/ChristmasOffer")]
		void Handler(InputAssistant.Clicked msg)
		{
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
			// With 5 hours left the priority is 995 and with 48 hours it is 952, and once the end
			// time has passed it rises above 1000.
			return 1000f - (float)diff.TotalHours;
		}

		public override bool IsDisplayable()
		{
			return specialOfferModule.IsLimitedOfferOnSale && specialOfferModule.GetCurrentLimitedOfferId() == "so0005";
		}

		System.Collections.IEnumerator TimerChore()
		{
			TimeText.SetActive(true);
			while (true)
			{
				// An empty remaining-time text is taken as the end of the offer, and the loop
				// stops after announcing it.
				if (UpdateTime() == false)
				{
					new LimitedOfferExpired().Dispatch();
					break;
				}

				// Ticks use game seconds rather than real time.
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
