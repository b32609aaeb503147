using System;

namespace Welvera.Utils
{
    /// <summary>
    /// Unix timestamps, in seconds unless asked for milliseconds, to and from DateTime.
    /// </summary>
    public static class DateUtil
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long convertToTimestamp(DateTime d)
        {
            return convertToTimestamp(d, false);
        }

        public static long convertToTimestamp(DateTime d, bool inMilliseconds)
        {
            TimeSpan span = d.ToUniversalTime() - epoch;
            return inMilliseconds ? (long)span.TotalMilliseconds : (long)span.TotalSeconds;
        }

        public static DateTime timeStampToDateTime(long ts)
        {
            return epoch.AddSeconds(ts);
        }

        public static DateTime timeStampToLocaDateTimeToShowForUserOrSetFileProperties(long ts)
        {
            return timeStampToDateTime(ts).ToLocalTime();
        }
    }
}
