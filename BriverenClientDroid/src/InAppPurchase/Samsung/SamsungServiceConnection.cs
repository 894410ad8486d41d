/*
 * Bridges Android service binding to the Samsung in-app purchase helper: when the bind completes,
 * the binder is wrapped as an IAPConnector and published to SamsungIapHelper's static Service and
 * IsBound before onConnected runs; on disconnect, both are cleared and then onFailed runs.
 */
using System;
using Android.Content;
using Android.OS;
using Com.Sec.Android.Iap;

namespace Briveren.Client.Droid.InAppPurchase.Samsung
{
    internal class SamsungServiceConnection : Java.Lang.Object, IServiceConnection
    {
        Action onConnected;
        Action onFailed;

        public SamsungServiceConnection(Action onConnected, Action onFailed)
        {
            this.onConnected = onConnected;
            this.onFailed = onFailed;
        }

        public IAPConnector Service
        {
            get;
            private set;
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            this.Service= IAPConnectorStub.AsInterface(service);
            SamsungIapHelper.Service = this.Service;
            // IsBound follows whether the stub returned an interface, so a null wrap still leaves
            // the helper unbound even though onConnected is invoked.
            SamsungIapHelper.IsBound = this.Service != null;

            if (onConnected != null)
            {
                onConnected();
            }
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            SamsungIapHelper.Service = null;
            SamsungIapHelper.IsBound = false;

            if (onFailed != null)
            {
                onFailed();
            }
        }
    }
}
