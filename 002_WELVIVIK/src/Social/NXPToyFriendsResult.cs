/*
 * NXPResult for one page of friends: the user info list and the hasNext flag for the next
 * GetFriends call.
 */
using System.Collections.Generic;
using WELVIVIK.Auth;

namespace WELVIVIK.Social
{
	public class NXPToyFriendsResult : NXPResult
	{
		public class ResultSet
		{
			public int hasNext;		// 1: more friends to get
			public List<NXPToyUserInfo> friends;
		}

		public NXPToyFriendsResult.ResultSet result = new NXPToyFriendsResult.ResultSet();
	}
}
