/*
 * Hosts the vehicle-service editor fragment for one expense. OnCreate passes the expense id from
 * the intent to the fragment declared in the layout. While resumed, the activity listens to the
 * fragment's static back-navigation event and closes when it fires.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Briveren.Client.Droid.Fragments;

namespace Briveren.Client.Droid.Activities
{
    [Activity(WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    public class VehicleServiceEditActivity : AuthorizedActivityBase
    {
        private Guid expenseId;

        #region Activity events

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

             activityLabel = GetString(Resource.String.activityEditVehicleService);
            SetContentView(Resource.Layout.VehicleServiceEdit);

            // Get the expenseId parameter
            byte[] bExpenseId = Intent.GetByteArrayExtra("ExpenseId");
            // A present array must be 16 bytes for the Guid constructor; without the extra,
            // expenseId stays unassigned when it is handed to the fragment.
            if (bExpenseId != null)
            {
                this.expenseId = new Guid(bExpenseId);
            }

            // The fragment exists only after SetContentView inflates the layout, so this lookup
            // must follow it.
            VehicleServiceEditFragment fragment = (VehicleServiceEditFragment)FragmentManager.FindFragmentById(Resource.Id.vehicleServiceEditFragment);
            fragment.ExpenseId = expenseId;
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The event is static, so subscribing only while resumed keeps a paused instance from
            // closing on another screen's back action.
            VehicleServiceEditFragment.OnVehicleServiceDetailNavigation += VehicleServiceEditFragment_OnVehicleServiceDetailNavigation;
        }

        protected override void OnPause()
        {
            base.OnPause();

            VehicleServiceEditFragment.OnVehicleServiceDetailNavigation -= VehicleServiceEditFragment_OnVehicleServiceDetailNavigation;
        }

        #endregion

        #region Fragment events
        
        // Back button
        private void VehicleServiceEditFragment_OnVehicleServiceDetailNavigation()
        {
            this.Finish();
        }

        #endregion

        #region Menu events
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.editTrip_menu_save:
                    // Returning false leaves the save item unhandled here, so the framework can
                    // offer it to the fragment.
                    return false;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
        #endregion

    }
}
