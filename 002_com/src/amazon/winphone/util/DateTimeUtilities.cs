using System.Linq;
using com.amazon.foundation.util;
using System;

namespace com.amazon.winphone.util
{
    /// <summary>
    /// A set of utilities for manipulating <see cref="DateTime">DateTimes</see>
    /// </summary>
    public static class DateTimeUtilities
    {

        /// <summary>
        /// Converts from unix time to .NET time
        /// </summary>
        /// <param name="dt">Time since "epoch" (00:00:00 on 1/1/1970)</param>
        /// <returns>A <see cref="DateTime"/> object representing the time since 00:00:00 on 1/1/1970 in Unix (Java) time.</returns>
        public static DateTime ConvertToDateTime(int dt)
        {
            // This check can never fail for an int; every int second count maps into range.
            if (dt < int.MinValue || dt > int.MaxValue) throw new ArgumentOutOfRangeException("dt");
            // convert unix UTC time to DateTime
            return (UnixEpochBeginUtc.Add(TimeSpan.FromSeconds(dt)));
        }

        /// <summary>
        /// Converts from .NET time to long time in milliseconds
        /// </summary>
        /// <param name="dt">A <see cref="DateTime"/> object representing the time since 00:00:00 on 1/1/1970 in Unix (Java) time.</param>
        /// <returns>The time value of a time since "epoch" (00:00:00 on 1/1/1970) in milliseconds</returns>
        public static long ConvertToUnixMilliseconds(DateTime dt)
        {
            // Restricts the input to dates representable as 32-bit Unix seconds, even though the
            // result is in milliseconds.
            if (dt < MinUnixUtcDateTime || dt > MaxUnixUtcDateTime) throw new ArgumentOutOfRangeException("dt");
            return (long)(dt.Subtract(UnixEpochBeginUtc).TotalMilliseconds);
        }

        /// <summary>
        /// Converts from .NET time to unix time
        /// </summary>
        /// <param name="dt">A <see cref="DateTime"/> object representing the time since 00:00:00 on 1/1/1970 in Unix (Java) time.</param>
        /// <returns>The time value of a time since "epoch" (00:00:00 on 1/1/1970) in seconds</returns>
        public static int ConvertToUnixTime(DateTime dt)
        {
            if (dt < MinUnixUtcDateTime || dt > MaxUnixUtcDateTime) throw new ArgumentOutOfRangeException("dt");
            // The cast truncates fractions toward zero; 1.9 s gives 1.
            return (int)(dt.Subtract(UnixEpochBeginUtc).TotalSeconds);
        }

        /// <summary>
        /// Converts from unix milliseconds time to .NET time
        /// </summary>
        /// <param name="dt">The time value of a time since "epoch" (00:00:00 on 1/1/1970) in milliseconds</param>
        /// <returns>A <see cref="DateTime"/> object representing the time since 00:00:00 on 1/1/1970 in Unix (Java) time.</returns>
        public static DateTime ConvertUnixMillisecondsToDateTime(long dt)
        {
            if (dt < long.MinValue || dt > long.MaxValue) throw new ArgumentOutOfRangeException("dt");
            return (UnixEpochBeginUtc.Add(TimeSpan.FromMilliseconds(dt)));
        }

        /// <summary>
        /// Kind is Unspecified, so Subtract ignores the Kind of the input. A local time passed in
        /// is treated as if it were UTC.
        /// </summary>
        public static readonly DateTime UnixEpochBeginUtc = new DateTime(1970, 1, 1);
        /// <summary>
        /// The bounds are the int second range: about 2038-01-19 at the top and 1901-12-13 at the
        /// bottom.
        /// </summary>
        public static readonly DateTime MaxUnixUtcDateTime = UnixEpochBeginUtc.Add(TimeSpan.FromSeconds(int.MaxValue));
        public static readonly DateTime MinUnixUtcDateTime = UnixEpochBeginUtc.Add(TimeSpan.FromSeconds(int.MinValue));

        /// <summary>
        /// Computes the milliseconds since epoch using the system timer.
        /// </summary>
        /// <returns>milliseconds since the epoch as a long</returns>
        public static long millisecondsSinceEpoch()
        {
            return (long)DateTime.UtcNow.Subtract(UnixEpochBeginUtc).TotalMilliseconds;
        }

        /// <summary>
        /// Number of minutes since epoch
        /// </summary>
        /// <returns>minutes since the epoch as an int</returns>
        public static int minutesSinceEpoch()
        {
            // 60000 ms is one minute. The result is truncated before the cast.
            return (int)(millisecondsSinceEpoch() / 60000L);
        }

        /// <summary>
        /// Number of seconds since epoch
        /// </summary>
        /// <returns>seconds since the epoch as an int</returns>
        public static int secondsSinceEpoch()
        {
            var utc = millisecondsSinceEpoch() / 1000L;
            // The cast to int wraps after 2038 when the value exceeds int.MaxValue.
            return (int)utc;
        }
    }
}
