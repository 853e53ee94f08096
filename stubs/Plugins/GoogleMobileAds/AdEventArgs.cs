// Stand-in for Google Mobile Ads (ad network service, not rebuilt): the event arguments the game listens to (load failure message, reward).
using System;

namespace GoogleMobileAds.Api
{
	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public class Reward : EventArgs
	{
	}
}
