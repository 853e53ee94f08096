/*
 * Holds a local notification in private fields; only notificationID can be read or changed after
 * construction. ToString writes one JSON object, with time nested through NPNotificationTime's own
 * JSON, or null if no time was given. badgeNumber is 0 unless passed.
 */
using System;

namespace WELVIVIK
{
	// a local notification; type is one of NPAccount.LOCAL_PUSH_TYPE_*
	public class NPNotificationData
	{
		public int notificationID;
		private String message;
		private String meta;
		private NPNotificationTime time;
		private int type;
		private int badgeNumber;

		public NPNotificationData(int notificationID, String message, String meta, NPNotificationTime time, int type, int badgeNumber = 0)
		{
			this.notificationID = notificationID;
			this.message = message;
			this.meta = meta;
			this.time = time;
			this.type = type;
			this.badgeNumber = badgeNumber;
		}

		public override String ToString()
		{
			NXPJSONStringBuilder b = new NXPJSONStringBuilder();
			b.append("notificationID", notificationID)
				.append("message", message)
				.append("meta", meta)
				.append("time", time)
				.append("type", type)
				.append("badgeNumber", badgeNumber);
			return b.ToString();
		}
	}
}
