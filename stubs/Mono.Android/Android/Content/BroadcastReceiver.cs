// Stand-in for Android.Content.BroadcastReceiver (Mono.Android).
using System;

namespace Android.Content
{
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver()
        {
        }

        protected BroadcastReceiver(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public abstract void OnReceive(Context context, Intent intent);
    }
}
