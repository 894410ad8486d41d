/*
 * Extension methods that convert and format values for Android. They turn a DateTime into a Java
 * date or the device's date format, odometer values into one-decimal text, and font glyphs and
 * track origins into display strings.
 */
using System;
using Android.Content;
using Android.App;
using Android.OS;
using Briveren.Data.General;
using Android.Util;
using Android;
using Android.Graphics;
using Android.Provider;
using Briveren.Client.Services;
using Android.Graphics.Drawables;
using Briveren.Client.Services.Core;
using System.Linq.Expressions;
using Xamarin.GoogleAnalyticsV2.Tracking;

namespace Briveren.Client.Droid.Services
{
    public static class Extensions
    {
        public static Java.Util.Date ToJavaUtilDate(this DateTime dateTime)
        {
            // The Java Date constructor takes the year minus 1900 and a zero-based month, so March
            // becomes 2. Milliseconds are dropped and the fields are read in the device's default
            // time zone.
            return new Java.Util.Date(dateTime.Year - 1900, dateTime.Month - 1, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
        }

        public static string ToAndroidShortDateString(this DateTime dateTime, Android.Content.Context context)
        {
            string systemDateFormat = Settings.System.GetString(context.ContentResolver, Settings.System.DateFormat);
            if (string.IsNullOrWhiteSpace(systemDateFormat))
            {
                return dateTime.ToShortDateString();
            }

            // The Java day-name token EE is rewritten to ddd, the .NET abbreviated day name,
            // before the pattern is passed to DateTime.ToString.
            systemDateFormat = systemDateFormat.Replace("EE", "ddd");
            var formattedDateTime = string.Empty;
            try
            {
                formattedDateTime = dateTime.ToString(systemDateFormat);
            }
            catch
            {
                // A pattern .NET cannot format falls back to the culture's short date, as does an
                // empty system setting.
                formattedDateTime = dateTime.ToShortDateString();
            }

            return formattedDateTime;
        }

		public static string ToLocalOdometerStringValue(this Int64 odometerValue)
		{
			return string.Format("{0:0.0}", odometerValue.ToLocalOdometerValue());
		}

        public static string GetText(this ClientUtil.Font glyph)
        {
            // Casting to char gives a one-character string, for example 0xE445 for
            // ButtonDefaultSafe.
            return ((char)glyph).ToString();
        }

        public static string GetText(this TrackOrigin trackOrigin, Context context)
        {
            switch (trackOrigin)
            {
                case TrackOrigin.Android:
                    return context.GetString(Resource.String.track_origin_text_android);
                case TrackOrigin.BlackBerry:
                    return context.GetString(Resource.String.track_origin_text_blackberry);
                case TrackOrigin.iOS:
                    return context.GetString(Resource.String.track_origin_text_ios);
                case TrackOrigin.Web:
                    return context.GetString(Resource.String.track_origin_text_web);
            }

            // Origins without a case get an empty string.
            return string.Empty;
        }
    }
}
