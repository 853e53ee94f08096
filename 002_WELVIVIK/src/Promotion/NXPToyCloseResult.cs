using System;

namespace WELVIVIK.Promotion
{
	public class NXPToyCloseResult : NXPResult
	{
		// the screen that was closed
		public String screenName = "";
	}
}
