/*
 * Wraps one Android BluetoothDevice as a row item for BluetoothListAdapter.
 */
using Android.Bluetooth;

namespace Briveren.Client.Droid.Services
{
    public class BluetoothItem
    {
        public BluetoothDevice Device { get; set; }
    }
}
