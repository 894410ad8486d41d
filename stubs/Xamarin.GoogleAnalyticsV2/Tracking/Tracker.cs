// Stand-in for Xamarin.GoogleAnalyticsV2.Tracking.Tracker (Xamarin.GoogleAnalyticsV2): a Google
// Analytics property's tracker; the hits are recorded in memory only.
using System.Collections.Generic;

namespace Xamarin.GoogleAnalyticsV2.Tracking
{
    public class Tracker : Java.Lang.Object
    {
        private readonly List<string> sentViews = new List<string>();

        internal Tracker(string trackingId)
        {
            TrackingId = trackingId;
        }

        public string TrackingId { get; private set; }

        /// <summary>
        /// The screen names sent with <see cref="SendView"/>, oldest first (a copy).
        /// </summary>
        public IList<string> SentViews
        {
            get
            {
                lock (sentViews)
                {
                    return sentViews.ToArray();
                }
            }
        }

        /// <summary>
        /// Records a screen view hit.
        /// </summary>
        public void SendView(string appScreen)
        {
            lock (sentViews)
            {
                sentViews.Add(appScreen);
            }
        }
    }
}
