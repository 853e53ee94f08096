// Stand-in for Google Mobile Ads (ad network service, not rebuilt): RewardBasedVideoAd never gets an ad; LoadAd reports the failure through OnAdFailedToLoad, so no reward is ever given.
using System;

namespace GoogleMobileAds.Api
{
	public class RewardBasedVideoAd
	{
		public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<Reward> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdClosed;

		private RewardBasedVideoAd()
		{
		}

		public void LoadAd(AdRequest request, string adUnitId)
		{
			AdCallbacks.Later(() => OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" }));
		}

		public bool IsLoaded()
		{
			return false;
		}

		// nothing loaded: nothing to show
		public void Show()
		{
		}
	}
}
