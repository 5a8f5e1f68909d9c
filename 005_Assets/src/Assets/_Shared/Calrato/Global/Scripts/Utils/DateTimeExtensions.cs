/*
 * Converts between DateTime and milliseconds since the Unix epoch in UTC, and formats dates as
 * text. The nullable overloads return null for null input.
 */
using System;

namespace CalraTo.Utils
{
    public static class DateTimeExtensions
    {
        public static long? GetMilisFromEpoch(this DateTime? date)
        {
            if (date.HasValue)
            {
                // ToUniversalTime treats Unspecified kind as local time. Fractional milliseconds
                // are truncated by the cast, so one second past the epoch in UTC gives 1000.
                return (long)(date.Value.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            }

            return null;
        }

        public static long GetMilisFromEpoch(this DateTime date)
        {
            return (long)(date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        public static DateTime? FromUnixTimeToDateTime(this long? unixTime)
        {

            if (unixTime == null || unixTime == double.NaN)
                return null;

            // The result has Kind Utc; for example, 86400000 gives midnight UTC one day after the
            // epoch.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(unixTime.Value);
        }

        public static DateTime FromUnixTimeToDateTime(this long unixTime)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(unixTime);
        }

        public static string ToDbFormat(this DateTime date)
        {
            // 24-hour time with no fraction or zone, and the value is formatted without
            // conversion, so Kind is lost.
            return date.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
