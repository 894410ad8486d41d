/*
 * Screen shown while a trip is being recorded, with action-bar tabs for the running view, the trip
 * details and the map. On resume it sends the user to NewTripActivity when the tracking status is
 * undefined. Otherwise it subscribes to tracker heartbeats, sharing responses, sync results and
 * fragment navigation events, and refreshes from the tracker's current trip. Each heartbeat
 * recaches the trip, updates its odometer end adjustment and re-evaluates the menu. Sharing either
 * reuses an existing share token or asks the repository service for one and finishes in the
 * response handler. Stopping a trip opens its detail screen or, without a trip id, the trip book.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briveren.Client.Data.Model;
using Briveren.Client.Droid.Fragments;
using Briveren.Client.Services;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Data.Tracking;
using Briveren.Web;

namespace Briveren.Client.Droid.Activities
{
    [Activity(Icon = "@drawable/ic_trip_in_progress", WindowSoftInputMode = SoftInput.StateAlwaysHidden, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.Keyboard | ConfigChanges.ScreenSize, LaunchMode = LaunchMode.SingleTop)]
    public class TripInProgressActivity : AuthorizedActivityBase
    {
        /// <summary>
        /// Static, so only one instance is subscribed to the static events at a time; HookEvents
        /// detaches the previous holder first.
        /// </summary>
        internal static TripInProgressActivity HookedInstance { get; set; }

        /// <summary>
        /// Serializes the detach-then-attach sequence in HookEvents with UnhookEvents across
        /// instances.
        /// </summary>
        private static object eventHookLock = new object();
                
        private IMenu activityMenu;
        private bool isTablet = false;

        private IMenuItem cancelTripSharingButton;
        private IMenuItem syncNowBarButton;
        private IMenuItem shareTripBarButton;

        private Guid TrackGroupId { get; set; }
        /// <summary>
        /// Cached from the tracker on each Refresh. It stays null until a refresh finds a current
        /// trip, which the menu and share code check for.
        /// </summary>
        private Data.Model.TrackGroup TrackGroup { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The label is set before base.OnCreate, which also applies the theme and may finish
            // the activity when there is no session.
            activityLabel = GetString(Resource.String.TripInProgress_title);
            base.OnCreate(savedInstanceState);

            // base.OnCreate has already started LoginActivity and finished this activity in that
            // case, so layout setup is skipped.
            if (!IsAuthorized)
                return;
            
            SetContentView(Resource.Layout.tripInProgress);
                                   
            ActionBar.NavigationMode = ActionBarNavigationMode.Tabs;
            AddTab("Running", 0, new TripInProgressFragment());
            AddTab("Detail", 0, new TripDetailFragment());
            AddTab("Map", 0, new TripMapFragment());
        }
        
        /// <summary>
        /// Each tab keeps a single fragment instance. Selecting a tab removes whatever fragment
        /// sits in the holder and adds this tab's fragment in the same transaction; unselecting
        /// removes that fragment again.
        /// </summary>
        private void AddTab(string tabText, int iconResourceId, Fragment view)
        {
            var tab = this.ActionBar.NewTab();
            tab.SetText(tabText);

            tab.TabSelected += delegate(object sender, ActionBar.TabEventArgs e) 
            {
                var fragment = FragmentManager.FindFragmentById(Resource.Id.tripInProgressFragmentHolder);
            
                if (fragment != null)
                {
                    e.FragmentTransaction.Remove(fragment);
                }

                e.FragmentTransaction.Add(Resource.Id.tripInProgressFragmentHolder, view);
            };
            
            tab.TabUnselected += delegate(object sender, ActionBar.TabEventArgs e) 
            {
                e.FragmentTransaction.Remove(view);
            };
            
            this.ActionBar.AddTab(tab);
        }
        /// <summary>
        /// Shared handler for the stop events of all three fragments. A non-empty id stops tracking
        /// on a background task with a manual reason and opens that trip's detail screen, with the
        /// id passed as a byte array. An empty id opens the trip book instead. ClearTop drops
        /// activities above an existing instance of the target, and this screen finishes either
        /// way.
        /// </summary>
        void TripInProgressFragment_OnStopTracking(Guid trackGroupId)
        {
            if (trackGroupId != Guid.Empty)
            {
                TaskHelper.StartNew(() => PrinerenServiceProxy.Stop(Briveren.Data.General.StartStopReason.Manual, null));

                var intent = new Intent(this, typeof(TripDetailActivity));
                intent.PutExtra("TrackGroupId", trackGroupId.ToByteArray());
                intent.AddFlags(ActivityFlags.ClearTop);
                this.StartActivity(intent);
                
                Finish();
            }
            else
            {
                var intent = new Intent(this, typeof(TripBookActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                this.StartActivity(intent);
                                
                Finish();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            if (!IsAuthorized)
                return;

            Services.AnalyticsService.SendView(this, "TripInProgress");

            ExceptionReporter.CheckForUnsentException();
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (!IsAuthorized)
                return;

            // An undefined tracking status means no trip is running, so the user is sent to start
            // a new one and no events are hooked.
            if (this.App.AppEnvironmentService.AppTrackingAndCommunicationStatus == AppTrackingAndCommunicationStatus.Undefined)
            {
                base.StartActivity(typeof(NewTripActivity));
                this.Finish();

                return;
            }

            // Hooked on every resume and unhooked in OnPause, matching the time the activity is in
            // the foreground.
            HookEvents();

            // Refresh dereferences the tracker's current trip and point, so it runs only when the
            // tracker and both of these are present.
            if (Briveren.Client.Services.Core.AppEnvironmentService.Instance.Tracker != null && Briveren.Client.Services.Core.AppEnvironmentService.Instance.Tracker.CurrentTrackGroup != null && Briveren.Client.Services.Core.AppEnvironmentService.Instance.Tracker.CurrentPoint != null)
            {                
                Refresh();
            }

            RefreshActivityMenu();
        }

        protected override void OnPause()
        {
            base.OnPause();
            UnhookEvents();
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        void Tracker_OnHeartBeat(Briveren.Client.Services.Core.Tracker sender, Briveren.Data.Tracking.TrackPoint point)
        {
            Refresh();
        }

        /// <summary>
        /// Called from resume and from each tracker heartbeat. It copies the current trip and its
        /// id from the tracker, writes the asset's current odometer into the trip's
        /// OdometerEndAdjustment when the trip has an asset, and then re-evaluates the menu.
        /// </summary>
        private void Refresh()
        {
            TrackGroupId = Briveren.Client.Services.Core.AppEnvironmentService.Instance.Tracker.CurrentTrackGroup.TrackGroupId;
            TrackGroup = Briveren.Client.Services.Core.AppEnvironmentService.Instance.Tracker.CurrentTrackGroup;
            var currentPoint = Briveren.Client.Services.Core.AppEnvironmentService.Instance.Tracker.CurrentPoint;

            if (this.App.AppEnvironmentService.Tracker.CurrentAsset != null)
            {
                long currentOdometerRaw = this.App.AppEnvironmentService.Tracker.GetCurrentAssetOdometer();
                double currentOdometer = currentOdometerRaw.ToLocalOdometerValue();
            }

            // AssetId is nullable; both null and 0 mean no asset, in which case the odometer
            // adjustment is left alone.
            if (TrackGroup.AssetId != null && TrackGroup.AssetId != 0)
            {
                TrackGroup.TrackGroupInfo.OdometerEndAdjustment = this.App.AppEnvironmentService.Tracker.GetCurrentAssetOdometer();
            }

            RefreshActivityMenu();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Sharing response from the repository. With a token, the share chooser opens at once. A
        /// null token means sharing stopped, so OnResume is re-run on the UI thread to refresh the
        /// state and menu, and a confirmation is shown.
        /// </summary>
        void BriverenRepositoryService_OnSharingRequestResponse(Guid trackGroupId, Guid? shareToken, Guid? lastShareByAccountId, int? lastShareOnSutc, Guid? lastUnshareByAccountId, int? lastUnshareOnSutc)
        {
            if (shareToken != null)
                this.ShareTripAction(trackGroupId, shareToken.Value);
            else
                this.RunOnUiThread(() => 
                {
                    this.OnResume();
                    Toast.MakeText(this, GetString(Resource.String.TripInProgress_confirmationTripStoppedSharing), ToastLength.Short).Show();
                });
        }

        void BriverenRepositoryService_OnSharingRequestResponseFailed(Guid trackGroupId)
        {
            RunOnUiThread(() => Toast.MakeText(this, GetString(Resource.String.Common_sharingFailed), ToastLength.Short).Show());
        }

        /// <summary>
        /// Builds a link from the trip id and the token, each in base64url form, and offers it as
        /// plain text through a chooser so the user picks the app to send it with.
        /// </summary>
        private void ShareTripAction(Guid trackGroupId, Guid shareToken)
        {
            string sharingLink = string.Format("https://app.tripshare.example/shared/{0}/{1}", 
                                               trackGroupId.ToBase64UrlString(),
                                               shareToken.ToBase64UrlString());

            Intent sharingIntent = new Intent(Android.Content.Intent.ActionSend);
            sharingIntent.SetType("text/plain");
            sharingIntent.PutExtra(Android.Content.Intent.ExtraText, sharingLink);

            StartActivity(Intent.CreateChooser(sharingIntent, GetString(Resource.String.TripInProgress_shareTrip)));
        }

        /// <summary>
        /// Does nothing until OnCreateOptionsMenu has stored the menu. The stop-sharing item is
        /// visible only while the cached trip has a share token. Without a session, or with an
        /// account client id of 0, sync is hidden and share is disabled. Changes are posted to the
        /// UI thread, since this also runs from event handlers, and are made only when the item is
        /// not already in that state.
        /// </summary>
        private void RefreshActivityMenu()
        {
            if (activityMenu != null)
            {
                if (TrackGroup?.TrackGroupInfo?.ShareToken != null)
                {
                    if (this.cancelTripSharingButton != null && !this.cancelTripSharingButton.IsVisible)
                        this.RunOnUiThread(() => cancelTripSharingButton.SetVisible(true));
                }
                else
                {
                    if (this.cancelTripSharingButton != null && this.cancelTripSharingButton.IsVisible)
                        this.RunOnUiThread(() => cancelTripSharingButton.SetVisible(false));
                }

                if (AppEnvironmentService.Instance?.CurrentSession == null || AppEnvironmentService.Instance.CurrentSession.AccounClientId == 0)
                {
                    if (this.syncNowBarButton != null && this.syncNowBarButton.IsVisible)
                        this.RunOnUiThread(() => syncNowBarButton.SetVisible(false));

                    if (this.shareTripBarButton != null && this.shareTripBarButton.IsVisible)
                        this.RunOnUiThread(() => shareTripBarButton.SetEnabled(false));
                }
            }
        }

        /// <summary>
        /// Stores the menu and its three items so RefreshActivityMenu can toggle them later, and
        /// applies their initial state right away.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            using (MenuInflater inflater = new MenuInflater(this))
            {
                inflater.Inflate(Resource.Menu.tripInProgress, menu);

                activityMenu = menu;
                cancelTripSharingButton = activityMenu.FindItem(Resource.Id.cancelTripSharingBarButton);
                syncNowBarButton = activityMenu.FindItem(Resource.Id.syncNowBarButton);
                shareTripBarButton = activityMenu.FindItem(Resource.Id.shareTripBarButton);

                RefreshActivityMenu();

                return true;
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.deleteTripInProgressBarButton:
                    return false;
                // Sharing needs a premium account and a cached trip with info. An existing token
                // is shared directly; otherwise a request is sent, a toast is shown meanwhile, and
                // the result arrives in the sharing response handlers.
                case Resource.Id.shareTripBarButton:
                    if (!BriverenRepositoryService.IsPremiumAccount)
                    {
                        // show toast
                        Toast.MakeText(this, GetString(Resource.String.AccountSettings_requirePremiumError), ToastLength.Long).Show();
                        return true;
                    }

                    string message = string.Empty;

                    if (TrackGroup == null || TrackGroup.TrackGroupInfo == null)
                        return true;

                    if (TrackGroup.TrackGroupInfo.ShareToken != null)
                        ShareTripAction(TrackGroup.TrackGroupId, TrackGroup.TrackGroupInfo.ShareToken.Value);
                    else
                    {
                        BriverenRepositoryService.ShareTrackGroupAsync(TrackGroup.TrackGroupId);
                        Toast.MakeText(this, GetString(Resource.String.TripInProgress_validatingShareStatus), ToastLength.Short).Show();
                    } 
                    
                    return true;
                case Resource.Id.cancelTripSharingBarButton:

                    // Stop-sharing is requested only when a token exists; the response handler
                    // then receives a null token and shows the confirmation.
                    if (TrackGroup != null)
                        if (TrackGroup.TrackGroupInfo.ShareToken != null)
                            BriverenRepositoryService.StopSharingTrackGroupAsync(TrackGroup.TrackGroupId);

                    return true;
                case Resource.Id.syncNowBarButton:
                    App.AppEnvironmentService.DoManualSync();
                    Toast.MakeText(this, GetString(Resource.String.Syncing_uploadStarted), ToastLength.Short).Show();               
                    return true;
                case Resource.Id.settingsMenuButton:
                    base.StartActivity(typeof(SettingsActivity));
                    return true;
            }
            
            // Items not handled here go to the base implementation.
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Subscribes this instance to static events on the tracker, the repository service, the
        /// communication manager and the fragments. Any previously hooked instance is unhooked
        /// first, so a second resumed instance cannot leave duplicate handlers, and each event
        /// reaches only the latest activity.
        /// </summary>
        public void HookEvents()
        {
            lock (eventHookLock)
            {
                if (HookedInstance != null)
                {
                    HookedInstance.UnhookEvents();
                    HookedInstance = null;
                }

                HookedInstance = this;

                Briveren.Client.Services.Core.Tracker.OnHeartBeat += Tracker_OnHeartBeat;
                BriverenRepositoryService.OnSharingRequestResponse += BriverenRepositoryService_OnSharingRequestResponse;
                BriverenRepositoryService.OnSharingRequestResponseFailed += BriverenRepositoryService_OnSharingRequestResponseFailed;
                Briveren.Client.Services.Communication.CommunicationManager.InSyncWithServer += CommunicationManager_InSyncWithServer;

                TripInProgressFragment.OnStopTracking += TripInProgressFragment_OnStopTracking;
                TripDetailFragment.OnStopTracking += TripInProgressFragment_OnStopTracking;
                TripMapFragment.OnStopTracking += TripInProgressFragment_OnStopTracking;

                TripDetailFragment.OnExpenseDetailNavigation += TripDetailFragment_OnExpenseDetailNavigation;
                TripDetailFragment.OnFuelUpDetailNavigation += ExpensesFragment_OnFuelUpDetailNavigation;
            }
        }

        /// <summary>
        /// Removes the same handlers HookEvents added; removing handlers that are not attached has
        /// no effect, so repeated calls are harmless.
        /// </summary>
        public void UnhookEvents()
        {
            lock (eventHookLock)
            {
                Briveren.Client.Services.Core.Tracker.OnHeartBeat -= Tracker_OnHeartBeat;
                BriverenRepositoryService.OnSharingRequestResponse -= BriverenRepositoryService_OnSharingRequestResponse;
                BriverenRepositoryService.OnSharingRequestResponseFailed -= BriverenRepositoryService_OnSharingRequestResponseFailed;
                Briveren.Client.Services.Communication.CommunicationManager.InSyncWithServer -= CommunicationManager_InSyncWithServer;

                TripInProgressFragment.OnStopTracking -= TripInProgressFragment_OnStopTracking;
                TripDetailFragment.OnStopTracking -= TripInProgressFragment_OnStopTracking;
                TripMapFragment.OnStopTracking -= TripInProgressFragment_OnStopTracking;

                TripDetailFragment.OnExpenseDetailNavigation -= TripDetailFragment_OnExpenseDetailNavigation;
                TripDetailFragment.OnFuelUpDetailNavigation -= ExpensesFragment_OnFuelUpDetailNavigation;
            }
        }

        /// <summary>
        /// After a sync the user started, accounts with free billing get a notice about premium
        /// services.
        /// </summary>
        void CommunicationManager_InSyncWithServer(bool userTriggered, DateTime time)
        {
            if (userTriggered && BriverenRepositoryService.CurrentBillingStatus == Briveren.Data.General.BillingStatus.Free)
            {
                this.RunOnUiThread(() => Toast.MakeText(this, this.GetString(Resource.String.Common_premiumServices), ToastLength.Long).Show());
            }
        }

        /// <summary>
        /// Opens the expense's detail screen, passing the id as a byte array under ExpenseId.
        /// </summary>
        void TripDetailFragment_OnExpenseDetailNavigation(Guid expenseId)
        {
            var intent = new Intent(this, typeof(ExpenseDetailActivity));
            intent.PutExtra("ExpenseId", expenseId.ToByteArray());

            this.StartActivity(intent);
        }

        /// <summary>
        /// Uses the same ExpenseId extra for fuel-ups but opens FuelUpDetailActivity.
        /// </summary>
        void ExpensesFragment_OnFuelUpDetailNavigation(Guid expenseId)
        {
            var intent = new Intent(this, typeof(FuelUpDetailActivity));
            intent.PutExtra("ExpenseId", expenseId.ToByteArray());

            this.StartActivity(intent);
        }
    }
}
