/*
 * Sends a screen-view hit with the given name to the Google Analytics tracker for a fixed property
 * id.
 */
using Android.Content;
using Xamarin.GoogleAnalyticsV2.Tracking;

namespace Briveren.Client.Droid.Services
{
    public class AnalyticsService
    {
        public static void SendView(Context context, string name)
        {
            GoogleAnalytics.GetInstance(context).GetTracker("UA-XXXXXXXX-X").SendView(name);
        }
    }
}
