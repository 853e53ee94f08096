/*
 * NXPResult whose result set, created with the object, holds a list of connection statuses that is
 * null until filled.
 */
using System.Collections.Generic;

namespace WELVIVIK.Social
{
	public class NXPToyAuthConnectionStatusListResult : NXPResult
	{
		public class ResultSet
		{
			public List<NXPToyAuthConnectionStatus> list;
		}

		public NXPToyAuthConnectionStatusListResult.ResultSet result = new NXPToyAuthConnectionStatusListResult.ResultSet();
	}
}
