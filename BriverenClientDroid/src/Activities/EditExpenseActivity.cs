/*
 * Edits one expense. The id arrives as a byte-array extra, is turned into a Guid and is handed to
 * EditExpenseFragment. The activity finishes when that fragment raises its static
 * detail-navigation event; the handler is attached in OnResume and removed in OnPause. The save
 * menu item returns false, so the fragments' menu handlers receive it.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Locations;

using Briveren.Client.Localization;
using Briveren.Client.Services.Services;
using Briveren.Client.Services.Core;
using Briveren.Client.Data.General;
using Briveren.Client.Data.Model;
using Briveren.Data.General;
using Android.Graphics.Drawables;
using Briveren.Client.Services;
using Briveren.Client.Droid.Services;
using Briveren.Client.Droid.UserControls;
using Android.Graphics.Drawables.Shapes;
using Briveren.Client.Droid.Fragments;

namespace Briveren.Client.Droid.Activities
{
	[Activity (WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
	public class EditExpenseActivity : AuthorizedActivityBase
	{
		/// <summary>
		/// Stays Guid.Empty when the intent carries no ExpenseId, and that empty value is still
		/// passed to the fragment.
		/// </summary>
		Guid expenseId;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			activityLabel = GetString (Resource.String.EditExpense);

			SetContentView (Resource.Layout.EditExpenseActivity);
			var guid = Intent.GetByteArrayExtra ("ExpenseId");
			if (guid != null)
				expenseId = new Guid (guid);

			// The fragment comes from the layout inflated above, so SetContentView must run first.
			var fragment = (EditExpenseFragment)FragmentManager.FindFragmentById (Resource.Id.EditExpenseFragment);
			fragment.ExpenseId = expenseId;
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			EditExpenseFragment.OnExpenseDetailNavigation += EditFuelUpFragment_OnFuelUpDetailNavigation;
		}

		protected override void OnPause ()
		{
			base.OnPause ();
			EditExpenseFragment.OnExpenseDetailNavigation -= EditFuelUpFragment_OnFuelUpDetailNavigation;
		}

		void EditFuelUpFragment_OnFuelUpDetailNavigation ()
		{
			Finish ();
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId) 			
			{
			case Resource.Id.action_save:
				return false;
			}

			return base.OnOptionsItemSelected (item);
		}
	}
}
