using System;

namespace Briveren.Cyradex
{
    public static class Time
    {
        /// <summary>
        /// The origin of all Cyradex times. A new instance is built on every access.
        /// </summary>
        public static DateTime CyradexBeginningOfTime => new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc); //$CodeCoverage$

        public static int Now
        {
            get
            {
                // Seconds since 2001-01-01 UTC, truncated. An int holds about 68 years from this
                // origin.
                return (int)(DateTime.UtcNow - CyradexBeginningOfTime).TotalSeconds; //$CodeCoverage$
            }
        }

        public static int ToCyradexTime(DateTime time)
        {
            // Values with Kind Unspecified are treated as local time by ToUniversalTime.
            return (int)(time.ToUniversalTime() - CyradexBeginningOfTime).TotalSeconds; //$CodeCoverage$
        }

        public static DateTime FromCyradexTime(int cyradexTime)
        {
            // For example, 86400 gives 2001-01-02 00:00 UTC.
            return DateTime.SpecifyKind(CyradexBeginningOfTime.AddSeconds(cyradexTime), DateTimeKind.Utc);
        }
    }
}
