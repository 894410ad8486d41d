/*
 * Implements the Binder wire protocol for two IPC interfaces, a connector and a callback. Each has
 * an abstract stub that serves incoming transactions and a nested Proxy that sends them. The Proxy
 * writes an interface token and its arguments in a fixed order, then calls Transact on the remote
 * binder. The stub's OnTransact checks the token, reads the same fields in the same order, calls
 * the abstract method a subclass supplies and writes the reply. Any change to a transaction code,
 * argument order or bundle encoding must be made on both sides and must match the remote service.
 * Callbacks cross the connector as binders and become objects again through the callback stub's
 * AsInterface.
 */
using System;
using Android.OS;
using Android.Util;

namespace Com.Sec.Android.Iap
{
	public abstract class IAPConnectorStub : global::Android.OS.Binder, global::Android.OS.IInterface, global::Android.Runtime.IJavaObject, IDisposable, IAPConnector
	{
		/// <summary>
		/// Interface token written by each Proxy call and enforced by the stub; it must match the
		/// remote service's interface name exactly.
		/// </summary>
		private const string descriptor = "com.sec.android.iap.IAPConnector";
		private const int InterfaceTransaction = 1598968902;
		/// <summary>
		/// Transaction codes are positional and must agree with the remote interface's numbering.
		/// </summary>
		internal const int TransactionRequestCmd = 1;
		internal const int TransactionUnregisterCallback = 2;
		internal const int TransactionInit = 3;
		internal const int TransactionGetItemList = 4;
		internal const int TransactionGetItemsInbox = 5;

		/// <summary>
		/// AttachInterface registers this object under the descriptor, so QueryLocalInterface finds
		/// it when caller and stub share a process.
		/// </summary>
		public IAPConnectorStub()
		{
			// http://docs.xamarin.com/guides/android/advanced_topics/working_with_the_android_binder/
			this.AttachInterface(this, descriptor);
		}

		/// <summary>
		/// Gives null for a null binder, the local object itself when the binder lives in this
		/// process, and otherwise a Proxy that marshals calls over IPC.
		/// </summary>
		public static IAPConnector AsInterface(IBinder obj)
		{
			if (obj == null)
				return null;

			var inter = obj.QueryLocalInterface(descriptor);
			if (inter != null && inter is IAPConnector)
				return (IAPConnector)inter;

			return new Proxy(obj);
		}

		public IBinder AsBinder()
		{
			return this;
		}

