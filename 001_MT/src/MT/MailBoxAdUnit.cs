/*
 * Sets up the mailbox ad as a count-limited ad unit that grants 50 coins. Its watch limit is 2,
 * and its period depends on the ad tier. Last watch time and the current count are kept in
 * BasicStorage, and the lifetime count in StashStorage. The ad is offered only after level 29 is
 * cleared.
 */
using System;
using MT.Common;
using MT.Model;

namespace MT {
  public class MailBoxAdUnit : CountLimitAdUnit {
    AdReward reward = new AdReward {
      Kind = AdRewardKind.Coin,
      Amount = 50,
    };
    public override AdKind Kind {
      get { return AdKind.MailBox; }
    }
    public override AdReward Reward {
      get { return reward; }
    }
    public override DateTime LastWatchTime {
      get { return BasicStorage.LastWatchTimeForMailBoxAd; }
      protected set { BasicStorage.LastWatchTimeForMailBoxAd = value; }
    }
    public override int CumulativeWatchCount {
      get { return StashStorage.GetInt("MailBoxAdWatchCount", 0); }
      protected set { StashStorage.SetInt("MailBoxAdWatchCount", value); }
    }
    public override int MaxWatchCount {
      get { return 2; }
    }
    public override int CurrentWatchCount {
      get { return BasicStorage.MailBoxAdWatchCount; }
      protected set { BasicStorage.MailBoxAdWatchCount = value; }
    }

    public override bool IsAvailable() {
      if (!Level.IsCleared(29)) return false;
      return base.IsAvailable();
    }

    public override void WatchFinish(bool isCompleted) {
      base.WatchFinish(isCompleted);

      if (!isCompleted) return;

      MeldeDorModule.TrackingEvent("AD_MAIL COIN");

      // Tier 1 and any unrecognized tier share the T1 events. The USER event is sent with the
      // once-a-day flag, so it is tracked at most once per tracking day.
      switch (AdModule.GetTier()) {
        case 1:
        default:
          MeldeDorModule.TrackingEvent("AD_MAIL_T1_IMP");
          MeldeDorModule.TrackingEvent("AD_MAIL_T1_USER", true);
          break;
        case 2:
          MeldeDorModule.TrackingEvent("AD_MAIL_T2_IMP");
          MeldeDorModule.TrackingEvent("AD_MAIL_T2_USER", true);
          break;
        case 3:
          MeldeDorModule.TrackingEvent("AD_MAIL_T3_IMP");
          MeldeDorModule.TrackingEvent("AD_MAIL_T3_USER", true);
          break;
      }
    }

    protected override TimeSpan GetPeriod() {
      // Tier 3 gets a two-hour period; every other tier, including unknown ones, gets three hours.
      switch (AdModule.GetTier()) {
        default:
          return new TimeSpan(3, 0, 0);
        case 3:
          return new TimeSpan(2, 0, 0);
      }
    }
  }
}
