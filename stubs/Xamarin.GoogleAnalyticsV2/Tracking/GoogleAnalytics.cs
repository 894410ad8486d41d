// Stand-in for Xamarin.GoogleAnalyticsV2.Tracking.GoogleAnalytics (Xamarin.GoogleAnalyticsV2): the
// Google Analytics v2 entry point; nothing is sent anywhere.
using System.Collections.Generic;
using Android.Content;

namespace Xamarin.GoogleAnalyticsV2.Tracking
{
    public class GoogleAnalytics : Java.Lang.Object
    {
        private static readonly object instanceLock = new object();
        private static GoogleAnalytics instance;

        private readonly Dictionary<string, Tracker> trackers = new Dictionary<string, Tracker>();

        private GoogleAnalytics()
        {
        }

        /// <summary>
        /// The one instance of the process, as in the library.
        /// </summary>
        public static GoogleAnalytics GetInstance(Context context)
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new GoogleAnalytics();
                }
                return instance;
            }
        }

        /// <summary>
        /// The tracker for a property id; the same id gives the same tracker.
        /// </summary>
        public Tracker GetTracker(string trackingId)
        {
            lock (trackers)
            {
                Tracker tracker;
                if (!trackers.TryGetValue(trackingId ?? string.Empty, out tracker))
                {
                    tracker = new Tracker();
                    trackers.Add(trackingId ?? string.Empty, tracker);
                }
                return tracker;
            }
        }
    }
}
