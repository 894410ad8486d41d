// Stand-in for Android.Text.Format.DateFormat (Mono.Android): the device's 12/24-hour setting.
using Android.Content;

namespace Android.Text.Format
{
    public class DateFormat : Java.Lang.Object
    {
        /// <summary>
        /// Whether the device shows times in 24-hour format (the host may change it; default on).
        /// </summary>
        public static bool Use24HourFormat { get; set; } = true;

        public static bool Is24HourFormat(Context context)
        {
            return Use24HourFormat;
        }
    }
}
