/*
 * Hosts the app's home screen and turns its navigation requests into activity launches. The layout
 * is inflated only after the base class confirms a session. On each resume the instance subscribes
 * its handlers to the static DashboardFragment events and to
 * CommunicationManager.InSyncWithServer, and on pause it removes them, so taps go to the dashboard
 * that is in the foreground. Because the activity is single-task, later launches reach
 * OnNewIntent, which reads an integer navigateTo extra and forwards to the trip-in-progress or
 * trip-detail screen. The shared lock and static HookedInstance keep one dashboard attached at a
 * time.
 */
using System;
using Android.App;
using Briveren.Client.Droid.Fragments;
using Briveren.Client.Services.Services;
using Android.Widget;
using Android.Views;
using Briveren.Client.Droid.Services;
using Android.Graphics;
using Briveren.Client.Services.Core;
using Android.Content;
using Briveren.Client.Services.Communication;
using Briveren.Data.General;

namespace Briveren.Client.Droid.Activities
{
    /// <summary>
    /// SingleTask keeps one dashboard per task, so a repeat launch carrying a navigateTo extra
    /// arrives in OnNewIntent instead of creating a second instance. The intent filter lets a
    /// browsable link with the declared scheme and host open this screen.
    /// </summary>
    [Activity(ClearTaskOnLaunch = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTask)]
    [IntentFilter(new[] { "android.intent.action.VIEW" }, Categories = new[] {"android.intent.category.BROWSABLE"
                                                                             , "android.intent.category.DEFAULT"}
                            , DataScheme = "com.galrirex.www", DataHost = "close.tour")]
    public class DashboardActivity : AuthorizedActivityBase
    {
        #region Private members

        // Key of the integer extra read in OnNewIntent, where its value is cast to
        // NavigateFromMainTo. Senders must use the same key, as the start-trip shortcut does with
        // the literal string.
        public const string NavigateToExtraString = "navigateTo";

        // The dashboard whose handlers are currently attached to the static events; HookEvents
        // replaces it after detaching the previous one.
        internal static DashboardActivity HookedInstance { get; set; }
        // Static so that hooking and unhooking from different dashboard objects cannot interleave.
        private static object eventHookLock = new object();

        #endregion

        #region Activity event

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            // Do not set activity title to Obrotor for the dashboard activity as this will then be the name on the action bar icon and shortcut icon (if shortcut is generated automatically upon install)
            this.activityLabel = "GPS Tracker";

            base.OnCreate(savedInstanceState);

            // Handled by base class 'AuthorizedActivityBase'. Its OnCreate method will launch activities!
            if (!IsAuthorized)
            {
                return;
            }

            SetContentView(Resource.Layout.DashboardView);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Handled by base class 'AuthorizedActivityBase'. Its OnCreate method will launch activities!
            if (!IsAuthorized)
            {
                return;
            }

            // Analytics and the unsent-exception check run on every start, but only for a
            // signed-in user.
            AnalyticsService.SendView(this, "Dashboard");

            ExceptionReporter.CheckForUnsentException();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Handled by base class 'AuthorizedActivityBase'. Its OnCreate method will launch activities!
            if (!IsAuthorized)
            {
                return;
            }

            // Hooking here and unhooking in OnPause means only a resumed dashboard reacts to
            // fragment taps and sync notifications.
            HookEvents();
        }

