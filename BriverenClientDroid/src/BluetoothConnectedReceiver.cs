/*
 * Listens for Bluetooth ACL connections and, when the signed-in account has auto-start on and has
 * flagged the connecting device, starts PrinerenService with a connected-device command carrying
 * the device address and name. The account id comes from the default preferences, and the
 * per-account flags come from a private preference file named after that id.
 */
namespace Briveren.Client.Droid
{
    using Android.App;
    using Android.Bluetooth;
    using Android.Content;
    using Android.Preferences;

    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { BluetoothDevice.ActionAclConnected }, Categories = new[] { Intent.CategoryDefault })]
    public class BluetoothConnectedReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent == null || intent.Action != BluetoothDevice.ActionAclConnected)
            {
                return;
            }

            using (var prefs = PreferenceManager.GetDefaultSharedPreferences(context))
            {
                // -1 marks a missing account, and any id of zero or less stops processing.
                var accountId = prefs.GetInt(DroidConstants.AccoundIdPreferencesKey, -1);

                if (accountId <= 0)
                {
                    return;
                }

                // Per-account settings live in a separate preference file whose name is the
                // decimal account id, so id 42 opens file "42".
                using (var accountPrefs = context.GetSharedPreferences(accountId.ToString(), FileCreationMode.Private))
                {
                    var isAutoStartEnabled = accountPrefs.GetBoolean(DroidConstants.IsAutoStartEnabledPreferencesKey, false);
                    if (!isAutoStartEnabled)
                    {
                        return;
                    }

                    using (var bluetoothDevice = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice))
                    {
                        if (bluetoothDevice == null)
                        {
                            return;
                        }

                        // A device qualifies only if the account file holds true under
                        // BluetoothPreferencesKey followed by its address. Unknown devices default
                        // to false.
                        var key = DroidConstants.BluetoothPreferencesKey + bluetoothDevice.Address;
                        var valueExists = accountPrefs.GetBoolean(key, false);

                        if (!valueExists)
                        {
                            return;
                        }

                        // The service gets ServiceBluetoothConnectedCommand under
                        // TrackerCommandExtraName, plus the address and name extras.
                        var startIntent = new Intent(context, typeof(PrinerenService));
                        startIntent.PutExtra(DroidConstants.TrackerCommandExtraName, DroidConstants.ServiceBluetoothConnectedCommand);
                        startIntent.PutExtra(DroidConstants.BluetoothAddressExtraName, bluetoothDevice.Address);
                        startIntent.PutExtra(DroidConstants.BluetoothNameExtraName, bluetoothDevice.Name);

                        context.StartService(startIntent);
                    }
                }
            }
        }
    }
}
