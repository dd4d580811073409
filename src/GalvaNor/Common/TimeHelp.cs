/*
 * Converts a DateTime to epoch milliseconds; any Kind other than Utc is read as local time.
 */
using System;

namespace GalvaNor.Common
{
    public static class TimeHelp
    {
        /// <summary>
        /// Milliseconds since 1970-01-01 UTC.
        /// </summary>
        public static long ConvertDateTimeToInt(DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeMilliseconds();
        }
    }
}
