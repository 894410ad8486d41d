/*
 * Shows one fuel-up. It reads the "ExpenseId" bytes from the intent, turns them into a Guid and
 * gives it to the detail fragment declared in the layout. The menu either opens the edit screen
 * with the same id, or asks for confirmation, moves the expense to trash and closes.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using Briveren.Client.Localization;
using Briveren.Client.Services.Services;
using Briveren.Client.Droid.Fragments;
using Briveren.Client.Droid.UserControls;
using Briveren.Client.Droid.Services;
using Briveren.Client.Data.General;
using Android.Graphics;

namespace Briveren.Client.Droid.Activities
{
	[Activity()]			
	public class FuelUpDetailActivity : AuthorizedActivityBase
	{
		/// <summary>
		/// Keeps its default value when the intent has no "ExpenseId" extra.
		/// </summary>
		private System.Guid expenseId;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			this.activityLabel = GetString(Resource.String.ExpenseDetail); 
			
			this.SetContentView (Resource.Layout.fuelup_detail_activity);

			byte[] id = this.Intent.GetByteArrayExtra("ExpenseId");

			if (id != null)
				expenseId = new System.Guid(id);


			// The fragment is declared in the layout, so it exists once SetContentView has run.
			var fuelUpDetailFragment = (FuelUpDetailFragment)this.FragmentManager.FindFragmentById(Resource.Id.fuelup_detail_fragment);
			fuelUpDetailFragment.ExpenseId = expenseId;
			 
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			this.OnPrepareOptionsMenu (menu);
			using (MenuInflater inflater = new MenuInflater(this))
			{
				inflater.Inflate(Resource.Menu.fuelup_detail_menu, menu);

				menu.FindItem (Resource.Id.EditFuelUp).SetIcon (ClientUtil.GetIconFromFont ("\uE151", FontType.FontAwesome, 35, 4));
				menu.FindItem (Resource.Id.DeleteFuelUp).SetIcon (ClientUtil.GetIconFromFont ("\uE017", FontType.FontAwesome, 27, 11, Android.App.Application.Context.Resources.GetColor (Resource.Color.vezma_red)));
			}

			return true;
		}
		
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.EditFuelUp:
		            var editFuelUpIntent = new Intent(this, typeof (EditFuelUpActivity));
					// The edit screen gets the id in the same byte format under the same key.
					editFuelUpIntent.PutExtra ("ExpenseId", this.expenseId.ToByteArray ());
					this.StartActivity (editFuelUpIntent);
					return true;
				case Resource.Id.DeleteFuelUp:

					new AlertDialog.Builder (this)
						.SetTitle (GetString(Resource.String.DeleteExpenseMessageTitle))
						.SetMessage (GetString(Resource.String.DeleteFuelUpMessageBody))
						.SetNegativeButton (GetString(Resource.String.MessageNo), delegate { })
						.SetPositiveButton (GetString(Resource.String.MessageYes), delegate { 
							// After the item is trashed, Finish returns to the previous screen
							// instead of showing a deleted item.
							BriverenRepositoryService.MoveExpenseToTrash (expenseId);
							Finish ();
						})
						.Show ();
					return true;
				default:
					return base.OnOptionsItemSelected (item);
			}
    	}


	}
}
