// Stand-in for Android.App.Notification, NotificationManager and PendingIntent (Mono.Android):
// notifications are recorded so the device host can print them.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        public Notification()
        {
        }

        /// <summary>
        /// The when argument is dropped here; Android keeps it as the notification's timestamp.
        /// </summary>
        public Notification(int icon, string tickerText, long when)
        {
            Icon = icon;
            TickerText = tickerText;
        }

        public int Icon { get; set; }

        public string TickerText { get; set; }

        public string ContentTitle { get; set; }

        public string ContentText { get; set; }

        public void SetLatestEventInfo(Context context, string contentTitle, string contentText, PendingIntent contentIntent)
        {
            ContentTitle = contentTitle;
            ContentText = contentText;
        }

        public override string ToString()
        {
            return string.Format("\"{0}\" \"{1}\"", ContentTitle ?? TickerText, ContentText);
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context)
            {
            }

            public Notification Build() { return notification; }
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// Notifications posted since the host last took them, as "id: text".
        /// </summary>
        public static readonly List<string> Posted = new List<string>();

        internal static void Post(int id, Notification notification)
        {
            lock (Posted)
            {
                Posted.Add(id + ": " + notification);
            }
        }

        public void Notify(int id, Notification notification)
        {
            Post(id, notification);
        }

        /// <summary>
        /// Empty body: unlike Android, which removes the shown notification, the entry already
        /// added to Posted stays there.
        /// </summary>
        public void Cancel(int id)
        {
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 1073741824,
        NoCreate = 536870912,
        CancelCurrent = 268435456,
        UpdateCurrent = 134217728
    }

    /// <summary>
    /// An intent handed to someone else to send later.
    /// </summary>
    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent, bool isService)
        {
            Intent = intent;
            IsService = isService;
        }

        public Intent Intent { get; private set; }

        internal bool IsService { get; private set; }

        /// <summary>
        /// The requestCode and flags are ignored, so NoCreate never gives null here as it can on
        /// Android.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent, false);
        }

        public void Send()
        {
            if (IsService)
                ActivityThread.StartService(Intent);
            else
                ActivityThread.StartActivity(ActivityThread.Application, Intent, -1);
        }
    }
}
