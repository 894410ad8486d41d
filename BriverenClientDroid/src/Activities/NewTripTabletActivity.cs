/*
 * Tablet layout for preparing a trip. OnCreate places a NewTripFragment in the left container and
 * a TripDetailFragment in the right one, each through its own committed transaction. The action
 * bar's start item begins tracking on a background task and then opens the trip-in-progress
 * screen. NoHistory keeps this screen off the back stack once the user leaves it.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Briveren.Client.Droid.Fragments;

namespace Briveren.Client.Droid.Activities
{
    [Activity(Label = "New trip", Icon = "@drawable/ic_new_trip", WindowSoftInputMode = SoftInput.StateAlwaysHidden, LaunchMode = Android.Content.PM.LaunchMode.SingleTask, NoHistory = true)]
    public class NewTripTabletActivity : AuthorizedActivityBase
    {
        #region Activity event

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Handled by base class 'AuthorizedActivityBase'. Its OnCreate method will launch activities!
            if (!IsAuthorized)
            {
                return;
            }

            SetContentView(Resource.Layout.NewTripView);

            var newTripFragment = new NewTripFragment();
            // Commit only schedules the transaction; the fragment attaches when the framework runs
            // it, not when this block exits.
            using (var t = this.FragmentManager.BeginTransaction())
            {
                t.Add(Resource.Id.fragmentContainerLeft, newTripFragment);
                t.Commit();
            }

            var tripDetailFragment = new TripDetailFragment();
            using (var t = this.FragmentManager.BeginTransaction())
            {
                t.Add(Resource.Id.fragmentContainerRight_new, tripDetailFragment);
                t.Commit();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Handled by base class 'AuthorizedActivityBase'. Its OnCreate method will launch activities!
            if (!IsAuthorized)
            {
                return;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Handled by base class 'AuthorizedActivityBase'. Its OnCreate method will launch activities!
            if (!IsAuthorized)
            {
                return;
            }
        }

        #endregion

        #region Menu handling

        /// <summary>
        /// Inflates the new-trip menu, which supplies the start and settings items handled below.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            using (MenuInflater inflater = new MenuInflater(this))
            {
                inflater.Inflate(Resource.Menu.new_trip, menu);
            }

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // new trip
                case Resource.Id.newtrip_menu_starttrip:
                    // Start is called on a background task, and the trip-in-progress screen opens
                    // only after Start returns, so it never opens before tracking was requested.
                    Briveren.Client.Services.TaskHelper.StartNew(() =>
                            {
                                PrinerenServiceProxy.Start(Briveren.Data.General.StartStopReason.UserInitiated);
                                this.StartActivity(typeof(TripInProgressActivity));
                            });                                    
                    return true;

                // Settings
                case Resource.Id.newtrip_menu_settings:
                    this.StartActivity(typeof(SettingsActivity));
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        #endregion
    }
}
