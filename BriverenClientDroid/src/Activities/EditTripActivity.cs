/*
 * Shows one trip group for editing, then saves and closes from either the fragment's own save
 * action or the action-bar save item. The trip id arrives as bytes in the TrackGroupId extra and
 * is parsed in OnCreate. Each time the screen comes back to the foreground, OnResume loads that
 * track group from the repository and hands it to the embedded EditTripFragment. While resumed,
 * the activity listens for server-sync completion, using a static HookedInstance and a lock as the
 * dashboard does.
 */
using System;
using Android.App;
using Android.Views;
using Briveren.Client.Data.General;
using Briveren.Client.Data.Model;
using Briveren.Client.Droid.Fragments;
using Briveren.Client.Droid.Services;
using Android.Widget;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Data.General;
using Briveren.Client.Services.Communication;

namespace Briveren.Client.Droid.Activities
{
    [Activity]
    public class EditTripActivity : AuthorizedActivityBase
    {
        #region Private members

        /// <summary>
        /// Found in the inflated layout, so it is null until OnCreate has passed the authorization
        /// check and called SetContentView.
        /// </summary>
        internal EditTripFragment EditTripFragment { get; set; }

        // Other
        public Guid TrackGroupId { get; private set; } // private set; should be set in OnCreate when intent is parsed

        /// <summary>
        /// The edit screen currently subscribed to CommunicationManager.InSyncWithServer;
        /// HookEvents swaps it.
        /// </summary>
        internal static EditTripActivity HookedInstance { get; set; }
        private static object eventHookLock = new object();

        #endregion

        #region Activity event

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            activityLabel = GetString(Resource.String.TITLE_EDIT_TRIP);

            // Handled by base class 'AuthorizedActivityBase'. Its OnCreate method will launch activities!
            if (!IsAuthorized)
            {
                return;
            }

            // new Guid(byte[]) needs exactly 16 bytes and throws otherwise. A missing extra leaves
            // TrackGroupId unassigned.
            byte[] trackGroupIdBytes = Intent.GetByteArrayExtra("TrackGroupId");

            if (trackGroupIdBytes != null)
            {
                this.TrackGroupId = new Guid(trackGroupIdBytes);
            }

            SetContentView(Resource.Layout.EditTripActivity);

            EditTripFragment = (EditTripFragment)this.FragmentManager.FindFragmentById(Resource.Id.EditTripFragment);
            // Attached once here rather than in HookEvents, so this handler stays attached across
            // pause and resume.
            EditTripFragment.OnSaveTrip += EditTripFragment_OnSaveTrip;
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Handled by base class 'AuthorizedActivityBase'. Its OnCreate method will launch activities!
            if (!IsAuthorized)
            {
                return;
            }

            AnalyticsService.SendView(this, "EditTrip");

            ExceptionReporter.CheckForUnsentException();
        }

        /// <summary>
        /// Handle logic to manipulate the Activity's viewmodel / model and repository layers.
        /// UI events are handled in the OnCreate.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // Handled by base class 'AuthorizedActivityBase'. Its OnCreate method will launch activities!
            if (!IsAuthorized)
            {
                return;
            }

            // Get entities to display
            TrackGroup track = BriverenRepositoryService.GetTrackGroup(TrackGroupId, true, true);

            // Setup View Model
            EditTripFragment.InitializeFragment(track);
            
            HookEvents();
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

        #endregion

        #region Event handlers

        /// <summary>
        /// Same effect as the action-bar save item: the fragment writes the changes, then Finish
        /// closes the screen.
        /// </summary>
        private void EditTripFragment_OnSaveTrip()
        {
            EditTripFragment.SaveTripChanges();
            Finish();
        }

        #endregion

        #region Menu

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            using (MenuInflater inflater = new MenuInflater(this))
            {
                inflater.Inflate(Resource.Menu.edit_trip, menu);

                // The save icon is drawn from an icon-font glyph, tinted with the action-bar icon
                // color, instead of from a drawable.
                menu.FindItem(Resource.Id.editTrip_menu_save).SetIcon(ClientUtil.GetIconFromFont("\uE445", FontType.Icon, 32, 9f, Application.Context.Resources.GetColor(Resource.Color.actionBarIcon)));

                // Manual sync is offered only when a session exists and its client account id is
                // nonzero; otherwise the sync item is hidden.
                if (AppEnvironmentService.Instance.CurrentSession == null || AppEnvironmentService.Instance.CurrentSession.AccounClientId == 0 )
                {
                    menu.FindItem(Resource.Id.editTrip_menu_sync).SetVisible(false);
                }
            }

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.editTrip_menu_save:
                    EditTripFragment.SaveTripChanges();
                    Finish();
                    return true;

                case Resource.Id.editTrip_menu_sync:
                    // DoManualSync requests the sync and the toast only confirms the request. If
                    // billing has disabled syncing, the InSyncWithServer handler reports that
                    // later.
                    this.App.AppEnvironmentService.DoManualSync();
                    Toast.MakeText(this, GetString(Resource.String.syncInitiatedManually), ToastLength.Short).Show();
                    return true;

                case Resource.Id.editTrip_menu_settings:
                    StartActivity(typeof(SettingsActivity));
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        #endregion

        #region Eventhooker helpers

        /// <summary>
        /// Keeps a single subscribed edit screen: under the shared lock, a previously hooked
        /// instance is detached before this one attaches.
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

                CommunicationManager.InSyncWithServer += CommunicationManager_InSyncWithServer;
            }
        }

        public void UnhookEvents()
        {
            lock (eventHookLock)
            {
                CommunicationManager.InSyncWithServer -= CommunicationManager_InSyncWithServer;
            }
        }

        /// <summary>
        /// Shows a toast only for a user-started sync while billing is disabled, and posts it to
        /// the UI thread.
        /// </summary>
        void CommunicationManager_InSyncWithServer(bool userTriggered, System.DateTime time)
        {
            if (userTriggered && BriverenRepositoryService.CurrentBillingStatus == BillingStatus.Disabled)
            {
                RunOnUiThread(() => Toast.MakeText(this, GetString(Resource.String.syncIsDisbaled), ToastLength.Long).Show());
            }
        }

        #endregion
    }
}
