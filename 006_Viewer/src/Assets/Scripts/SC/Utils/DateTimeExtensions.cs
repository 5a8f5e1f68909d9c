/*
 * Converts between DateTime and milliseconds since 1970-01-01 UTC; the nullable overloads turn
 * null into null.
 */
using System;

namespace SC.Utils
{
	public static class DateTimeExtensions
	{
		public static long? GetMilisFromEpoch(this DateTime? date)
		{
			if (date == null)
			{
				return null;
			}

			// Converts to UTC before subtracting. The cast drops fractions, so 1.9 ms becomes 1.
			TimeSpan ts = date.Value.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			return (long)ts.TotalMilliseconds;
		}

		public static long GetMilisFromEpoch(this DateTime date)
		{
			TimeSpan ts = date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			return (long)ts.TotalMilliseconds;
		}

		public static DateTime? FromUnixTimeToDateTime(this long? unixTime)
		{
			if (unixTime == null || unixTime.Equals(double.NaN))
			{
				return null;
			}

			// Adds the count to the UTC epoch; for example, 86400000 gives 1970-01-02 00:00 UTC.
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(unixTime.Value);
		}

		public static DateTime FromUnixTimeToDateTime(this long unixTime)
		{
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(unixTime);
		}
	}
}
