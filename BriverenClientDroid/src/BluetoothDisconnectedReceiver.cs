/*
 * Handles Bluetooth ACL disconnections with the same checks as the connected receiver: a positive
 * account id in the default preferences, auto-start enabled in that account's preference file, and
 * a true flag for the device's address. When all pass, it starts PrinerenService with
 * ServiceBluetoothDisconnectedCommand and the device address and name. Unlike the power receivers,
 * it makes no session check.
 */
namespace Briveren.Client.Droid
{
    using Android.App;
    using Android.Bluetooth;
    using Android.Content;
    using Android.Preferences;

    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { BluetoothDevice.ActionAclDisconnected, BluetoothDevice.ActionAclDisconnected }, Categories = new[] { Intent.CategoryDefault })]
    public class BluetoothDisconnectedReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Besides matching the action, this check drops a null intent.
            if (intent == null || intent.Action != BluetoothDevice.ActionAclDisconnected)
            {
                return;
            }

            using (var prefs = PreferenceManager.GetDefaultSharedPreferences(context))
            {
                var accountId = prefs.GetInt(DroidConstants.AccoundIdPreferencesKey, -1);

                if (accountId <= 0)
                {
                    return;
                }

                using (var accountPrefs = context.GetSharedPreferences(accountId.ToString(), FileCreationMode.Private))
                {
                    var isAutoStartEnabled = accountPrefs.GetBoolean(DroidConstants.IsAutoStartEnabledPreferencesKey, false);
                    if (!isAutoStartEnabled)
                    {
                        return;
                    }

                    // The device comes from the intent's ExtraDevice parcel, and a missing extra
                    // ends handling.
                    using (var bluetoothDevice = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice))
                    {
                        if (bluetoothDevice == null)
                        {
                            return;
                        }

                        // This uses the same key scheme as the connected receiver, so one flagged
                        // device triggers both the connect and the disconnect commands.
                        var key = DroidConstants.BluetoothPreferencesKey + bluetoothDevice.Address;
                        var valueExists = accountPrefs.GetBoolean(key, false);

                        if (!valueExists)
                        {
                            return;
                        }

                        var startIntent = new Intent(context, typeof(PrinerenService));
                        startIntent.PutExtra(DroidConstants.TrackerCommandExtraName, DroidConstants.ServiceBluetoothDisconnectedCommand);
                        startIntent.PutExtra(DroidConstants.BluetoothAddressExtraName, bluetoothDevice.Address);
                        startIntent.PutExtra(DroidConstants.BluetoothNameExtraName, bluetoothDevice.Name);

                        context.StartService(startIntent);
                    }
                }
            }
        }
    }
}
