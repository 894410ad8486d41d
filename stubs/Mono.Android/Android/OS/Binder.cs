// Stand-in for Android.OS.IBinder, Binder, Parcel and IInterface (Mono.Android): the service
// binding types. There are no other processes here: a transaction calls the binder's OnTransact
// in this process, and a parcel is an in-memory list of the values written to it, read back in
// order.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    [Flags]
    public enum TransactionFlags
    {
        None = 0,
        Oneway = 1
    }

    public interface IBinder
    {
        IInterface QueryLocalInterface(string descriptor);

        bool Transact(int code, Parcel data, Parcel reply, TransactionFlags flags);
    }

    public interface IInterface
    {
        IBinder AsBinder();
    }

    public class Binder : Java.Lang.Object, IBinder
    {
        private IInterface owner;
        private string descriptor;

        public Binder()
        {
        }

        public void AttachInterface(IInterface owner, string descriptor)
        {
            this.owner = owner;
            this.descriptor = descriptor;
        }

        public IInterface QueryLocalInterface(string descriptor)
        {
            return descriptor == this.descriptor ? owner : null;
        }

        /// <summary>
        /// Runs the transaction in this process: OnTransact reads the data and writes the reply.
        /// </summary>
        public bool Transact(int code, Parcel data, Parcel reply, TransactionFlags flags)
        {
            return OnTransact(code, data, reply, (int)flags);
        }

        protected virtual bool OnTransact(int code, Parcel data, Parcel reply, int flags)
        {
            return false;
        }
    }

    [Flags]
    public enum ParcelableWriteFlags
    {
        None = 0,
        ReturnValue = 1
    }

    /// <summary>
    /// Makes an object of a parcelable type from a parcel.
    /// </summary>
    public interface IParcelableCreator
    {
        Java.Lang.Object CreateFromParcel(Parcel source);
    }

    /// <summary>
    /// The values written, read back in the order they were written.
    /// </summary>
    public class Parcel : Java.Lang.Object
    {
        private readonly List<object> values = new List<object>();
        private int readPosition;

        private Parcel()
        {
        }

        public static Parcel Obtain()
        {
            return new Parcel();
        }

        public void Recycle()
        {
            values.Clear();
            readPosition = 0;
        }

        internal void WriteValue(object value)
        {
            values.Add(value);
        }

        internal object ReadValue()
        {
            if (readPosition >= values.Count)
            {
                throw new InvalidOperationException("Nothing left to read in the parcel");
            }
            return values[readPosition++];
        }

        public void WriteInt(int val) { WriteValue(val); }
        public int ReadInt() { return (int)ReadValue(); }
        public void WriteString(string val) { WriteValue(val); }
        public string ReadString() { return (string)ReadValue(); }
        public void WriteStrongBinder(IBinder val) { WriteValue(val); }
        public IBinder ReadStrongBinder() { return (IBinder)ReadValue(); }

        public void WriteInterfaceToken(string interfaceName)
        {
            WriteString(interfaceName);
        }

        /// <summary>
        /// Reads the interface token and checks it names the expected interface.
        /// </summary>
        public void EnforceInterface(string interfaceName)
        {
            var token = ReadString();
            if (token != interfaceName)
            {
                throw new Java.Lang.SecurityException("Binder invocation to an incorrect interface");
            }
        }

        public void WriteNoException()
        {
            WriteInt(0);
        }

        public void ReadException()
        {
            if (ReadInt() != 0)
            {
                throw new Java.Lang.RuntimeException("The remote call failed");
            }
        }
    }
}
