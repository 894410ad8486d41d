/*
 * Shows one vehicle expense, identified by a Guid passed in the intent as 16 bytes under
 * ExpenseId, and hands that id to the VehicleServiceDetailFragment declared in its layout. The
 * action bar offers edit and delete. Edit opens VehicleServiceEditActivity with the same id.
 * Delete asks for confirmation before moving the expense to the trash and closing the screen.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briveren.Client.Droid.Fragments;
using Briveren.Client.Droid.Services;
using Briveren.Client.Services.Services;
using Briveren.Client.Data.General;
using Briveren.Data.General;

namespace Briveren.Client.Droid.Activities
{
	[Activity(Label = "VehicleServiceDetailActivity")]			
	public class VehicleServiceDetailActivity : AuthorizedActivityBase
	{
        private Guid expenseId;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

            activityLabel = GetString(Resource.String.VehicleManager);

			SetContentView (Resource.Layout.VehicleServiceDetailActivity);
            
            var expenseIdBytes = Intent.GetByteArrayExtra("ExpenseId");
            // Without the extra, expenseId stays Guid.Empty, and that value is what the fragment
            // and the edit screen receive.
            if (expenseIdBytes != null)
            {
                expenseId = new Guid(expenseIdBytes);
            }

            // The fragment can only be found after SetContentView has inflated the layout that
            // contains it.
            var fragment = (VehicleServiceDetailFragment)FragmentManager.FindFragmentById(Resource.Id.vehicleServiceDetailFragment);
            fragment.ExpenseId = expenseId;
		}

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnPrepareOptionsMenu(menu);
            using (MenuInflater menuInflater = new MenuInflater (this)) 
            {
			    menuInflater.Inflate (Resource.Menu.VehicleServiceDetailActionbar, menu);
                menu.FindItem(Resource.Id.EditVehicleManagerServiceMenu).SetIcon(ClientUtil.GetIconFromFont("\ue151", FontType.Title, 35, 4));
				menu.FindItem(Resource.Id.DeleteVehicleManagerServiceMenu).SetIcon(ClientUtil.GetIconFromFont("\ue017", FontType.Title, 27, 11, Application.Context.Resources.GetColor (Resource.Color.briveren_light_red)));
            }
            return true;
        }

        public override bool OnOptionsItemSelected (IMenuItem item)
		{
		    switch (item.ItemId)
		    {
			case Resource.Id.EditVehicleManagerServiceMenu:
		        {
		            var intent = new Intent(this, typeof (VehicleServiceEditActivity));
		            // Passed in the same byte form that this activity reads in OnCreate.
		            intent.PutExtra("ExpenseId", expenseId.ToByteArray());
		            StartActivity(intent);
                    return true;
                }
			case Resource.Id.DeleteVehicleManagerServiceMenu:
				{
					var alert = new AlertDialog.Builder(this);
					alert.SetTitle(GetString(Resource.String.VehicleManagerExpenseDelete));
                    alert.SetMessage(GetString(Resource.String.VehicleManagerExpenseDeleteConfirm));
					// Cancel only closes the dialog and changes nothing.
					alert.SetNegativeButton(GetString(Resource.String.CommandCancel), (sender, e) =>
					{

					});
					alert.SetPositiveButton(GetString(Resource.String.CommandContinue), (sender, e) =>
					{
						// The expense is moved to the trash rather than deleted, and the activity
						// finishes so the user is not left on the trashed expense.
						BriverenRepositoryService.MoveExpenseToTrash(expenseId);
						Finish();
					});
					alert.Show();
					return true;
				}

		    }

		    return base.OnOptionsItemSelected (item);
		}
	}
}
