/*
 * Displays a trip's positions on a map page inside a WebView. The page is an HTML template from
 * the app assets and is driven through javascript: URLs that call Init, AddPoint, AddPointToTail
 * and CloseTrip. Without a TrackGroupId argument the fragment follows the trip being recorded and
 * reacts to live tracker events; with one it shows that stored trip, fetched again on every
 * OnResume. Drawing has two steps: InitMap loads the template, then OnWebViewPageFinished builds
 * the point list in the background and calls Init with it. The isMapInitializing and
 * isMapInitialized flags, guarded by mapLock, stop loads from overlapping and make event handlers
 * drop points until the map exists. Events are hooked in OnResume and unhooked in OnPause, and
 * HookEvents first unhooks the instance held in a static property.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Briveren.Client.Data.Model;
using Briveren.Client.Droid.Activities;
using Briveren.Client.Droid.Services;
using Briveren.Client.Droid.Fragments;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Android.Graphics;
using Drawable = Android.Resource.Drawable;
using System.Text;
using System.Globalization;
using Android.Content.Res;
using Briveren.Client.Data;
using Briveren.Client.Data.General;
using Briveren.Data.General;
using Briveren.Data.Tracking;
using Briveren.Client.Services;

namespace Briveren.Client.Droid.Fragments
{
    public class TripMapFragment : global::Android.App.Fragment, IWebViewEventListener
    {
        #region Event Hook
        // Make sure we only have one holding instance
        static object eventHookLock = new object();
        /// <summary>
        /// Holds the instance whose handlers were last attached. When another fragment resumes,
        /// HookEvents detaches this one before attaching the new one.
        /// </summary>
        private static TripMapFragment HookedInstance { get; set; }

        public delegate void OnStopTrackingHandler(Guid trackGroupId);
        /// <summary>
        /// Static event raised when the stop action is pressed. Subscribers receive the displayed
        /// group's id, or Guid.Empty if no group is loaded.
        /// </summary>
        public static event OnStopTrackingHandler OnStopTracking;

        void HookEvents()
        {
            lock (eventHookLock)
            {
                // Detaching the previous holder under the same lock used for attaching stops two
                // fragments from ending up subscribed together.
                if (HookedInstance != null)
                {
                    HookedInstance.UnhookEvents();
                    HookedInstance = null;
                }
                HookedInstance = this;
                // Heartbeats are only used for a live trip. UnhookEvents checks the same
                // condition, and the id argument it depends on is only set in OnCreate, so attach
                // and detach stay paired.
                if (IsTripInProgress)
                    Tracker.OnHeartBeat += Tracker_OnHeartBeat;
                Tracker.OnPointAdded += Tracker_OnPointAdded;
                BriverenRepositoryService.OnTrackClosed += BriverenRepositoryService_OnTrackClosed;
                BriverenRepositoryService.OnNonGpsTrackGroupStartPositionSet += BriverenRepositoryService_OnNonGpsTrackGroupStartEndPositionSet;
                BriverenRepositoryService.OnNonGpsTrackGroupEndPositionSet += BriverenRepositoryService_OnNonGpsTrackGroupStartEndPositionSet;
                // An initialised live map is redrawn so points recorded while paused are shown;
                // otherwise reassigning the property runs its setter again, so the map is
                // initialised for a group that was already set.
                if (IsTripInProgress && isMapInitialized && isLoaded && TrackGroup != null)
                    InitMap();
                else
                    TrackGroup = TrackGroup;
            }
        }

        void UnhookEvents()
        {
            lock (eventHookLock)
            {
                if (IsTripInProgress)
                    Tracker.OnHeartBeat -= Tracker_OnHeartBeat;
                Tracker.OnPointAdded -= Tracker_OnPointAdded;
                BriverenRepositoryService.OnTrackClosed -= BriverenRepositoryService_OnTrackClosed;
                BriverenRepositoryService.OnNonGpsTrackGroupStartPositionSet -= BriverenRepositoryService_OnNonGpsTrackGroupStartEndPositionSet;
                BriverenRepositoryService.OnNonGpsTrackGroupEndPositionSet -= BriverenRepositoryService_OnNonGpsTrackGroupStartEndPositionSet;
            }
        }
        #endregion

        /// <summary>
        /// Read from the IsFullscreenMode argument. It decides which of the two fullscreen buttons
        /// is visible, whether the stop action is offered and whether the touch handler is
        /// attached.
        /// </summary>
        private bool IsFullscreenMode { get; set; }

        object mapLock = new object();
        WebView webView;
        BriverenWebViewClient webViewClient;
        TextView noGpsDataTextView;
        /// <summary>
        /// isLoaded is set once the view exists. isMapInitializing is true from the start of a
        /// template load until Init has been called. isMapInitialized becomes true after the first
        /// Init. isMapVisible records whether the web view or the no-data text is shown.
        /// </summary>
        bool isLoaded, isMapInitialized, isMapInitializing, isMapVisible;
        /// <summary>
        /// Id of the group the template was last loaded for. Incoming points are sent to the page
        /// only when they belong to this group.
        /// </summary>
        Guid trackGroupIdInitializedTo;
        Button fullscreenButton, exitFullscreenButton;

        Guid trackGroupIdArgument;
        private Guid TrackGroupIdArgument
        {
            get
            {
                return trackGroupIdArgument;
                
            }
            set
            {
                trackGroupIdArgument = value;
            }
        }

        private bool IsTripInProgress
        {
            get
            {
                // A missing id argument means live mode. A missing or unparsable argument leaves
                // Guid.Empty, so it also counts as live.
                return TrackGroupIdArgument == Guid.Empty;
            }
        }

        TrackGroup trackGroup;
        private TrackGroup TrackGroup
        {
            get
            {
                return trackGroup;
            }
            // Assigning a group reloads the map only after the view exists. A non-GPS group
            // reloads on every assignment. A GPS group reloads only when its id differs from the
            // loaded one and no map has been initialised yet. Example: reassigning the same GPS
            // group after Init does nothing.
            set
            {
                trackGroup = value;
                if (value != null && value.TrackOrigin != TrackOrigin.FromGps && isLoaded)
                {
                    InitMap();
                }
                else
                {
                    if (value != null && isLoaded)
                    {
                        if (trackGroupIdInitializedTo != value.TrackGroupId && !isMapInitialized)
                        {
                            InitMap();
                        }
                    }
                        
                }
                
            }
        }

        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Get trackGroupId argument, if any. Make sure argument actually exists
            var trackGroupIdString = System.Guid.Empty;
            // A stored trip's id arrives as a string argument. If TryParse fails, the Guid.Empty
            // default stays in place.
            if (this.Arguments != null && Arguments.GetString("TrackGroupId") != null && System.Guid.TryParse(this.Arguments.GetString("TrackGroupId"), out trackGroupIdString))
                TrackGroupIdArgument = trackGroupIdString;
            // Get full screen argument, if any
            if (this.Arguments != null)
                IsFullscreenMode = this.Arguments.GetBoolean("IsFullscreenMode", false);
            // The options menu with the stop action is only offered while recording and outside
            // fullscreen.
            if (this.IsTripInProgress && !IsFullscreenMode)
                this.SetHasOptionsMenu(true);
        }
        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var r = inflater.Inflate(Resource.Layout.TripMapFragment, container, false);
            noGpsDataTextView = r.FindViewById<TextView>(Resource.Id.noGpsDataTextView);
            // The web view is created in code and added to the layout's container. JavaScript must
            // be enabled because all drawing goes through javascript: URLs.
            webView = new WebView(Activity);
            var mapContainer = r.FindViewById<FrameLayout>(Resource.Id.mapContainer);
            webView.Settings.JavaScriptEnabled = true;
            webViewClient = new BriverenWebViewClient(this);
            webView.SetWebViewClient(webViewClient);
            webView.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
            mapContainer.AddView(webView);
            fullscreenButton = r.FindViewById<Button>(Resource.Id.fullscreenButton);
            fullscreenButton.Click += fullscreenButton_Click;
            exitFullscreenButton = r.FindViewById<Button>(Resource.Id.exitFullscreenButton);
            exitFullscreenButton.Click += exitFullscreenButton_Click;
            using (Typeface faTf = Android.Graphics.Typeface.CreateFromAsset(Activity.Assets, "fonts/FontAwesome.otf"))
            {
                fullscreenButton.Typeface = faTf;
                exitFullscreenButton.Typeface = faTf;
            }
            // isLoaded must be true before this InitMap and before later TrackGroup assignments,
            // which skip drawing until the view exists. On a first creation TrackGroup is still
            // null, so this call only clears its own flag.
            isLoaded = true;
            InitMap();
            return r;
        }
        public override void OnResume()
        {
            // For a live trip, hooking may itself reload the map. A stored trip is fetched again
            // here instead, and the TrackGroup setter decides whether to reload.
            HookEvents();
            base.OnResume();
            if (!IsTripInProgress)
                TrackGroup = Briveren.Client.Services.Services.BriverenRepositoryService.GetTrackGroup(TrackGroupIdArgument, true, true);
            if (IsFullscreenMode)
            {
                fullscreenButton.Visibility = ViewStates.Gone;
                exitFullscreenButton.Visibility = ViewStates.Visible;
            }
            else
            {
                fullscreenButton.Visibility = ViewStates.Visible;
                exitFullscreenButton.Visibility = ViewStates.Gone;
            }

            // The touch handler is attached only outside fullscreen, and OnPause detaches it under
            // the same condition.
            if (!IsFullscreenMode)
                webView.Touch += webView_Touch;
        }
        public override void OnPause()
        {
            UnhookEvents();
            if (!IsFullscreenMode)
                webView.Touch -= webView_Touch;
            base.OnPause();
        }
        /// <summary>
        /// Takes the web view out of its container before disposing it, its client and its layout
        /// parameters. It then releases the remaining views and forces a garbage collection.
        /// </summary>
        public override void OnDestroy()
        {
            WebView currWebView = webView;
            if (currWebView != null && currWebView.Parent != null)
                ((FrameLayout)currWebView.Parent).RemoveAllViews();
            if (webViewClient != null)
            {
                webViewClient.Dispose();
                webViewClient = null;
            }
            if (currWebView != null)
            {
                currWebView.LayoutParameters.Dispose();
                currWebView.SetWebViewClient(null);
                currWebView.Dispose();
                webView = null;
            }
            if (exitFullscreenButton != null)
            {
                exitFullscreenButton.Dispose();
                exitFullscreenButton = null;
            }
            if (noGpsDataTextView != null)
            {
                noGpsDataTextView.Dispose();
                noGpsDataTextView = null;
            }
            global::System.GC.Collect();
            base.OnDestroy();
        }

        #region Methods

        #region Map drawing related

        void fullscreenButton_Click(object sender, EventArgs e)
        {
            // Nothing is shown fullscreen until a group is loaded. The id is passed as a
            // byte-array extra under TrackGroupId.
            if (Activity == null || TrackGroup == null)
                return;
            Intent intent = new Intent(Activity, typeof(MapActivity));
            intent.PutExtra("TrackGroupId", TrackGroup.TrackGroupId.ToByteArray());
            Activity.StartActivity(intent);
        }
        void exitFullscreenButton_Click(object sender, EventArgs e)
        {
            // The exit button is only visible in fullscreen mode, where it closes the hosting
            // activity.
            Activity.Finish();
        }
        void BriverenRepositoryService_OnNonGpsTrackGroupStartEndPositionSet(Guid trackGroupId)
        {
            // Only the displayed group is redrawn; position changes for other groups are ignored.
            if (trackGroup != null && trackGroup.TrackGroupId == trackGroupId)
                InitMap();
        }

        void webView_Touch(object sender, View.TouchEventArgs e)
        {
        }

        public void OnWebViewReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }

        /// <summary>
        /// Loads the map template. The points are filled in once the page has finished loading.
        /// </summary>
        void InitMap()
        {
            // The check and the set happen under the lock, so a second caller returns at once
            // while a load is in progress. The flag is cleared once Init has run, or when there is
            // no group to draw.
            lock (mapLock)
            {
                if (isMapInitializing)
                    return;
                isMapInitializing = true;
            }
            // TaskHelper runs the rest off the calling thread. The page load itself is posted to
            // the UI thread, as WebView calls must run there.
            TaskHelper.StartNew(() =>
            {
                lock (mapLock)
                {
                    // Make sure we are ready to draw the map
                    if (TrackGroup == null)
                    {
                        isMapInitializing = false;
                        return;
                    }
                    // Recorded here so the TrackGroup setter and the point handlers can compare
                    // later groups against the one being drawn.
                    trackGroupIdInitializedTo = TrackGroup.TrackGroupId;
                    if (Activity != null)
                        Activity.RunOnUiThread(() =>
                        {
                            var wv = webView;
                            if (wv != null)
                            {
                                    wv.LoadUrl("file:///android_asset/TripMapTemplate.htm");
                            }
                        });
                    // Shows the no-data text instead of the web view when the group has no track
                    // with a valid position yet.
                    RefreshWebBrowserVisibility();
                }
            });
        }
        /// <summary>
        /// Finished loading the page in OnWebViewClientPageFinished. We can initialize the map now
        /// </summary>
        public void OnWebViewPageFinished(WebView view, string url)
        {
            // Load the points in a background thread
            // When they are ready, load the whole thing
            TaskHelper.StartNew(() =>
            {
                if (TrackGroup == null)
                    return;

                lock (mapLock)
                {

                    // Building the point list can read every track's points from the repository.
                    // It runs on the background task and holds mapLock, which keeps the point
                    // handlers waiting until the list is done.
                    string pointsString = GetTrackGroupPoints();

                    if (Activity == null)
                        return;

                    Activity.RunOnUiThread(() =>
                    {
                        try
                        {
                            // Example: two points and an open trip produce
                            // javascript:Init([[52.1,4.3],[52.2,4.4]],false). The closed flag is
                            // lower-cased so it reads as a JavaScript boolean.
                            view.LoadUrl(string.Format(@"javascript:Init({0},{1})", pointsString, TrackGroup.IsClosed.ToString().ToLower()));
                        }
                        catch { }
                        // The flags are set even if the call throws, so later events treat the map
                        // as ready.
                        isMapInitialized = true;
                        isMapInitializing = false;
                        RefreshWebBrowserVisibility();
                    });
                }
            });
        }
        /// <summary>
        /// Joins the points of all tracks, in order, into one array of [latitude,longitude] pairs.
        /// Points without a position and tracks without points are skipped. An empty or missing
        /// group gives [].
        /// </summary>
        string GetTrackGroupPoints()
        {
            if (TrackGroup == null || TrackGroup.TrackCount == 0)
                return "[]";
            StringBuilder sb = new StringBuilder("[", 256 * 1024);
            bool firstItem = true;
            foreach (var track in TrackGroup.Tracks)
            {
                TrackPointsDataSet tpds = BriverenRepositoryService.GetTrackPoints(track.TrackId);
                if (tpds != null && tpds.TrackPointsList != null && tpds.TrackPointsList.Count > 0)
                {
                    foreach (var point in tpds.TrackPointsList.Where(p => p.Position != null))
                    {
                        if (firstItem)
                            firstItem = false;
                        else
                            sb.Append(",");

                        sb.Append("[");
                        // Invariant culture keeps the decimal separator a dot, so a comma-decimal
                        // locale cannot produce 52,1 and break the array.
                        sb.Append(point.Position.Latitude.ToString(CultureInfo.InvariantCulture));
                        sb.Append(",");
                        sb.Append(point.Position.Longitude.ToString(CultureInfo.InvariantCulture));
                        sb.Append("]");
                    }
                }
            }
            sb.Append("]");
            return sb.ToString();
        }
        /// <summary>
        /// Attached only for a live trip. The event is ignored while a load runs or when it belongs
        /// to another group. If there is no group yet, or the map is hidden while the tracker's
        /// group now has a valid position, that group is adopted and drawn from scratch. Otherwise
        /// the point goes to AddPointToTail only if the map is initialised for that same group and
        /// the point has a position.
        /// </summary>
        void Tracker_OnHeartBeat(Tracker sender, TrackPoint point)
        {
            lock (mapLock)
            {
                if (isMapInitializing)
                    return;
                //If we are listening to a particular trackGroupId and this isn't it, stop
                if (TrackGroup != null && TrackGroup.TrackGroupId != sender.CurrentTrackGroup.TrackGroupId)
                    return;
                //If we are showing data of a finished trip, check if it intersects with the new heartbeat and reload data if needed. Just return in any other case.
                if (TrackGroup == null || (!isMapVisible && sender.CurrentTrackGroup.FirstTrackWithValidPosition != null))
                {
                    // The assignment may already start a load through the setter. mapLock is
                    // re-entrant on this thread, and the explicit InitMap then returns early
                    // because isMapInitializing is set.
                    TrackGroup = sender.CurrentTrackGroup;
                    this.InitMap();
                    return;
                }
                if (!(isMapInitialized && sender.CurrentTrackGroup != null && trackGroupIdInitializedTo == sender.CurrentTrackGroup.TrackGroupId && point.Position != null))
                    return;

                RefreshWebBrowserVisibility();
                string pointString = string.Format("[{0},{1}]", point.Position.Latitude.ToString(CultureInfo.InvariantCulture), point.Position.Longitude.ToString(CultureInfo.InvariantCulture));
                Activity.RunOnUiThread(() =>
                {
                    try
                    {
                        var wv = webView;
                        if (wv == null)
                            return;
                        wv.LoadUrl(string.Format(@"javascript:AddPointToTail({0})", pointString));
                    }
                    catch { }
                });
            }
        }

        /// <summary>
        /// Uses the same checks and reload rule as the heartbeat handler, but is attached in both
        /// modes and calls AddPoint instead of AddPointToTail.
        /// </summary>
        void Tracker_OnPointAdded(Tracker sender, TrackPoint point)
        {
            lock (mapLock)
            {
                if (isMapInitializing)
                    return;
                //If we are listening to a particular trackGroupId and this isn't it, stop
                if (TrackGroup != null && TrackGroup.TrackGroupId != sender.CurrentTrackGroup.TrackGroupId)
                    return;
                //If we are showing data of a finished trip, check if it intersects with the new heartbeat and reload data if needed. Just return in any other case.
                if (TrackGroup == null || (!isMapVisible && sender.CurrentTrackGroup.FirstTrackWithValidPosition != null))
                {
                    TrackGroup = sender.CurrentTrackGroup;
                    this.InitMap();
                    return;
                }
                if (!(isMapInitialized && sender.CurrentTrackGroup != null && trackGroupIdInitializedTo == sender.CurrentTrackGroup.TrackGroupId && point.Position != null))
                    return;

                RefreshWebBrowserVisibility();
                string pointString = string.Format("[{0},{1}]", point.Position.Latitude.ToString(CultureInfo.InvariantCulture), point.Position.Longitude.ToString(CultureInfo.InvariantCulture));
                Activity.RunOnUiThread(() =>
                {
                    // Let the sync I/O finish, then update the point       
                    if (isMapInitializing)
                        return;
                    try
                    {
                        var wv = webView;
                        if (wv == null)
                            return;
                        wv.LoadUrl(string.Format(@"javascript:AddPoint({0})", pointString));
                    }
                    catch { }
                });
            }
        }

        void BriverenRepositoryService_OnTrackClosed(Guid trackGroupId, Int32 trackId)
        {
            // CloseTrip is sent only when the group currently drawn is closed by the stop button.
            // Closes for other groups or with other cut reasons leave the map unchanged.
            if (isMapInitializing)
                return;
            //If we are showing data of the finished trip which we are currently loaded, changed its color to "local"
            if (trackGroupId == trackGroupIdInitializedTo && isMapInitialized)
            {
                var tg = BriverenRepositoryService.GetTrackGroup(trackGroupId, false, false);
                if (tg.IsClosed && tg.LastTrack.EndCutReason == CutReason.StopTrackingButtonPressed)
                {
                    lock (mapLock)
                    {
                        this.RefreshWebBrowserVisibility();
                        Activity.RunOnUiThread(() =>
                        {
                            try
                            {
                                var wv = webView;
                                if (wv == null)
                                    return;
                                wv.LoadUrl(@"javascript:CloseTrip()");
                            }
                            catch { }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Posted to the UI thread so it can be called from background tasks and event handlers.
        /// Visibility is only written when it actually changes. isMapVisible is updated for the
        /// handlers that decide on reloads.
        /// </summary>
        void RefreshWebBrowserVisibility()
        {
            var activity = Activity;
            if (activity != null)
                activity.RunOnUiThread(() =>
                {
                    var wv = webView;
                    if (wv == null)
                        return;
                    if (TrackGroup == null || TrackGroup.FirstTrackWithValidPosition == null)
                    {
                        if (noGpsDataTextView.Visibility != ViewStates.Visible)
                            noGpsDataTextView.Visibility = ViewStates.Visible;
                        if (wv.Visibility != ViewStates.Gone)
                            wv.Visibility = ViewStates.Gone;
                        isMapVisible = false;
                        return;
                    }
                    //Has valid GPS points
                    if (noGpsDataTextView.Visibility != ViewStates.Gone)
                        noGpsDataTextView.Visibility = ViewStates.Gone;
                    if (wv.Visibility != ViewStates.Visible)
                        wv.Visibility = ViewStates.Visible;
                    isMapVisible = true;
                });
        }
        #endregion

        #region Events
        void StopTracking()
        {
            var tg = TrackGroup;
            // Copying the event to a local stops a concurrent unsubscribe from making it null
            // between the check and the call.
            var onStopTracking = OnStopTracking;
            if (onStopTracking != null)
            {
                if (tg != null)
                    onStopTracking(tg.TrackGroupId);
                else
                    onStopTracking(Guid.Empty);
            }
        }
        #endregion
        #endregion

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater menuInflater)
        {
            menuInflater.Inflate(Briveren.Client.Droid.Resource.Menu.TripMapFragment, menu);
            var stopButton = menu.FindItem(Briveren.Client.Droid.Resource.Id.stopTrackingActionItem);
            // The stop icon is drawn from a font glyph in the light background colour.
            stopButton.SetIcon(ClientUtil.GetIconFromFont("\ue176", FontType.Awesome, 44, 3, Resources.GetColor(Resource.Color.SuperLightBackgroundColor)));
            base.OnCreateOptionsMenu(menu, menuInflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.stopTrackingActionItem:
                    {
                        // Returning true marks the stop item as handled. Any other item goes to
                        // the base class.
                        StopTracking();
                        return true;
                    }
                default:
                    {
                        break;
                    }
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