		/// <summary>
		/// Dispatches on the transaction code; codes not handled here go to the base Binder.
		/// </summary>
		protected override bool OnTransact(int code, Parcel data, Parcel reply, int flags)
		{
			switch (code)
			{
				// Answers a descriptor query with the interface name, without any token check.
				case InterfaceTransaction:
					{
						reply.WriteString(descriptor);
						return true;
					}
				case TransactionRequestCmd:
					{
						// Throws a security exception when the caller's token doesn't match this
						// descriptor.
						data.EnforceInterface(descriptor);
						IAPServiceCallback callback = null;
						callback = IAPServiceCallbackStub.AsInterface(data.ReadStrongBinder());
						global::Android.OS.Bundle bundle = null;
						// A nullable bundle travels behind an int flag, where nonzero means a
						// bundle follows, which matches what the Proxy writes.
						if (0 != data.ReadInt())
						{
							bundle = (Bundle)Bundle.Creator.CreateFromParcel(data);
						}
						else
						{
							bundle = null;
						}
						var result = this.RequestCmd(callback, bundle);
						// An empty exception header comes first so the caller's ReadException
						// succeeds, then the bool as 1 or 0.
						reply.WriteNoException();
						reply.WriteInt(result ? 1 : 0);
						data.WriteStrongBinder(callback != null ? callback.AsBinder() : null);
						return true;
					}
				case TransactionUnregisterCallback:
					{
						data.EnforceInterface(descriptor);
						IAPServiceCallback callback = null;
						callback = IAPServiceCallbackStub.AsInterface(data.ReadStrongBinder());
						var result = this.UnregisterCallback(callback);
						reply.WriteNoException();
						reply.WriteInt(result ? 1 : 0);
						data.WriteStrongBinder(callback != null ? callback.AsBinder() : null);
						return true;
					}
				case TransactionInit:
					{
						data.EnforceInterface(descriptor);
						int mode = data.ReadInt();
						global::Android.OS.Bundle result = this.Init(mode);
						reply.WriteNoException();
						// A null result is sent as flag 0 alone; otherwise flag 1 then the bundle,
						// which the Proxy's Init reads back the same way.
						if (result != null)
						{
							reply.WriteInt(1);
							result.WriteToParcel(reply, ParcelableWriteFlags.ReturnValue);
						}
						else
						{
							reply.WriteInt(0);
						}
						data.WriteInt(mode);
						return true;
					}
				case TransactionGetItemList:
					{
						data.EnforceInterface(descriptor);
						// Reads mode, package name, item group id, start and end numbers, then
						// item type, the order in which the Proxy's GetItemList writes them.
						int mode = data.ReadInt();
						string packageName = data.ReadString();
						string itemGroupId = data.ReadString();
						int startNum = data.ReadInt();
						int endNum = data.ReadInt();
						string itemType = data.ReadString();
						global::Android.OS.Bundle result = this.GetItemList(mode, packageName, itemGroupId, startNum, endNum, itemType);
						reply.WriteNoException();
						if (result != null)
						{
							reply.WriteInt(1);
							result.WriteToParcel(reply, ParcelableWriteFlags.ReturnValue);
						}
						else
						{
							reply.WriteInt(0);
						}
						data.WriteInt(mode);
						data.WriteString(packageName);
						data.WriteString(itemGroupId);
						data.WriteInt(startNum);
						data.WriteInt(endNum);
						data.WriteString(itemType);
						return true;
					}
				case TransactionGetItemsInbox:
					{
						data.EnforceInterface(descriptor);
						// Inbox arguments have no mode: package, group, the two range numbers,
						// then the start and end dates.
						string packageName = data.ReadString();
						string itemGroupId = data.ReadString();
						int startNum = data.ReadInt();
						int endNum = data.ReadInt();
						string startDate = data.ReadString();
						string endDate = data.ReadString();
						global::Android.OS.Bundle result = this.GetItemsInbox(packageName, itemGroupId, startNum, endNum, startDate, endDate);
						reply.WriteNoException();
						if (result != null)
						{
							reply.WriteInt(1);
							result.WriteToParcel(reply, ParcelableWriteFlags.ReturnValue);
						}
						else
						{
							reply.WriteInt(0);
						}
						data.WriteString(packageName);
						data.WriteString(itemGroupId);
						data.WriteInt(startNum);
						data.WriteInt(endNum);
						data.WriteString(startDate);
						data.WriteString(endDate);
						return true;
					}
			}
			return base.OnTransact(code, data, reply, flags);
		}

		/// <summary>
		/// A subclass implements these to serve requests arriving through OnTransact.
		/// </summary>
		public abstract bool RequestCmd(IAPServiceCallback callback, global::Android.OS.Bundle bundle);
		public abstract bool UnregisterCallback(IAPServiceCallback callback);
		public abstract global::Android.OS.Bundle Init(int mode);

		public abstract global::Android.OS.Bundle GetItemList(int mode, string packageName, string itemGroupId, int startNum, int endNum, string itemType);

		public abstract global::Android.OS.Bundle GetItemsInbox(string packageName, string itemGroupId, int startNum, int endNum, string startDate, string endDate);

