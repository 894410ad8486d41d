using System;
using Briveren.Client.Data.General;
using Briveren.Client.Localization;
using Briveren.Cyradex;

namespace Briveren.Cyradex
{
    public static class TimeExtensionsClient
    {
        /// <summary>
        /// Converts time to cyradex time
        /// </summary>
        /// <param name="utcTime">Time to be converted</param>
        /// <returns>Time in cyradex time</returns>
        /// <exception cref="ArgumentException">When timeUtc.Kind != DateTimeKind.Utc</exception>
        public static int ToCyradexTime(this DateTime timeUtc)
        {
            // Callers must pass Kind Utc. Local or Unspecified input throws rather than being
            // converted silently.
            if (timeUtc.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("Input parameter 'timeUtc' is not DateTimeKind.Utc.");
            }
            return Time.ToCyradexTime(timeUtc); //$CodeCoverage$
        }

        /// <summary>
        /// converts cyradex time to normal time
        /// </summary>
        /// <param name="time">Time to be converted</param>
        /// <returns>UTC time</returns>
        public static DateTime FromCyradexTime(this int time)
        {
            return Time.FromCyradexTime(time); //$CodeCoverage$
        }

        /// <summary>
        /// Returns TimeLeft UI format out of DateTime parameter. Returns empty string if argument is older then now
        /// </summary>
        /// <returns>TimeLeft UI format</returns>
        public static string ToTimeLeftFormat(this DateTime? dateTimeUtc, DateTime? utcNow = null, string nullReturnValue = "")
        {
            // Null input returns the caller's chosen text, an empty string by default.
            if (!dateTimeUtc.HasValue)
            {
                return nullReturnValue;
            }
            return dateTimeUtc.Value.ToTimeLeftFormat(utcNow);
        }

        /// <summary>
        /// Returns TimeLeft UI format out of DateTime parameter. Returns empty string if argument is older then now
        /// </summary>
        /// <returns>TimeLeft UI format</returns>
        public static string ToTimeLeftFormat(this DateTime dateTimeUtc, DateTime? utcNow = null)
        {
            // Throws unless Kind is Utc. utcNow can be passed in to make the result repeatable.
            if (dateTimeUtc.Kind != DateTimeKind.Utc) throw new ArgumentException("Input parameter 'dateTimeUtc' is not DateTimeKind.Utc.");
            if (!utcNow.HasValue)
            {
                utcNow = DateTime.UtcNow;
            }
            // A moment already past gives an empty string. The exact current moment still gives a
            // result.
            if (utcNow.Value > dateTimeUtc)
            {
                return string.Empty;
            }
            var ts = dateTimeUtc - utcNow.Value;
            // More than 1 day uses whole days, more than 2 hours uses hours, and otherwise
            // minutes. Each count is truncated, so 1.9 days gives 1.
            if (ts.TotalDays > 1) { return string.Format(LocalizationExtensions.Pluralize(i18n.Data_DaysLeftPlural, (int)ts.TotalDays)); }
            else if (ts.TotalHours > 2) { return string.Format(LocalizationExtensions.Pluralize(i18n.Data_HoursLeftPlural, (int)ts.TotalHours)); }
            return string.Format(LocalizationExtensions.Pluralize(i18n.Data_MinutesLeftPlural, (int)ts.TotalMinutes)); //$CodeCoverage$
        }

    }
}
