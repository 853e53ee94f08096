/*
 * Ad shown at stage start with no cool time and a null reward. It becomes available once stage 24
 * is cleared, because the base check always returns true. Its watch time is kept in basic storage
 * and its count in stash storage, and tracking events are sent only for completed views.
 */
using System;
using UnityEngine;
using MT.Model;
using Melvezo;

namespace MT
{
	////////////////////////////////////////////////////////////////////////////////
	//	스테이지 시작 광고를 표현하는 클래스
	////////////////////////////////////////////////////////////////////////////////
	public class BonusMoveAdUnit : AdUnit
	{
		public override MT.Common.AdKind Kind { get { return MT.Common.AdKind.BonusMove; } }
		/// <summary>
		/// Null: this ad hands out no reward through AdReward, so callers reading Reward must
		/// handle null.
		/// </summary>
		public override AdReward Reward { get { return null; } }
		public override DateTime LastWatchTime
		{
			get { return BasicStorage.LastWatchTimeForStageStartBonusAd; }
			protected set { BasicStorage.LastWatchTimeForStageStartBonusAd = value; }
		}
		public override int CumulativeWatchCount
		{
			get { return StashStorage.GetInt("BonusMoveAdWatchCount", 0); }
			protected set { StashStorage.SetInt("BonusMoveAdWatchCount", value); }
		}

		public override bool IsAvailable()
		{
			return Level.IsCleared(24) && base.IsAvailable();
		}

		public override void WatchFinish(bool isCompleted)
		{
			base.WatchFinish(isCompleted);

			// An incomplete view stops here, so tracking counts only finished views.
			if (isCompleted == false)
				return;

			MeldeDorModule.TrackingEvent("AD_MOVEBONUS");
			// Tier values other than 2 and 3 fall to the Tier1 events.
			switch(AdModule.GetTier())
			{
				case 1: // Tier1
				default:
					MeldeDorModule.TrackingEvent("AD_MOVE_T1_IMP");
					MeldeDorModule.TrackingEvent("AD_MOVE_T1_USER", true);
					break;
				case 2: // Tier2
					MeldeDorModule.TrackingEvent("AD_MOVE_T2_IMP");
					MeldeDorModule.TrackingEvent("AD_MOVE_T2_USER", true);
					break;
				case 3: // Tier3
					MeldeDorModule.TrackingEvent("AD_MOVE_T3_IMP");
					MeldeDorModule.TrackingEvent("AD_MOVE_T3_USER", true);
					break;
			}
		}
	}
}
