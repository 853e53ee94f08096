using GoogleMobileAds.Api;

namespace Melvezo
{
	/// <summary>
	/// Sets up the ad entities (RewardBasedVideoAd, InterstitialAd) the game asks for; they build
	/// their requests here. AppIdForAdMob and EnableTestMode are the bootstrap's AdMob settings.
	/// </summary>
	public class AdMobModule : Module
	{
		public string AppIdForAdMob;
		public bool UseRewardBasedVideoAd;
		public bool UseInterstitialAd;
		public bool EnableTestMode;

		[Managed]
		private RewardBasedVideoAd rewardBasedVideo;

		[Managed]
		private InterstitialAd interstitial;

		public override void OnRegistered()
		{
			MobileAds.Initialize(AppIdForAdMob);

			if (UseRewardBasedVideoAd)
			{
				rewardBasedVideo = new RewardBasedVideoAd();
				rewardBasedVideo.Setup();
			}

			if (UseInterstitialAd)
			{
				interstitial = new InterstitialAd();
				interstitial.Setup();
			}
		}

		public AdRequest BuildRequest()
		{
			var builder = new AdRequest.Builder();
			if (EnableTestMode)
				builder.AddTestDevice(AdRequest.TestDeviceSimulator);
			return builder.Build();
		}
	}
}
