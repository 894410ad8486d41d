// Stand-in for Android.App.Application and Service (Mono.Android): the app object and the
// background services, created and driven by the device (ActivityThread).
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        /// <summary>
        /// The running application.
        /// </summary>
        public static Context Context { get { return ActivityThread.Application; } }

        public Application()
        {
        }

        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }
    }

    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    public abstract class Service : ContextWrapper
    {
        protected Service()
        {
        }

        protected Service(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public Application Application { get { return ActivityThread.Application; } }

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        public void StopSelf()
        {
            ActivityThread.StopService(GetType());
        }

        public void StopSelf(int startId)
        {
            // Ignores startId and stops the service on every call; Android stops it only when
            // startId matches its most recent start request.
            StopSelf();
        }

        /// <summary>
        /// Shows the notification as the service's ongoing one.
        /// </summary>
        public void StartForeground(int id, Notification notification)
        {
            NotificationManager.Post(id, notification);
        }

        /// <summary>
        /// Does nothing here; Android takes the service out of the foreground state.
        /// </summary>
        public void StopForeground(bool removeNotification)
        {
        }
    }
}
