// Stand-in for Android.Net.ConnectivityManager and NetworkInfo (Mono.Android): the active network
// is the Wi-Fi connection that the Wi-Fi stand-in reports.
namespace Android.Net
{
    public class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager()
        {
        }

        /// <summary>
        /// The network that carries traffic: a connected one.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo
        {
            get { return new NetworkInfo(); }
        }
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo()
        {
        }

        public bool IsConnected
        {
            get { return true; }
        }
    }
}