		/// <summary>
		/// Client side of the connector: each method marshals its arguments, makes a blocking
		/// transaction on the remote binder and unmarshals the reply.
		/// </summary>
		public class Proxy : Java.Lang.Object, IAPConnector
		{
			private global::Android.OS.IBinder remote;
			public Proxy(global::Android.OS.IBinder remote)
			{
				this.remote = remote;
			}
			public global::Android.OS.IBinder AsBinder()
			{
				return remote;
			}
			public string GetInterfaceDescriptor()
			{
				return descriptor;
			}
			public bool RequestCmd(IAPServiceCallback callback, global::Android.OS.Bundle bundle)
			{
				// Parcels come from the platform pool and are recycled in finally, even when
				// Transact or ReadException throws.
				Parcel data = Parcel.Obtain();
				Parcel reply = Parcel.Obtain();
				bool result = false;
				try
				{
					data.WriteInterfaceToken(descriptor);
					// A null callback is sent as a null binder, which the stub's AsInterface turns
					// back into null.
					data.WriteStrongBinder(callback != null ? callback.AsBinder() : null);
					if (bundle != null)
					{
						data.WriteInt(1);
						bundle.WriteToParcel(data, 0);
					}
					else
					{
						data.WriteInt(0);
					}

					// Flags 0 makes this a synchronous call that waits for the reply.
					remote.Transact(TransactionRequestCmd, data, reply, 0);
					// Rethrows any exception the remote side wrote into the reply, before the
					// result is read.
					reply.ReadException();
					// Any nonzero int reads as true.
					result = 0 != reply.ReadInt();
				}
				finally
				{
					reply.Recycle();
					data.Recycle();
				}
				return result;
			}
			public bool UnregisterCallback(IAPServiceCallback callback)
			{
				Parcel data = Parcel.Obtain();
				Parcel reply = Parcel.Obtain();
				bool result = false;
				try
				{
					data.WriteInterfaceToken(descriptor);
					data.WriteStrongBinder(callback != null ? callback.AsBinder() : null);
					remote.Transact(TransactionUnregisterCallback, data, reply, 0);
					reply.ReadException();
					result = 0 != reply.ReadInt();
				}
				finally
				{
					reply.Recycle();
					data.Recycle();
				}
				return result;
			}
			public global::Android.OS.Bundle Init(int mode)
			{
				Parcel data = Parcel.Obtain();
				Parcel reply = Parcel.Obtain();
				global::Android.OS.Bundle result = null;
				try
				{
					data.WriteInterfaceToken(descriptor);
					data.WriteInt(mode);
					remote.Transact(TransactionInit, data, reply, 0);
					reply.ReadException();
					// Flag 0 means the remote returned no bundle.
					if (0 != reply.ReadInt())
					{
						result = (Bundle)Bundle.Creator.CreateFromParcel(reply);
					}
					else
					{
						result = null;
					}
				}
				finally
				{
					reply.Recycle();
					data.Recycle();
				}
				return result;
			}
			public global::Android.OS.Bundle GetItemList(int mode, string packageName, string itemGroupId, int startNum, int endNum, string itemType)
			{
				Parcel data = Parcel.Obtain();
				Parcel reply = Parcel.Obtain();
				global::Android.OS.Bundle result = null;
				try
				{
					data.WriteInterfaceToken(descriptor);
					data.WriteInt(mode);
					data.WriteString(packageName);
					data.WriteString(itemGroupId);
					data.WriteInt(startNum);
					data.WriteInt(endNum);
					data.WriteString(itemType);
					remote.Transact(TransactionGetItemList, data, reply, 0);
					reply.ReadException();
					if (0 != reply.ReadInt())
					{
						result = (Bundle)Bundle.Creator.CreateFromParcel(reply);
					}
					else
					{
						result = null;
					}
				}
				finally
				{
					reply.Recycle();
					data.Recycle();
				}
				return result;
			}
			public global::Android.OS.Bundle GetItemsInbox(string packageName, string itemGroupId, int startNum, int endNum, string startDate, string endDate)
			{
				Parcel data = Parcel.Obtain();
				Parcel reply = Parcel.Obtain();
				global::Android.OS.Bundle result = null;
				try
				{
					data.WriteInterfaceToken(descriptor);
					data.WriteString(packageName);
					data.WriteString(itemGroupId);
					data.WriteInt(startNum);
					data.WriteInt(endNum);
					data.WriteString(startDate);
					data.WriteString(endDate);
					remote.Transact(TransactionGetItemsInbox, data, reply, 0);
					reply.ReadException();
					if (0 != reply.ReadInt())
					{
						result = (Bundle)Bundle.Creator.CreateFromParcel(reply);
					}
					else
					{
						result = null;
					}
				}
				finally
				{
					reply.Recycle();
					data.Recycle();
				}
				return result;
			}
		}
	}

