/*
 * Shows the user's expenses in action-bar tabs: the first tab is always the expense list, and the
 * other two tabs show fuel-ups and vehicle services only when the repository reports at least one
 * asset, otherwise a message fragment. The fragments raise static navigation events. The activity
 * subscribes to them on resume and unsubscribes on pause, using a static lock and field so that
 * only one instance is subscribed at a time. Each handler opens a detail activity with the item's
 * GUID passed as bytes under "ExpenseId". The options menu starts the add screens, or shows a
 * dialog when there is no vehicle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

using Briveren.Data.General;
using Briveren.Client.Droid.Services;
using Briveren.Client.Services.Services;
using Briveren.Client.Localization;
using Briveren.Client.Services.Core;
using Briveren.Client.Data.General;
using Briveren.Client.Data.Model;
using Briveren.Client.Droid.Fragments;
using Briveren.Client.Droid.UserControls;

namespace Briveren.Client.Droid.Activities
{
	/// <summary>
	/// Android delivers locale and layout changes to this activity instead of recreating it, so
	/// OnCreate does not run again and the tabs are not rebuilt on those changes.
	/// </summary>
	[Activity (ConfigurationChanges=ConfigChanges.Locale | ConfigChanges.Layout)]			
	public class ExpensesActivity : AuthorizedActivityBase
	{
        /// <summary>
        /// Set once in OnCreate. It fixes which tabs were built, and OnResume and the options menu
        /// read it later.
        /// </summary>
        private bool hasVehicle = false;

		/// <summary>
		/// Static, so hooking and unhooking are serialized across every instance of this activity,
		/// not just within one.
		/// </summary>
		private static System.Object eventHookLock = new object();

		/// <summary>
		/// The instance whose handlers are attached to the static fragment events. HookEvents
		/// replaces it, and UnhookEvents leaves it set.
		/// </summary>
		internal static ExpensesActivity HookedInstance {get; set;}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			this.activityLabel = GetString(Resource.String.Expenses);

			// An unauthorized user gets no layout and no tabs, and hasVehicle stays false.
			if (!IsAuthorized)
				return;

			SetContentView (Resource.Layout.expenses_activity);

            // Tab navigation mode must be set before tabs are added, or the tabs are not shown.
            this.ActionBar.NavigationMode = ActionBarNavigationMode.Tabs;

            // In Android, the first tab added to the action bar becomes the selected one, so the
            // expense list shows first.
            AddTab("Expenses", 0, new ExpensesFragment());

		    // Any available asset at all counts as having a vehicle.
		    hasVehicle = BriverenRepositoryService.GetAvailableAssets()
                .Any();

		    if (hasVehicle)
		    {
		        AddTab("Consumption", 0, new FuelUpsFragment());
                AddTab("Services", 0, new VehicleServicesFragment());
		    }
		    else
		    {
                // MessageFragment takes its text from the "MessageText" argument.
                // Fragment.Instantiate needs the Java class name and attaches the bundle as the
                // fragment's arguments.
                var messageBundle = new Bundle();
                messageBundle.PutString("MessageText", GetString(Resource.String.MessageConsumptionNoVehicle));
                var messageFragment = Fragment.Instantiate(this, Java.Lang.Class.FromType(typeof(MessageFragment)).Name, messageBundle);
                AddTab("Consumption", 0, messageFragment);

                var serviceBundle = new Bundle();
                serviceBundle.PutString("MessageText", GetString(Resource.String.MessageServicesNoVehicle));
                var serviceFragment = Fragment.Instantiate(this, Java.Lang.Class.FromType(typeof(MessageFragment)).Name, serviceBundle);
                AddTab("Services", 0, serviceFragment);
		    }

		}

		/// <summary>
		/// Each tab keeps its own fragment instance in the closures below, and that instance is
		/// re-added every time the tab is selected. The icon argument is not passed on to the tab.
		/// </summary>
		void AddTab (string tabText, int iconResourceId, Fragment view)
        {
            var tab = this.ActionBar.NewTab ();
            tab.SetText(tabText);

            tab.TabSelected += delegate (object sender, ActionBar.TabEventArgs e)
            {
                // Whatever is in the container is removed first, so two fragments do not stack in
                // the same container.
                var fragment = FragmentManager.FindFragmentById(Resource.Id.expenses_fragment_container);

                if (fragment != null)
                    e.FragmentTransaction.Remove(fragment);

                e.FragmentTransaction.Add(Resource.Id.expenses_fragment_container, view);

            };
            tab.TabUnselected += delegate (object sender, ActionBar.TabEventArgs e)
            {
                e.FragmentTransaction.Remove(view);
            };

            this.ActionBar.AddTab(tab);
        }

	    protected override void OnResume ()
	    {
	        base.OnResume ();

	        // Restarts the activity with its original intent when a vehicle existed at creation
	        // but none is available now, so the tabs are rebuilt with message fragments. The check
	        // only works in that direction, since it requires hasVehicle to be true.
	        if (hasVehicle && !BriverenRepositoryService.GetAvailableAssets().Any())
	        {
	            var intent = this.Intent;
	            this.Finish();
	            this.StartActivity(intent);
	        }

			// Paired with UnhookEvents in OnPause, so navigation events only reach the activity
			// while it is in the foreground.
			HookEvents();
	    }

		protected override void OnPause ()
		{
			base.OnPause ();

			UnhookEvents();
		}
		
		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			using (MenuInflater inflater = new MenuInflater(this))
			{
				inflater.Inflate(Resource.Menu.expenses_menu, menu);

				// Replaces the "+" item's icon with a glyph drawn from the icon font.
				menu.FindItem (Resource.Id.NewItem).SetIcon (ClientUtil.GetIconFromFont ("+", FontType.FontAwesome, 33, 7));
			}

			return true;
		}
		
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId)
			{
    			case Resource.Id.NewExpense:
     				StartActivity (typeof (AddExpenseActivity));
					return true;
                // Without a vehicle, the dialog offers the web account page through SeamlessLogin,
                // or Cancel, which does nothing.
                case Resource.Id.NewConsumption:
				    if (hasVehicle)
				    {
				        StartActivity(typeof (AddFuelUpActivity));
				    }
				    else
				    {
				        new AlertDialog.Builder(this)
                            .SetTitle(GetString(Resource.String.NoVehiclesAddedMessageTitle))
                            .SetMessage(GetString(Resource.String.NoVehiclesAddedMessageBody))
				            .SetPositiveButton(GetString(Resource.String.MyAccount), delegate
				            {
				                SeamlessLogin.NavigateToWebPage(SeamlessNavigationOptions.MyAccount);
				            })
                            .SetNegativeButton(GetString(Resource.String.Cancel), delegate { })
                            .Show();
				    }
					return true;
                case Resource.Id.NewVehicleService:
				    if (hasVehicle)
				    {
				        StartActivity(typeof (AddVehicleServiceActivity));
				    }
				    else
				    {
                        new AlertDialog.Builder(this)
                            .SetTitle(GetString(Resource.String.NoVehiclesAddedMessageTitle))
                            .SetMessage(GetString(Resource.String.NoVehiclesAddedMessageBody))
                            .SetPositiveButton(GetString(Resource.String.MyAccount), delegate {
                                SeamlessLogin.NavigateToWebPage(SeamlessNavigationOptions.MyAccount);
                            })
                            .SetNegativeButton(GetString(Resource.String.Cancel), delegate { })
                            .Show();
				    }
					return true;
				// The toast only confirms that sync was requested, not that it finished.
				case Resource.Id.SyncManually:
					App.AppEnvironmentService.DoManualSync ();
					Toast.MakeText (this, GetString(Resource.String.SyncRequestMessage), ToastLength.Short).Show ();
					return true;
				case Resource.Id.Settings:
					StartActivity (typeof(SettingsActivity));
					return true;
				case Resource.Id.MyAccount:
					// Returning false marks the item as not handled, so normal menu processing
					// continues.
					return false;
				default:
					return base.OnOptionsItemSelected (item);
			}
    	}

		/// <summary>
		/// The fragment events are static, so any subscribed instance would open detail screens.
		/// Detaching the previous instance first keeps at most one subscriber.
		/// </summary>
		public void HookEvents()
		{
			lock (eventHookLock)
			{
				//Manage the case for multiple class instances. Make sure that just one class instance is hooked
				//to the events at one time.
				if (ExpensesActivity.HookedInstance != null)
				{
					// Removes the old instance's own handlers, since delegates bound to it are
					// different from this instance's.
					ExpensesActivity.HookedInstance.UnhookEvents();
					ExpensesActivity.HookedInstance = null;
				}
				ExpensesActivity.HookedInstance = this;

                Fragments.ExpensesFragment.OnExpenseDetailNavigation += ExpensesFragment_OnExpenseDetailNavigation;
                Fragments.ExpensesFragment.OnFuelUpDetailNavigation += ExpensesFragment_OnFuelUpDetailNavigation;
                Fragments.ExpensesFragment.OnVehicleServiceDetailNavigation += ExpensesFragment_OnVehicleServiceDetailNavigation;

                Fragments.FuelUpsFragment.OnFuelUpDetailNavigation += FuelUpsFragment_OnFuelUpDetailNavigation;

                Fragments.VehicleServicesFragment.OnVehicleServiceDetailNavigation += VehicleServicesFragment_OnVehicleServiceDetailNavigation;
			}
		}

		/// <summary>
		/// In C#, removing a handler that is not attached has no effect, so calling this twice is
		/// harmless.
		/// </summary>
		public void UnhookEvents()
		{
			lock (eventHookLock)
			{
                Fragments.ExpensesFragment.OnExpenseDetailNavigation -= ExpensesFragment_OnExpenseDetailNavigation;
                Fragments.ExpensesFragment.OnFuelUpDetailNavigation -= ExpensesFragment_OnFuelUpDetailNavigation;
                Fragments.ExpensesFragment.OnVehicleServiceDetailNavigation -= ExpensesFragment_OnVehicleServiceDetailNavigation;

                Fragments.FuelUpsFragment.OnFuelUpDetailNavigation -= FuelUpsFragment_OnFuelUpDetailNavigation;

                Fragments.VehicleServicesFragment.OnVehicleServiceDetailNavigation -= VehicleServicesFragment_OnVehicleServiceDetailNavigation;
			}
		}

        /// <summary>
        /// Guid.ToByteArray gives 16 bytes, and the detail activity rebuilds the GUID from them
        /// with new Guid(byte[]).
        /// </summary>
        private void ExpensesFragment_OnExpenseDetailNavigation(Guid expenseId)
		{
            var intent = new Intent(this, typeof(ExpenseDetailActivity));
			intent.PutExtra("ExpenseId", expenseId.ToByteArray());
			this.StartActivity (intent);
		}

        /// <summary>
        /// Fuel-up items can be opened from the expense list as well as from the Consumption tab,
        /// and both routes open the same detail activity.
        /// </summary>
        private void ExpensesFragment_OnFuelUpDetailNavigation(Guid expenseId)
        {
            var intent = new Intent(this, typeof(FuelUpDetailActivity));
            intent.PutExtra("ExpenseId", expenseId.ToByteArray());
            this.StartActivity(intent);
        }

        private void ExpensesFragment_OnVehicleServiceDetailNavigation(Guid expenseId)
        {
            var intent = new Intent(this, typeof(VehicleServiceDetailActivity));
            intent.PutExtra("ExpenseId", expenseId.ToByteArray());
            this.StartActivity(intent);
        }

        void FuelUpsFragment_OnFuelUpDetailNavigation(Guid expenseId)
        {
            var intent = new Intent(this, typeof(FuelUpDetailActivity));
            intent.PutExtra("ExpenseId", expenseId.ToByteArray());
            this.StartActivity(intent);
        }

        void VehicleServicesFragment_OnVehicleServiceDetailNavigation(Guid expenseId)
        {
            var intent = new Intent(this, typeof(VehicleServiceDetailActivity));
            intent.PutExtra("ExpenseId", expenseId.ToByteArray());
            this.StartActivity(intent);
        }


	}
}
