/*
 * NXPResult carrying push policies in a result set that starts non-null.
 */
namespace WELVIVIK.Auth
{
	public class NXPToyGetPushPolicyResult : NXPResult
	{
		public class ResultSet
		{
			public NXPPushPolicies policies;
		}

		public NXPToyGetPushPolicyResult.ResultSet result = new NXPToyGetPushPolicyResult.ResultSet();
	}
}
