namespace WELVIVIK.Auth
{
	public class NXPToyLoginResult : NXPResult
	{
		public class ResultSet
		{
			// login, link or change of account
			public int loginResultType;
		}

		public NXPToyLoginResult.ResultSet result = new NXPToyLoginResult.ResultSet();
	}
}
