/*
 * Shows the add-expense layout inside an authorized activity and closes the activity when the
 * hosted fragment signals navigation back to expenses. OnCreate stores the label before the
 * authorization check and loads the layout only when authorized. The handler on the static
 * AddExpenseFragment event is attached in OnResume and detached in OnPause, so only a resumed
 * activity is finished by it.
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
	public class AddExpenseActivity : AuthorizedActivityBase
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			
			activityLabel = GetString (Resource.String.AddExpense); 
			if (!IsAuthorized)
				return;

			SetContentView (Resource.Layout.AddExpenseActivity);
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId) 			
			{
			case Resource.Id.action_save:
				// Returning false leaves the save click unhandled here, so Android passes it on to
				// the fragments' menu handlers.
				return false;
			}

			return base.OnOptionsItemSelected (item);
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			AddExpenseFragment.OnExpensesNavigation += AddExpenseFragment_OnExpensesNavigation;
		}

		protected override void OnPause ()
		{
			base.OnPause ();
			AddExpenseFragment.OnExpensesNavigation -= AddExpenseFragment_OnExpensesNavigation;
		}

		void AddExpenseFragment_OnExpensesNavigation ()
		{
			Finish ();
		}
	}
}
