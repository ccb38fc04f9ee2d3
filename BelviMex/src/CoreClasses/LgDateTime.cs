using System;

namespace BelviMex.CoreClasses
{
    /// <summary>
    /// Time helpers around the unix epoch (1970-01-01 00:00:00 UTC), which is how the servers and
    /// the save data count time: seconds, as a double.
    /// </summary>
    public static class LgDateTime
    {
        private static readonly DateTime _Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since the epoch, now, in UTC.
        /// </summary>
        public static double GetSecondsFromEpoch()
        {
            return (DateTime.UtcNow - _Epoch).TotalSeconds;
        }

        /// <summary>
        /// Seconds since the epoch as read off the local wall clock, so it differs from
        /// GetSecondsFromEpoch by the time zone offset (e.g. 3600 more at UTC+1).
        /// </summary>
        public static double GetSecondsFromEpochLocal()
        {
            DateTime localNow = DateTime.Now;
            DateTime localAsUtc = new DateTime(localNow.Ticks, DateTimeKind.Utc);
            return (localAsUtc - _Epoch).TotalSeconds;
        }

        /// <summary>
        /// Day of the year (1 to 366) of an epoch time stamp, in UTC. Two stamps on the same UTC
        /// calendar day give the same value.
        /// </summary>
        public static int EpochToDayOfYear(this double secondsFromEpoch)
        {
            return _Epoch.AddSeconds(secondsFromEpoch).DayOfYear;
        }

        /// <summary>
        /// Formats a number of seconds as minutes and seconds, "m:ss": 75 gives "1:15", 9 gives
        /// "0:09". Negative input counts as 0; fractions are dropped.
        /// </summary>
        public static string SecondsToMs(double seconds)
        {
            int totalSeconds = (int)Math.Floor(Math.Max(0.0, seconds));
            int minutes = totalSeconds / 60;
            int remainder = totalSeconds % 60;
            return minutes + ":" + remainder.ToString("00");
        }
    }
}
