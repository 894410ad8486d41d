// Stand-in for the Xamarin.Insights library (Xamarin.Insights): crash and usage reporting to Xamarin's
// service; there is no such service here, so initialising it does nothing.
using Android.Content;

namespace Xamarin
{
    public static class Insights
    {
        /// <summary>
        /// Starts crash reporting for the app; the stand-in accepts the call and does nothing.
        /// </summary>
        public static void Initialize(string apiKey, Context appContext, bool blockOnStartupCrashes)
        {
        }
    }
}
