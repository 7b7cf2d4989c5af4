using System;

namespace LandaTia.Core
{

    /// <summary>
    /// Conversions between DateTime and Unix-epoch timestamps in seconds, milliseconds and
    /// microseconds.
    /// </summary>
    public static class DateTimeUtil
    {
        public const int MillisecondsPerSecond = 1000;
        public const int MillisecondsPerMinute = 1000 * 60;
        public const int MillisecondsPerHour = 1000 * 60 * 60;
        /// <summary>
        /// 86,400,000, which still fits in an int.
        /// </summary>
        public const int MillisecondsPerDay = 1000 * 60 * 60 * 24;

        public const long MicrosecondsPerSecond = MicrosecondsPerMillisecond * MillisecondsPerSecond;
        public const long MicrosecondsPerMinute = MicrosecondsPerMillisecond * MillisecondsPerMinute;
        /// <summary>
        /// The cast makes the product 64-bit. 1000 × 3,600,000 = 3.6e9 would overflow an int.
        /// </summary>
        public const long MicrosecondsPerHour = (long)MicrosecondsPerMillisecond * MillisecondsPerHour;
        public const long MicrosecondsPerDay = (long)MicrosecondsPerMillisecond * MillisecondsPerDay;

        private const int MicrosecondsPerMillisecond = 1000;

        public const long TicksPerMillisecond = 10000;
        /// <summary>
        /// 10,000 × 1000 = 10,000,000 ticks per second.
        /// </summary>
        private const long TicksPerSecond = TicksPerMillisecond * MillisecondsPerSecond; //~1s

        public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        ///     Whether the seconds of the two DateTime instances are different
        /// </summary>
        /// <param name="dt1">DateTime 1</param>
        /// <param name="dt2">DateTime 2</param>
        /// <returns>True if the seconds of the two DateTime instances are different</returns>
        public static bool SecondsDifferent(DateTime dt1, DateTime dt2)
        {
            // Integer division truncates each value to whole seconds. 12:00:00.999 and
            // 12:00:01.000 differ, while 12:00:00.001 and 12:00:00.999 do not.
            return dt1.Ticks / TicksPerSecond != dt2.Ticks / TicksPerSecond;
        }

        /// <summary>
        ///     Converts a DateTime to the timestamp used by Apex. The timestamp is in microseconds and relative to Unix epoch.
        /// </summary>
        /// <param name="dateTime">DateTime to convert</param>
        /// <returns>Timestamp in microseconds since Unix epoch</returns>
        public static long DateTimeToApexTimestamp(DateTime dateTime)
        {
            // Subtract ignores DateTimeKind, so the input is treated as UTC. The cast truncates to
            // whole milliseconds before scaling, so the result is always a multiple of 1000; 1.5
            // ms after epoch gives 1000.
            return (long)(dateTime.Subtract(Epoch)).TotalMilliseconds * MicrosecondsPerMillisecond;
        }

        /// <summary>
        ///     Converts a DateTime to the timestamp used by most protocols. The timestamp is in seconds and relative to Unix
        ///     epoch.
        /// </summary>
        /// <param name="dateTime">DateTime to convert</param>
        /// <returns>Timestamp in seconds since Unix epoch</returns>
        public static long DateTimeToSeconds(DateTime dateTime)
        {
            // The cast truncates toward zero: 1,500 ms gives 1 and -1,500 ms gives -1.
            return (long)((dateTime.Subtract(Epoch)).TotalMilliseconds / MillisecondsPerSecond);
        }

        /// <summary>
        ///     Converts Apex timestamp to DateTime
        /// </summary>
        /// <param name="durationInMicroseconds">Timestamp in microseconds since Unix epoch</param>
        /// <returns>DateTime that corresponds to the input timestamp. Resolution is milliseconds</returns>
        public static DateTime ApexTimestampToDateTime(long durationInMicroseconds)
        {
            // Dividing by 1000.0 keeps the fraction, so 1,500,000 µs gives epoch + 1.5 s.
            return Epoch.AddMilliseconds(durationInMicroseconds / 1000.0);
        }

        /// <summary>
        ///     Converts time from milliseconds since Unix epoch to DateTime
        /// </summary>
        /// <param name="durationInMilliseconds">Time in milliseconds since Unix epoch</param>
        /// <returns>DateTime that corresponds to the input parameter. Resolution is milliseconds</returns>
        public static DateTime AddMillisecondsToEpoch(long durationInMilliseconds)
        {
            return Epoch.AddMilliseconds(durationInMilliseconds);
        }

        /// <summary>
        ///     Converts time from seconds (in double-precision floating point format) since Unix epoch to DateTime
        /// </summary>
        /// <param name="durationInSeconds">Time in seconds (in double-precision floating point format) since Unix epoch</param>
        /// <returns>DateTime that corresponds to the input parameter.</returns>
        public static DateTime AddSecondsToEpoch(double durationInSeconds)
        {
            // Throws ArgumentOutOfRangeException if the result falls outside the DateTime range.
            return Epoch.AddSeconds(durationInSeconds);
        }
    }
}
