// Stand-in for Google Mobile Ads (ad network service, not rebuilt): AdRequest, the request handed to LoadAd, and its Builder.
namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public const string TestDeviceSimulator = "SIMULATOR";

		public class Builder
		{
			// no network: a test device gets no more ads than any other
			public Builder AddTestDevice(string deviceId)
			{
				return this;
			}

			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}
}
