// Stand-in for Android.OS.IBinder, Binder, Parcel and IInterface (Mono.Android): the service
// binding types; there are no other processes to bind to here.
using System;

namespace Android.OS
{
    public interface IBinder
    {
    }

    public interface IInterface
    {
        IBinder AsBinder();
    }

    public class Binder : Java.Lang.Object, IBinder
    {
        public Binder()
        {
        }

        public void AttachInterface(IInterface owner, string descriptor)
        {
        }

        protected virtual bool OnTransact(int code, Parcel data, Parcel reply, int flags)
        {
            return false;
        }
    }

    public class Parcel : Java.Lang.Object
    {
    }
}
