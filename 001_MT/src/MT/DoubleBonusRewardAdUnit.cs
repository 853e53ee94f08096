/*
 * Rewarded ad unit for doubling a stage-clear reward, built on a count-limited base. It supplies
 * persistence for the last watch time and the watch counters, a cap of two watches, and a
 * tier-dependent period. It also adds a level-18 unlock gate and sends analytics events after a
 * completed view.
 */
using System;
using UnityEngine;

using Melvezo;
using MT.Common;
using MT.Model;

namespace MT
{
    /// <summary>
    /// 보상형 광고 - 스테이지 클리어 2배 보상
    /// </summary>
    public class DoubleBonusRewardAdUnit : CountLimitAdUnit
    {
        public DoubleBonusRewardAdUnit()
        {
        }

        /// <summary>
        /// Identifies this unit to the ad system as the stage double-reward kind.
        /// </summary>
        public override AdKind Kind => AdKind.DoubleBonusReward;

        // 보상형 광고인데도 보상이 필요하지 않은 이유는, 보너스 보상을 받은 후 광고 보상을 주면 해킹 가능성도 있고
        // 종료하는 순간 '보상을 받았다' as Revieved 처리하는 경우 다른 곳에서도 광고 보상을 조건없이 지급해버려 보너스 보상과 광고 보상이 중복 지급될 수 있기 때문이다.
        public override AdReward Reward => null; // not used

        public override DateTime LastWatchTime
        {
            // The last watch time is kept in BasicStorage, so it survives between sessions along
            // with the current count.
            get => BasicStorage.LastWatchTimeForStageDoubleRewardAd;
            protected set => BasicStorage.LastWatchTimeForStageDoubleRewardAd = value;
        }

        public override int CumulativeWatchCount
        {
            // The lifetime count lives under its own StashStorage key and reads as 0 when the key
            // has never been written.
            get => StashStorage.GetInt("DoubleBonusRewardAdWatchCount", 0);
            protected set => StashStorage.SetInt("DoubleBonusRewardAdWatchCount", value);
        }

        /// <summary>
        /// At most two watches are counted toward the limit within a period.
        /// </summary>
        public override int MaxWatchCount => 2;

        public override int CurrentWatchCount
        {
            get => BasicStorage.DoubleBonusRewardAdWatchCount;
            protected set => BasicStorage.DoubleBonusRewardAdWatchCount = value;
        }

        public override bool IsAvailable()
        {
            // Stage 18 must be cleared first, and only then is the base class's count and period
            // check consulted.
            return Level.IsCleared(18) && base.IsAvailable();
        }

        public override void WatchFinish(bool isCompleted)
        {
            // The base bookkeeping runs first, whether or not the view completed.
            base.WatchFinish(isCompleted);

            if (isCompleted)
            {
                MeldeDorModule.TrackingEvent("AD_DOUBLE", false);
                // A completed view always sends "AD_DOUBLE", plus an impression and a user event
                // for the tier. Any tier other than 2 or 3 falls through default into the tier 1
                // events.
                switch (AdModule.GetTier())
                {
                    default:
                    case 1:
                        MeldeDorModule.TrackingEvent("AD_DOUBLE_T1_IMP", false);
                        MeldeDorModule.TrackingEvent("AD_DOUBLE_T1_USER", true);
                        break;

                    case 2:
                        MeldeDorModule.TrackingEvent("AD_DOUBLE_T2_IMP", false);
                        MeldeDorModule.TrackingEvent("AD_DOUBLE_T2_USER", true);
                        break;

                    case 3:
                        MeldeDorModule.TrackingEvent("AD_DOUBLE_T3_IMP", false);
                        MeldeDorModule.TrackingEvent("AD_DOUBLE_T3_USER", true);
                        break;
                }
            }
        }

        protected override TimeSpan GetPeriod()
        {
            int tier = AdModule.GetTier();

            // Tier 3 gets a 2 hour period. Tiers 1 and 2, and any unlisted tier, get 3 hours.
            switch (tier)
            {
                case 1:
                    return new TimeSpan(3, 0, 0);
                case 2:
                    return new TimeSpan(3, 0, 0);
                case 3:
                    return new TimeSpan(2, 0, 0);
            }

            return new TimeSpan(3, 0, 0);
        }
    }
}
