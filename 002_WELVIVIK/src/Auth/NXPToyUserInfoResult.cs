/*
 * NXPResult whose result set, created with the object, holds npsn, welvivikCode, npToken and
 * npsnUserInfo.
 */
using System;

namespace WELVIVIK.Auth
{
	public class NXPToyUserInfoResult : NXPResult
	{
		public class ResultSet
		{
			public long npsn;
			public String welvivikCode;
			public String npToken;
			public NXPToyUserInfo npsnUserInfo;
		}

		public NXPToyUserInfoResult.ResultSet result = new NXPToyUserInfoResult.ResultSet();
	}
}
