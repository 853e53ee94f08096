using System;
using System.Collections.Generic;
using WELVIVIK.Auth;
using WELVIVIK.Promotion;
using WELVIVIK.Service;

namespace WELVIVIK
{
	/// <summary>
	/// result is preset so it is non-null even when the response has no "result" key.
	/// </summary>
	public class NXPToyEnterResult : NXPResult
	{
		/// <summary>
		/// isPrivacyConsigned stays -1 when the response omits that key, since the builders leave
		/// missing fields untouched.
		/// </summary>
		public class ResultSet
		{
			public NXPToyService service;
			
			// '종료' 배너
			public NXPToyBanner endBanner;
			
			// base plate
			public List<NXPToyBasePlate> basePlate;
			
			// maintenance
			public List<NXPToyMaintenance> maintenance;
			
			// NPSDK terms
			public List<NXPToyTerm> termsAgree;

			// validate token result
			public NXPToyValidateToken validateToken;

			// account's country
			public String country;

			// privacy consign flag
			public Int32 isPrivacyConsigned = -1;
		}
		
		
		public NXPToyEnterResult.ResultSet result = new NXPToyEnterResult.ResultSet();
	}
}
