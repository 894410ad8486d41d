// Stand-in for Xamarin.GoogleAnalyticsV2.Tracking.Tracker (Xamarin.GoogleAnalyticsV2): a Google
// Analytics property's tracker; it accepts the hits and sends nothing.
namespace Xamarin.GoogleAnalyticsV2.Tracking
{
    public class Tracker : Java.Lang.Object
    {
        internal Tracker()
        {
        }

        /// <summary>
        /// Accepts a screen view hit.
        /// </summary>
        public void SendView(string appScreen)
        {
        }
    }
}
