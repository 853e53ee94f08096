/*
 * Holds a moment as six separate integers, stored as given. ToString writes them as a JSON object
 * with properties in the order year, month, day, hour, minute, second.
 */
using System;

namespace WELVIVIK
{
	public class NPNotificationTime
	{
		private int year;
		private int month;
		private int day;
		private int hour;
		private int minute;
		private int second;

		public NPNotificationTime(int year, int month, int day, int hour, int minute, int second)
		{
			this.year = year;
			this.month = month;
			this.day = day;
			this.hour = hour;
			this.minute = minute;
			this.second = second;
		}

		public override String ToString()
		{
			NXPJSONStringBuilder b = new NXPJSONStringBuilder();
			b.append("year", year)
				.append("month", month)
				.append("day", day)
				.append("hour", hour)
				.append("minute", minute)
				.append("second", second);
			return b.ToString();
		}
	}
}
