// Stand-in for Java.Util.Date (Mono.Android): a point in time, built from local calendar fields
// as java.util.Date's deprecated constructor does.
using System;

namespace Java.Util
{
    public class Date : Java.Lang.Object
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The local time given as Java does: the year minus 1900 and the month counting from 0.
        /// </summary>
        public Date(int year, int month, int date, int hrs, int min, int sec)
        {
            var local = new DateTime(year + 1900, 1, 1, 0, 0, 0, DateTimeKind.Local)
                .AddMonths(month).AddDays(date - 1).AddHours(hrs).AddMinutes(min).AddSeconds(sec);
            Time = (long)(local.ToUniversalTime() - Epoch).TotalMilliseconds;
        }

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC.
        /// </summary>
        public long Time { get; set; }
    }
}
