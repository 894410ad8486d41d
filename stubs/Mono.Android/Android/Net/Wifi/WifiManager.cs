// Stand-in for Android.Net.Wifi.WifiManager and WifiInfo (Mono.Android): the device is connected
// to a Wi-Fi network.

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        internal WifiManager()
        {
        }

        /// <summary>
        /// The current connection (network id 1: connected).
        /// </summary>
        public WifiInfo ConnectionInfo
        {
            get { return new WifiInfo(1); }
        }
    }

    public class WifiInfo : Java.Lang.Object
    {
        internal WifiInfo(int networkId)
        {
            NetworkId = networkId;
        }

        /// <summary>
        /// The configured network's id, -1 when not connected.
        /// </summary>
        public int NetworkId { get; private set; }
    }
}