	/// <summary>
	/// The same pattern for the callback interface the service calls back through, which has a
	/// single transaction.
	/// </summary>
	public abstract class IAPServiceCallbackStub : global::Android.OS.Binder, global::Android.OS.IInterface, global::Android.Runtime.IJavaObject, IDisposable, IAPServiceCallback
	{
		private const string descriptor = "com.sec.android.iap.IAPServiceCallback";
		private const int InterfaceTransaction = 1598968902;
		internal const int TransactionResponseCallback = 1;

		public IAPServiceCallbackStub()
		{
			// http://docs.xamarin.com/guides/android/advanced_topics/working_with_the_android_binder/
			this.AttachInterface(this, descriptor);
		}

		public static IAPServiceCallback AsInterface(IBinder obj)
		{
			if (obj == null)
				return null;

			var inter = obj.QueryLocalInterface(descriptor);
			if (inter != null && inter is IAPServiceCallback)
				return (IAPServiceCallback)inter;

			return new Proxy(obj);
		}

		public IBinder AsBinder()
		{
			return this;
		}

		protected override bool OnTransact(int code, Parcel data, Parcel reply, int flags)
		{
			switch (code)
			{
				case InterfaceTransaction:
					{
						reply.WriteString(descriptor);
						return true;
					}
				// Reads the flag and the optional bundle and passes them to ResponseCallback;
				// nothing is written to the reply.
				case TransactionResponseCallback:
					{
						data.EnforceInterface(descriptor);
						global::Android.OS.Bundle bundle;
						bundle = data.ReadInt() != 0 ? (Bundle)Bundle.Creator.CreateFromParcel(data) : null;
						this.ResponseCallback(bundle);
						return true;
					}
			}
			return base.OnTransact(code, data, reply, flags);
		}

		/// <summary>
		/// Supplied by a subclass; when called from another process it runs on a Binder thread.
		/// </summary>
		public abstract void ResponseCallback(global::Android.OS.Bundle bundle);

		/// <summary>
		/// Client side of the callback, used when the callback binder belongs to another process.
		/// </summary>
		public class Proxy : Java.Lang.Object, IAPServiceCallback
		{
			private global::Android.OS.IBinder remote;
			public Proxy(global::Android.OS.IBinder remote)
			{
				this.remote = remote;
			}
			public global::Android.OS.IBinder AsBinder()
			{
				return remote;
			}
			public string GetInterfaceDescriptor()
			{
				return descriptor;
			}
			public void ResponseCallback(global::Android.OS.Bundle bundle)
			{
				Parcel data = Parcel.Obtain();
				Parcel reply = Parcel.Obtain();
				try
				{
					data.WriteInterfaceToken(descriptor);
					if (bundle != null)
					{
						data.WriteInt(1);
						bundle.WriteToParcel(data, 0);
					}
					else
					{
						data.WriteInt(0);
					}
					remote.Transact(TransactionResponseCallback, data, reply, 0);
					// Only an exception is read back, because the callback returns no value.
					reply.ReadException();
				}
				finally
				{
					reply.Recycle();
					data.Recycle();
				}
			}
		}
	}
}
