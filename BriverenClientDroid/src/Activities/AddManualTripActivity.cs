/*
 * Hosts AddManualTripFragment and finishes once the fragment reports a successful save. OnCreate
 * can pass a track group id from the intent so the fragment prefills from it. The save menu item
 * and the fragment's OnSaveTrip event both lead to the same handler, which calls SaveTrip. OnStart
 * sends an analytics view and checks for unsent exceptions, but only for authorized users.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Briveren.Client.Droid.Fragments;
using Briveren.Client.Localization;
using Briveren.Client.Services;
using Briveren.Client.Services.Core;
using Bundle=Android.OS.Bundle;
using Briveren.Client.Data.Model;
using Briveren.Client.Data.General;
using Briveren.Client.Services.Services;
using Briveren.Client.Droid.Services;

namespace Briveren.Client.Droid.Activities
{
	[Activity]
	public class AddManualTripActivity : AuthorizedActivityBase
	{

		AddManualTripFragment addManualTripFragment = null;
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			activityLabel = GetString (Resource.String.AddTrip);

			if (!IsAuthorized)
				return;

			// The extra is a Guid as bytes; new Guid throws unless the array holds exactly 16
			// bytes, and a missing extra skips prefilling.
			var id = this.Intent.GetByteArrayExtra("TrackGroupId");

			SetContentView (Resource.Layout.AddManualTripActivity);
			addManualTripFragment = (AddManualTripFragment)FragmentManager.FindFragmentById (Resource.Id.AddManualTripFragment);
			addManualTripFragment.OnSaveTrip += EditTripFragment_OnSaveTrip;
			if(id != null)
				addManualTripFragment.SetParametersFromTrackGroup (new Guid(id));
		}

		protected override void OnStart ()
		{
			base.OnStart ();
			if (!IsAuthorized)
				return;

			AnalyticsService.SendView(this, "AddManualTrip");
			ExceptionReporter.CheckForUnsentException ();
		}

		protected override void OnResume()
		{
			base.OnResume ();

			if (!IsAuthorized)
				return;

		}

		protected override void OnStop()
		{
			base.OnStop ();
		}

		#region overriden methods
		public override bool OnCreateOptionsMenu (IMenu menu)
		{
		  	using (var inflater = new MenuInflater (this)) {
				inflater.Inflate (Resource.Menu.saveCancelMenu, menu);
				// Replaces the inflated save icon with a glyph-font icon in the action bar icon
				// color.
				menu.FindItem (Resource.Id.action_save).SetIcon (ClientUtil.GetIconFromFont ("\uE445", FontType.Glyphicons, 32, 9, Application.Context.Resources.GetColor (Resource.Color.actionbar_icon_color)));
			}

			return true;
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId) {
			case Resource.Id.action_save:
				EditTripFragment_OnSaveTrip ();
				return true;
			}

			return base.OnOptionsItemSelected (item);
		}
		#endregion

		void EditTripFragment_OnSaveTrip ()
		{
			// A false result keeps the activity open with the form.
			if (addManualTripFragment.SaveTrip ()) {
				Finish ();
			}
		}
	}
}
