using System;

namespace Melvezo
{
	public static class DateTimeExtMethod
	{
		/// The local wall-clock reading of time, kept without a zone (Unspecified) so that saving and loading it do not shift it.
		public static DateTime ToClockTime(this DateTime time)
		{
			if (time.Kind == DateTimeKind.Utc)
				time = time.ToLocalTime();
			return DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
		}
	}
}
