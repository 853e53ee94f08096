/*
 * Plain data holder whose public fields NXPResultBuilder can fill from same-named JSON keys.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace WELVIVIK
{
	public class NXPToyServiceInfo
	{
		public String title;
		public int nxkATL;
		public List<int> useMemberships;
	}
}
