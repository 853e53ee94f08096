// Stand-in for Google Mobile Ads (ad network service, not rebuilt): InterstitialAd never gets an ad; LoadAd reports the failure through OnAdFailedToLoad.
using System;

namespace GoogleMobileAds.Api
{
	public class InterstitialAd
	{
		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdClosed;

		public InterstitialAd(string adUnitId)
		{
		}

		public void LoadAd(AdRequest request)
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

		public void Destroy()
		{
		}
	}
}
