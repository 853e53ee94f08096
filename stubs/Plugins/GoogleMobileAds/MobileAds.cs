// Stand-in for Google Mobile Ads (ad network service, not rebuilt): MobileAds, initialized with the app's AdMob id; there is no network to tell.
namespace GoogleMobileAds.Api
{
	public static class MobileAds
	{
		public static void Initialize(string appId)
		{
		}
	}
}
