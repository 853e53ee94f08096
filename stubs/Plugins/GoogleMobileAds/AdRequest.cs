// Stand-in for Google Mobile Ads (ad network service, not rebuilt): AdRequest, the request handed to LoadAd.
namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
	}
}
