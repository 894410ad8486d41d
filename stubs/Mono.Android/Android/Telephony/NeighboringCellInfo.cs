// Stand-in for Android.Telephony.NeighboringCellInfo (Mono.Android): a neighbouring cell whose
// signal strength is unknown, as on Android for a cell info made without values.
namespace Android.Telephony
{
    public class NeighboringCellInfo : Java.Lang.Object
    {
        /// <summary>
        /// Android's UNKNOWN_RSSI.
        /// </summary>
        private const int UnknownRssi = 99;

        public NeighboringCellInfo()
        {
            Rssi = UnknownRssi;
        }

        public int Rssi { get; private set; }
    }
}
