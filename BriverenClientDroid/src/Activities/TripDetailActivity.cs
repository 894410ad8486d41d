/*
 * Shows one recorded trip as two action-bar tabs, Detail and Map. The trip group id arrives as a
 * 16-byte extra and each tab's fragment receives it as a string argument. Selecting a tab swaps
 * that tab's fragment into the single holder in the layout. While resumed, the activity listens to
 * static TripDetailFragment events and opens expense or fuel-up detail screens. The edit menu item
 * passes the same id on as bytes.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Briveren.Client.Droid.Fragments;

namespace Briveren.Client.Droid.Activities
{
    /// <summary>
    /// A recorded trip: its detail and its map as two tabs, for the trip group passed in the
    /// "TrackGroupId" extra (16 bytes); the edit action opens the trip's edit screen.
    /// </summary>
    [Activity]
    public class TripDetailActivity : AuthorizedActivityBase
    {
        /// <summary>
        /// Keeps its default value when the extra is missing or has the wrong length, and that
        /// default is then passed to both fragments and to the edit screen.
        /// </summary>
        private Guid trackGroupId;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When IsAuthorized is false, it returns before the layout and tabs are set up.
            if (!IsAuthorized)
                return;

            byte[] trackGroupIdBytes = Intent.GetByteArrayExtra("TrackGroupId");
            // The length check is needed because the Guid byte-array constructor throws for null
            // or for any array that is not exactly 16 bytes.
            if (trackGroupIdBytes != null && trackGroupIdBytes.Length == 16)
            {
                trackGroupId = new Guid(trackGroupIdBytes);
            }

            // The layout and trackGroupId must be ready before the tabs are added. Adding the
            // first tab in tab mode selects it at once, so its TabSelected handler immediately
            // adds a fragment to tripDetailFragmentHolder.
            SetContentView(Resource.Layout.TripDetailActivity);

            ActionBar.NavigationMode = ActionBarNavigationMode.Tabs;
            AddTab("Detail", new TripDetailFragment());
            AddTab("Map", new TripMapFragment());
        }

        /// <summary>
        /// Each tab keeps its fragment, which gets the trip group id as its argument.
        /// </summary>
        private void AddTab(string tabText, Fragment view)
        {
            var arguments = new Bundle();
            // Fragments get the id as a string, while intents to other activities carry it as a
            // byte array.
            arguments.PutString("TrackGroupId", trackGroupId.ToString());
            view.Arguments = arguments;

            var tab = this.ActionBar.NewTab();
            tab.SetText(tabText);

            // The handler reuses the same fragment instance on every selection. It first removes
            // whatever fragment occupies the holder, so two fragments never stack there.
            tab.TabSelected += delegate (object sender, ActionBar.TabEventArgs e)
            {
                var fragment = FragmentManager.FindFragmentById(Resource.Id.tripDetailFragmentHolder);

                if (fragment != null)
                {
                    e.FragmentTransaction.Remove(fragment);
                }

                e.FragmentTransaction.Add(Resource.Id.tripDetailFragmentHolder, view);
            };

            tab.TabUnselected += delegate (object sender, ActionBar.TabEventArgs e)
            {
                e.FragmentTransaction.Remove(view);
            };

            this.ActionBar.AddTab(tab);
        }

        protected override void OnStart()
        {
            base.OnStart();

            if (!IsAuthorized)
                return;

            // Only authorized views are reported, which matches the early return in OnCreate.
            Services.AnalyticsService.SendView(this, "TripDetail");
        }

        protected override void OnResume()
        {
            base.OnResume();

            // These events are static, so subscribing only between OnResume and OnPause stops a
            // paused or destroyed activity from still being referenced and from starting screens.
            TripDetailFragment.OnExpenseDetailNavigation += TripDetailFragment_OnExpenseDetailNavigation;
            TripDetailFragment.OnFuelUpDetailNavigation += TripDetailFragment_OnFuelUpDetailNavigation;
        }

        protected override void OnPause()
        {
            TripDetailFragment.OnExpenseDetailNavigation -= TripDetailFragment_OnExpenseDetailNavigation;
            TripDetailFragment.OnFuelUpDetailNavigation -= TripDetailFragment_OnFuelUpDetailNavigation;

            base.OnPause();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.TripDetailMenu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.EditTripBarButton)
            {
                var intent = new Intent(this, typeof(EditTripActivity));
                // Sends the id in the same 16-byte form that OnCreate reads.
                intent.PutExtra("TrackGroupId", trackGroupId.ToByteArray());
                StartActivity(intent);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void TripDetailFragment_OnExpenseDetailNavigation(Guid expenseId)
        {
            var intent = new Intent(this, typeof(ExpenseDetailActivity));
            intent.PutExtra("ExpenseId", expenseId.ToByteArray());
            StartActivity(intent);
        }

        private void TripDetailFragment_OnFuelUpDetailNavigation(Guid expenseId)
        {
            var intent = new Intent(this, typeof(FuelUpDetailActivity));
            // The fuel-up screen is also given its id under the "ExpenseId" key.
            intent.PutExtra("ExpenseId", expenseId.ToByteArray());
            StartActivity(intent);
        }
    }
}
