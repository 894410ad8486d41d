// Stand-in for Android.Bluetooth.BluetoothAdapter, BluetoothDevice and State (Mono.Android): the
// device's Bluetooth is on, and its paired (bonded) devices are the ones the device host adds.
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Bluetooth
{
    /// <summary>
    /// The adapter's power state (Android's BluetoothAdapter.STATE_* values).
    /// </summary>
    public enum State
    {
        Off = 10,
        On = 12
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        private static readonly BluetoothAdapter defaultAdapter = new BluetoothAdapter();
        private static readonly List<BluetoothDevice> bonded = new List<BluetoothDevice>();

        private BluetoothAdapter()
        {
        }

        /// <summary>
        /// The device's adapter (this device has Bluetooth).
        /// </summary>
        public static BluetoothAdapter DefaultAdapter
        {
            get { return defaultAdapter; }
        }

        public bool IsEnabled
        {
            get { return true; }
        }

        public State State
        {
            get { return IsEnabled ? State.On : State.Off; }
        }

        /// <summary>
        /// The paired devices, in the order they were paired.
        /// </summary>
        public ICollection<BluetoothDevice> BondedDevices
        {
            get
            {
                lock (bonded)
                {
                    return bonded.ToList();
                }
            }
        }

        /// <summary>
        /// The device with the address: the paired one, or a device without a name.
        /// </summary>
        public BluetoothDevice GetRemoteDevice(string address)
        {
            lock (bonded)
            {
                return bonded.FirstOrDefault(d => d.Address == address) ?? new BluetoothDevice(address, null);
            }
        }

        /// <summary>
        /// For the device host: pairs a device (a device already paired takes the new name).
        /// </summary>
        public static BluetoothDevice AddBondedDevice(string address, string name)
        {
            lock (bonded)
            {
                var device = bonded.FirstOrDefault(d => d.Address == address);
                if (device == null)
                {
                    device = new BluetoothDevice(address, name);
                    bonded.Add(device);
                }
                device.Name = name;
                return device;
            }
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object, IParcelable
    {
        public const string ActionAclConnected = "android.bluetooth.device.action.ACL_CONNECTED";
        public const string ActionAclDisconnected = "android.bluetooth.device.action.ACL_DISCONNECTED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

        internal BluetoothDevice(string address, string name)
        {
            Address = address;
            Name = name;
        }

        /// <summary>
        /// The hardware address, e.g. "00:11:22:33:44:55".
        /// </summary>
        public string Address { get; private set; }

        public string Name { get; internal set; }

        public override string ToString()
        {
            return Address;
        }
    }
}
