/*
 * Opens a full-screen map for one track group, or for none when no id is passed. The id arrives in
 * the intent as the 16 bytes of a Guid. It is handed to a TripMapFragment as a string argument
 * together with a full-screen flag. Every lifecycle method stops early when the base reports the
 * user is not authorized.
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
using App = Briveren.Client.Services.Core.AppEnvironmentService;
using Android.Graphics;
using Android.Views.Animations;

namespace Briveren.Client.Droid.Activities
{
	[Activity]
	public class MapActivity : AuthorizedActivityBase
	{
	    private Guid trackGroupId;

        protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
            if (!IsAuthorized) return;

            // Window features must be requested before SetContentView, which is why this comes
            // first.
            RequestWindowFeature(WindowFeatures.NoTitle);

			Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

			SetContentView(Resource.Layout.MapActivity);

		    // With no extra, trackGroupId stays Guid.Empty and the fragment gets no TrackGroupId
		    // argument below; a byte array that is not exactly 16 long makes the Guid constructor
		    // throw.
		    var trackGroupsIdBytes = Intent.GetByteArrayExtra("TrackGroupId");

		    if (trackGroupsIdBytes != null)
		    {
		        trackGroupId = new Guid(trackGroupsIdBytes);
		        BriverenRepositoryService.GetTrackGroup(trackGroupId, true, true);
		    }

		    var args = new Bundle();

		    if (trackGroupId != Guid.Empty)
		    {
		        args.PutString("TrackGroupId", trackGroupId.ToString());
		    }

		    args.PutBoolean("IsFullscreenMode",true);

		    var transaction = FragmentManager.BeginTransaction();
            var fragment = new TripMapFragment();
		    fragment.Arguments = args;
		    transaction.Add(Resource.Id.MapContainer, fragment);
            transaction.Commit();
		}

	    protected override void OnStart()
		{
			base.OnStart();
            if (!IsAuthorized) return;
			AnalyticsService.SendView(this, "Map");
		}

		protected override void OnResume()
		{
			base.OnResume();
            if (!IsAuthorized) return;
		}
	}
}
