using System;
using UnityEngine;

namespace WELVIVIK
{
	public static class NPAccount
	{
		// local push: when NPNotificationData's time means
		public const int LOCAL_PUSH_TYPE_NOW = 0;		// at once
		public const int LOCAL_PUSH_TYPE_AFTER = 1;		// after the time span
		public const int LOCAL_PUSH_TYPE_ON = 2;		// on the date

		// friends list filter
		public const String FRIEND_FILTER_TYPE_FRIENDS = "friends";

		public static void ToyDebugLog(String message)
		{
			Debug.Log("[Toy] " + message);
		}
	}
}
