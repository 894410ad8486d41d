/*
 * Shows the add-vehicle-service layout for authorized users and finishes when
 * AddVehicleServiceFragment raises its static navigation event. The activity subscribes to that
 * event only between OnResume and OnPause. The save menu item returns false, so Android hands the
 * click on to the fragments' menu handlers.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;

using Briveren.Client.Droid.Fragments;

namespace Briveren.Client.Droid.Activities
{
	[Activity (WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
	public class AddVehicleServiceActivity : AuthorizedActivityBase
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			activityLabel = GetString (Resource.String.AddVehicleService);
			if (!IsAuthorized)
				return;

			SetContentView (Resource.Layout.AddVehicleServiceActivity);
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

		protected override void OnResume ()
		{
			base.OnResume ();
			AddVehicleServiceFragment.OnExpensesNavigation += AddVehicleServiceFragment_OnExpensesNavigation;
		}

		protected override void OnPause ()
		{
			base.OnPause ();
			AddVehicleServiceFragment.OnExpensesNavigation -= AddVehicleServiceFragment_OnExpensesNavigation;
		}

		void AddVehicleServiceFragment_OnExpensesNavigation ()
		{
			Finish ();
		}
	}
}
