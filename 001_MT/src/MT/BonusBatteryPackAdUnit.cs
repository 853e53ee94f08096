/*
 * Cool-time ad that grants one battery pack. A started view sets a 3-hour cool time and any other
 * outcome sets 30 minutes; the last watch time and cool time live in basic storage and the view
 * count in stash storage. It becomes available only after stage 7 is cleared and the cool time has
 * passed. Finishing a view sends tracking events chosen by the ad tier.
 */
using System;
using UnityEngine;
using MT.Model;
using Melvezo;

namespace MT
{
	////////////////////////////////////////////////////////////////////////////////
	public class BonusBatteryPackAdUnit : CoolTimeAdUnit
	{
		private AdReward reward = new AdReward { Kind = AdRewardKind.BatteryPack, Amount = 1 };
		private TimeSpan successCoolTime = new TimeSpan(3, 0, 0);
		private TimeSpan failCoolTime = new TimeSpan(0, 30, 0);


		public override MT.Common.AdKind Kind { get { return MT.Common.AdKind.BonusBatteryPack; } }
		public override AdReward Reward { get { return reward; } }
		public override DateTime LastWatchTime
		{
			get { return BasicStorage.LastWatchTimeForBonusBatteryPackAd; }
			protected set { BasicStorage.LastWatchTimeForBonusBatteryPackAd = value; }
		}
		public override int CumulativeWatchCount
		{
			// Stored under a fixed key in stash storage; 0 until the first completed view.
			get { return StashStorage.GetInt("BonusBatteryPackAdWatchCount", 0); }
			protected set { StashStorage.SetInt("BonusBatteryPackAdWatchCount", value); }
		}

		public override TimeSpan SuccessCoolTime { get { return successCoolTime; } }
		public override TimeSpan FailCoolTime { get { return failCoolTime; } }
		protected override TimeSpan CurrentCoolTime
		{
			get { return Model.BasicStorage.BonusBatteryPackAdCoolTime; }
			set { BasicStorage.BonusBatteryPackAdCoolTime = value; }
		}

		public override bool IsAvailable()
		{
			// NOTE : 7스테이지 클리어해야함
			return Level.IsCleared(7) && base.IsAvailable();
		}

		public override void WatchFinish(bool isCompleted)
		{
			// The base class counts and saves completed views only, but the events below are sent
			// whether or not the view completed.
			base.WatchFinish(isCompleted);

			MeldeDorModule.TrackingEvent("AD_BATTERY");
			// Tier values other than 2 and 3 fall to the Tier1 events.
			switch (AdModule.GetTier())
			{
				case 1: // Tier1
				default:
					MeldeDorModule.TrackingEvent("AD_BATTERY_T1_IMP");
					MeldeDorModule.TrackingEvent("AD_BATTERY_T1_USER", true);
					break;
				case 2: // Tier2
					MeldeDorModule.TrackingEvent("AD_BATTERY_T2_IMP");
					MeldeDorModule.TrackingEvent("AD_BATTERY_T2_USER", true);
					break;
				case 3: // Tier3
					MeldeDorModule.TrackingEvent("AD_BATTERY_T3_IMP");
					MeldeDorModule.TrackingEvent("AD_BATTERY_T3_USER", true);
					break;
			}
		}
	}
}
