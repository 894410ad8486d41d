// Stand-in for Xamarin.GoogleAnalyticsV2.Tracking.CampaignTrackingReceiver (Xamarin.GoogleAnalyticsV2):
// the library's receiver of the store's install-referrer broadcast; there is no campaign tracking
// here, so it accepts the intent and does nothing.
using Android.Content;

namespace Xamarin.GoogleAnalyticsV2.Tracking
{
    public class CampaignTrackingReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
        }
    }
}
