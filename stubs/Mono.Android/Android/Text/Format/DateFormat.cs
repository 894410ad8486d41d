// Stand-in for Android.Text.Format.DateFormat (Mono.Android): the device's 12/24-hour setting.
using Android.Content;

namespace Android.Text.Format
{
    public class DateFormat : Java.Lang.Object
    {
        /// <summary>
        /// The device shows times in 24-hour format.
        /// </summary>
        public static bool Is24HourFormat(Context context)
        {
            return true;
        }
    }
}
