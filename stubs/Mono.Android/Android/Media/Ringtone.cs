// Stand-in for Android.Media.RingtoneManager, Ringtone and RingtoneType (Mono.Android): the
// device has no speaker, so playing a ringtone does nothing.
using Android.Content;

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2,
        Alarm = 4
    }

    public class RingtoneManager : Java.Lang.Object
    {
        /// <summary>
        /// The settings URI of the default sound of the type.
        /// </summary>
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            return Android.Net.Uri.Parse(type == RingtoneType.Alarm ? "content://settings/system/alarm_alert" : "content://settings/system/notification_sound");
        }

        public static Ringtone GetRingtone(Context context, Android.Net.Uri uri)
        {
            return new Ringtone();
        }
    }

    public class Ringtone : Java.Lang.Object
    {
        internal Ringtone()
        {
        }

        public void Play()
        {
        }
    }
}
