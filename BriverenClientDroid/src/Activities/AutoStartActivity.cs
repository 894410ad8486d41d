/*
 * Presents auto-start settings as two action bar tabs, each bound to a single fragment instance
 * created in OnCreate, and both tabs share the BriverenFragment container. Selecting a tab swaps
 * its fragment into the container and unselecting removes it. Orientation and screen-size changes
 * are declared as handled, so rotation does not recreate the activity and re-add the tabs.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Briveren.Client.Droid.Fragments;
using Briveren.Client.Localization;

namespace Briveren.Client.Droid.Activities
{
	[Activity (ConfigurationChanges=ConfigChanges.Orientation|ConfigChanges.ScreenSize)]
	public class AutoStartActivity : AuthorizedActivityBase
	{
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			activityLabel = GetString (Resource.String.AutoStart);

			if (!IsAuthorized)
				return;
			
			SetContentView (Resource.Layout.AutoStartActivity);
			ActionBar.NavigationMode = ActionBarNavigationMode.Tabs;
			AddTab ("BlueTooth", 0,  new AutoStartFragment());
			AddTab ("Charger", 0, new AutoStartPowerFragment ());
		}

		void AddTab (string tabText, int iconResourceId, Fragment view)
		{
			var tab = this.ActionBar.NewTab();
			tab.SetText(tabText);

			tab.TabSelected += (sender, e) =>
			{
				// Whatever is already in the container is removed first, so the new tab's fragment
				// does not stack on a previous one.
				var fragment = FragmentManager.FindFragmentById(Resource.Id.BriverenFragment);
				if (fragment != null)
					e.FragmentTransaction.Remove(fragment);
				e.FragmentTransaction.Add (Resource.Id.BriverenFragment, view);
            };

			tab.TabUnselected += (sender, e) => {
				e.FragmentTransaction.Remove (view);

			};

			ActionBar.AddTab (tab);
        }

		protected override void OnStart ()
		{
			base.OnStart ();
			if (!IsAuthorized)
				return;
		}

		protected override void OnResume()
		{
			base.OnResume ();
			if (!IsAuthorized)
				return;
		}

	}
}
