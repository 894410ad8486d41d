// Stand-in for Android.Net.Wifi.WifiManager, WifiInfo and ScanResult (Mono.Android): the device is
// connected to a Wi-Fi network and sees that one access point.
using System.Collections.Generic;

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

        /// <summary>
        /// The access points of the last scan: the one the device is on.
        /// </summary>
        public IList<ScanResult> ScanResults
        {
            get { return new List<ScanResult> { new ScanResult() }; }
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

    public class ScanResult : Java.Lang.Object
    {
        internal ScanResult()
        {
        }
    }
}
