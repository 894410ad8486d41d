/*
 * Binding interfaces for a remote in-app purchase service. IAPConnector initialises with a mode,
 * lists items and inbox entries in startNum–endNum ranges, and sends command bundles. Replies
 * arrive as bundles through an IAPServiceCallback passed to RequestCmd and removed with
 * UnregisterCallback.
 */
using System;
using Android.Runtime;

namespace Com.Sec.Android.Iap
{
    public interface IAPConnector : global::Android.OS.IInterface, IJavaObject, IDisposable
    {
        bool RequestCmd(global::Com.Sec.Android.Iap.IAPServiceCallback callback, global::Android.OS.Bundle bundle);

        bool UnregisterCallback(global::Com.Sec.Android.Iap.IAPServiceCallback callback);

        global::Android.OS.Bundle Init(int mode);

        global::Android.OS.Bundle GetItemList(int mode, string packageName, string itemGroupId, int startNum, int endNum, string itemType);

        global::Android.OS.Bundle GetItemsInbox(string packageName, string itemGroupId, int startNum, int endNum, string startDate, string endDate);
    }

    /// <summary>
    /// Callsbacks for IAP client
    /// </summary>
    public interface IAPServiceCallback : global::Android.OS.IInterface, IJavaObject, IDisposable
    {
        void ResponseCallback(global::Android.OS.Bundle bundle);
    }
}
