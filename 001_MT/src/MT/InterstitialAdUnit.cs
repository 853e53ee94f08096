/*
 * Sets up the interstitial ad as a cool-time ad unit. It gives no reward and returns the same
 * one-hour cool time after both successful and failed watches. Its last watch time and current
 * cool time are kept in BasicStorage, and its lifetime watch count in StashStorage.
 */
using System;
using MT.Common;
using MT.Model;

namespace MT {
  public class InterstitialAdUnit : CoolTimeAdUnit {
    TimeSpan coolTime = new TimeSpan(1, 0, 0);

    public override AdKind Kind {
      get { return AdKind.Interstitial; }
    }
    public override AdReward Reward {
      get { return null; }
    }
    public override DateTime LastWatchTime {
      get { return BasicStorage.LastWatchTimeForInterstitialAd; }
      protected set { BasicStorage.LastWatchTimeForInterstitialAd = value; }
    }
    public override int CumulativeWatchCount {
      get { return StashStorage.GetInt("InterstitialAdWatchCount", 0); }
      protected set { StashStorage.SetInt("InterstitialAdWatchCount", value); }
    }
    public override TimeSpan SuccessCoolTime {
      get { return coolTime; }
    }
    public override TimeSpan FailCoolTime {
      get { return coolTime; }
    }
    protected override TimeSpan CurrentCoolTime {
      get { return BasicStorage.InterstitialAdCoolTime; }
      set { BasicStorage.InterstitialAdCoolTime = value; }
    }

    // 보여줄 수 있는 조건을 충족했으면 true, 아니면 false
    public override bool IsAvailable() {
      if (!Melvezo.GameSystem.IsConfigOn("UseInterstitialAd")) return false;
      if (AdModule.IsPaidUser()) return false;
      // Only stages above 100 qualify: at stage 100 this returns false, and at stage 101 the base
      // cool-time check decides.
      if (SyncResources.StageNumber <= 100) return false;
      return base.IsAvailable();
    }

    public override void WatchFinish(bool isCompleted) {
      base.WatchFinish(isCompleted);

      // An incomplete watch still goes through the base bookkeeping above but is not tracked.
      if (!isCompleted) return;
      MeldeDorModule.TrackingEvent("AD_INTERSTITIAL");
    }
  }
}
