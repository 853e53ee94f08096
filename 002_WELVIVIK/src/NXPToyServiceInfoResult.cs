/*
 * Result whose result field is a ResultSet carrying the NXPToyServiceInfo fields unchanged.
 */
namespace WELVIVIK
{
	public class NXPToyServiceInfoResult : NXPResult
	{
		public class ResultSet : NXPToyServiceInfo
		{
		}

		public NXPToyServiceInfoResult.ResultSet result = new NXPToyServiceInfoResult.ResultSet();
	}
}
