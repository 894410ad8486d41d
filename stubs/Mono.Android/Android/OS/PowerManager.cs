// Stand-in for Android.OS.PowerManager (Mono.Android): wake locks are only counted.
using System;

namespace Android.OS
{
    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1,
        ScreenDim = 6,
        ScreenBright = 10,
        Full = 26,
        AcquireCausesWakeup = 268435456,
        OnAfterRelease = 536870912
    }

    public class PowerManager : Java.Lang.Object
    {

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
        {
            return new WakeLock();
        }

        public class WakeLock : Java.Lang.Object
        {
            public bool IsHeld { get; private set; }

            public void Acquire()
            {
                IsHeld = true;
            }

            /// <summary>
            /// The timeout is ignored here; Android releases the lock once it passes.
            /// </summary>
            public void Acquire(long timeout)
            {
                IsHeld = true;
            }

            public void Release()
            {
                IsHeld = false;
            }
        }
    }
}
