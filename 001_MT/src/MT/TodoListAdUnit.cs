/*
 * Configures the to-do list rewarded ad: 50 coins per view, up to two views per period. Last watch
 * time and the current count live in basic storage, and a lifetime count lives in stash storage.
 * The ad is offered only after level 7 is cleared. A completed watch sends one general tracking
 * event plus a pair for the player's ad tier. The period is 2 hours for tier 3 and 3 hours
 * otherwise.
 */
using Melvezo;
using MT.Common;
using MT.Model;
using System;

namespace MT
{
    public class TodoListAdUnit : CountLimitAdUnit
    {
        AdReward reward = new AdReward()
        {
           Kind = AdRewardKind.Coin,
           Amount = 50,
        };

        public override AdKind Kind { get { return MT.Common.AdKind.TodoList; } }

        public override AdReward Reward { get { return reward; } }
        
        public override DateTime LastWatchTime
        {
            get { return BasicStorage.LastWatchTimeForTodoListAd; }
            protected set { BasicStorage.LastWatchTimeForTodoListAd = value; }
        }

        public override int CumulativeWatchCount
        {
            // The key must stay exactly as written, spelling included, or counts stored earlier
            // are no longer read.
            get { return StashStorage.GetInt("TodoListAdWatchCuont", 0); }
            protected set { StashStorage.SetInt("TodoListAdWatchCuont", value); }
        }

        public override int MaxWatchCount { get { return 2; } }

        public override int CurrentWatchCount
        {
            get { return BasicStorage.TodoListAdWatchCount; }
            protected set { BasicStorage.TodoListAdWatchCount = value; }
        }

        public override bool IsAvailable()
        {
            // The level check comes first, so base checks run only once the ad is unlocked.
            return Level.IsCleared(7) && base.IsAvailable();
        }

        public override void WatchFinish(bool isCompleted)
        {
            // The base call runs even for incomplete views; only the tracking below is skipped.
            base.WatchFinish(isCompleted);
            if (false == isCompleted)
                return;

            MeldeDorModule.TrackingEvent("AD_TODO COIN", false);
            switch (AdModule.GetTier())
            {
                case 1:
                // Any unrecognized tier is tracked as tier 1.
                default:
                    MeldeDorModule.TrackingEvent("AD_TODO_T1_IMP", false);
                    MeldeDorModule.TrackingEvent("AD_TODO_T1_USER", true);
                    break;

                case 2:
                    MeldeDorModule.TrackingEvent("AD_TODO_T2_IMP", false);
                    MeldeDorModule.TrackingEvent("AD_TODO_T2_USER", true);
                    break;

                case 3:
                    MeldeDorModule.TrackingEvent("AD_TODO_T3_IMP", false);
                    MeldeDorModule.TrackingEvent("AD_TODO_T3_USER", true);
                    break;
            }
        }

        protected override TimeSpan GetPeriod()
        {
            switch (AdModule.GetTier())
            {
                case 3: return new TimeSpan(2, 0, 0);
                // Tiers 1, 2 and any other value share the 3 hour period.
                case 2:
                case 1:
                default: return new TimeSpan(3, 0, 0);
            }
        }
    }
}