        protected override void OnPause()
        {
            // Handlers are detached before the base pause runs, so a dashboard leaving the
            // foreground raises no navigation or toast.
            UnhookEvents();

            base.OnPause();
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        protected override void OnSaveInstanceState(Android.OS.Bundle outState)
        {
            base.OnSaveInstanceState(outState);
        }

        #endregion

        #region Dashboard fragment events

        // Picks the trip screen from the tracking state: Stopped opens NewTripActivity and Started
        // opens TripInProgressActivity. Any other status, such as WaitingForStartStopToComplete,
        // matches no case and the tap is ignored.
        private void DashboardFragment_OnNewTripNavigation()
        {
            switch (App.AppEnvironmentService.AppTrackingAndCommunicationStatus)
            {
                case AppTrackingAndCommunicationStatus.Stopped:
                    this.StartActivity(typeof(NewTripActivity));
                    return;

                case AppTrackingAndCommunicationStatus.Started:
                    this.StartActivity(typeof(TripInProgressActivity));
                    return;
            }
        }

        private void DashboardFragment_OnTripBookNavigation()
        {
            this.StartActivity(typeof(TripBookActivity));
        }

        private void DashboardFragment_OnExpensesNavigation()
        {
            this.StartActivity(typeof(ExpensesActivity));
        }

        private void DashboardFragment_OnAutoStartNavigation()
        {
            this.StartActivity(typeof(AutoStartActivity));
        }

        private void DashboardFragment_OnSettingsNavigation()
        {
            this.StartActivity(typeof(SettingsActivity));
        }

        private void DashboardFragment_OnSupportAndFeedback()
        {
            // ACTION_SEND with the message/rfc822 MIME type asks the system for mail apps, and the
            // recipient array and subject prefill the message.
            Intent emailIntent = new Intent(Intent.ActionSend);
            emailIntent.SetType("message/rfc822"); // MIME type
            emailIntent.PutExtra(Intent.ExtraEmail, new String[] { "support@helpdesk.example" });
            emailIntent.PutExtra(Intent.ExtraSubject, "Feedback");

            this.StartActivity(emailIntent);
        }

        private void DashboardFragment_OnReferFriendNavigation()
        {
            this.StartActivity(typeof(ReferFriendActivity));
        }

        private void DashboardFragment_OnInfoNavigation()
        {
            this.StartActivity(typeof(InfoActivity));
        }

        private void DashboardFragment_OnPlansNavigation()
        {
            // The store this build targets picks the purchase screen. Each of the two known stores
            // gets its own in-app purchase activity, and any other build gets the generic plans
            // list.
            if (Briveren.Client.Services.BuildInfo.Store == Briveren.Data.General.Store.SamsungAppStore)
            {
                this.StartActivity(typeof(SamsungInAppPurchaseActivity));
            }
            else if (Briveren.Client.Services.BuildInfo.Store == Briveren.Data.General.Store.GooglePlayStore)
            {
                this.StartActivity(typeof(GoogleInAppPurchaseActivity));
            }
            else
            {
                this.StartActivity(typeof(PlansActivity));
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // A missing extra defaults to Nowhere, so an intent without navigateTo leaves the
            // dashboard as it is.
            NavigateFromMainTo intentArg = (NavigateFromMainTo)intent.GetIntExtra(DashboardActivity.NavigateToExtraString, (int)NavigateFromMainTo.Nowhere);

            switch (intentArg)
            {
                case NavigateFromMainTo.TripInProgress:
                    // The request is dropped unless tracking is actually Started, for example when
                    // the trip ended before the intent arrived.
                    if (App.AppEnvironmentService.AppTrackingAndCommunicationStatus == AppTrackingAndCommunicationStatus.Started)
                    {
                        this.StartActivity(typeof(TripInProgressActivity));
                    }
                    break;

                case NavigateFromMainTo.TripDetail:
                    byte[] parameterTrackGroupIdBytes = intent.GetByteArrayExtra("TrackGroupId");

                    // A Guid is 16 bytes, so only an array of exactly that length is forwarded,
                    // and the same bytes go to TripDetailActivity under the same key.
                    if (parameterTrackGroupIdBytes != null && parameterTrackGroupIdBytes.Length == 16)
                    {
                        Intent activity = new Intent(this, typeof(TripDetailActivity));
                        activity.PutExtra("TrackGroupId", parameterTrackGroupIdBytes);
                        this.StartActivity(activity);
                    }
                    break;

                case NavigateFromMainTo.Nowhere:
                    // Do nothing
                    break;
            }
        }

        #endregion

        #region Eventhooker helpers

        // Makes this instance the sole subscriber. A previously hooked dashboard is unhooked
        // first, so a single tap does not launch a screen from two activities.
        public void HookEvents()
        {
            lock (eventHookLock)
            {
                if (HookedInstance != null)
                {
                    // UnhookEvents takes the same lock on the same thread. C# locks are reentrant,
                    // so this nested lock does not deadlock.
                    HookedInstance.UnhookEvents();
                    HookedInstance = null;
                }

                HookedInstance = this;

                DashboardFragment.OnNewTripNavigation += DashboardFragment_OnNewTripNavigation;
                DashboardFragment.OnTripBookNavigation += DashboardFragment_OnTripBookNavigation;
                DashboardFragment.OnExpensesNavigation += DashboardFragment_OnExpensesNavigation;
                DashboardFragment.OnAutoStartNavigation += DashboardFragment_OnAutoStartNavigation;
                DashboardFragment.OnSettingsNavigation += DashboardFragment_OnSettingsNavigation;
                DashboardFragment.OnSupportAndFeedback += DashboardFragment_OnSupportAndFeedback;
                DashboardFragment.OnInfoNavigation += DashboardFragment_OnInfoNavigation;
                DashboardFragment.OnPlansNavigation += DashboardFragment_OnPlansNavigation;

                CommunicationManager.InSyncWithServer += CommunicationManager_InSyncWithServer;
            }
        }

        // Removing a handler that is not subscribed has no effect, so repeated calls change
        // nothing. This method does not reset HookedInstance.
        public void UnhookEvents()
        {
            lock (eventHookLock)
            {
                DashboardFragment.OnNewTripNavigation -= DashboardFragment_OnNewTripNavigation;
                DashboardFragment.OnTripBookNavigation -= DashboardFragment_OnTripBookNavigation;
                DashboardFragment.OnExpensesNavigation -= DashboardFragment_OnExpensesNavigation;
                DashboardFragment.OnAutoStartNavigation -= DashboardFragment_OnAutoStartNavigation;
                DashboardFragment.OnSettingsNavigation -= DashboardFragment_OnSettingsNavigation;
                DashboardFragment.OnSupportAndFeedback -= DashboardFragment_OnSupportAndFeedback;
                DashboardFragment.OnInfoNavigation -= DashboardFragment_OnInfoNavigation;
                DashboardFragment.OnPlansNavigation -= DashboardFragment_OnPlansNavigation;

                CommunicationManager.InSyncWithServer -= CommunicationManager_InSyncWithServer;
            }
        }

        // Only a user-started sync while billing is disabled produces the toast; automatic syncs
        // stay silent. The toast goes through RunOnUiThread because the communication layer raises
        // this handler and a Toast must be shown from the UI thread.
        void CommunicationManager_InSyncWithServer(bool userTriggered, DateTime time)
        {
            if (userTriggered && BriverenRepositoryService.CurrentBillingStatus == BillingStatus.Disabled)
            {
                RunOnUiThread(() => Toast.MakeText(this, GetString(Resource.String.syncIsDisbaled), ToastLength.Long).Show());
            }
        }

        #endregion
    }
}
