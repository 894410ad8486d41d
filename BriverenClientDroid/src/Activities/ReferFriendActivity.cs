/*
 * Authorized screen that shows a fixed refer-a-friend layout and reports a "ReferFriend" view to
 * analytics each time it starts.
 */
namespace Briveren.Client.Droid.Activities
{
	using System;

	using Android.App;


	using Android.OS;
	using Android.Content.PM;

	using Briveren.Client.Data;
	using Briveren.Client.Services;
	using Briveren.Client.Services.Core;

	[Activity(ConfigurationChanges = ConfigChanges.Keyboard)]
	public class ReferFriendActivity : AuthorizedActivityBase
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			activityLabel = GetString(Resource.String.refer_friend);

			this.SetContentView(Resource.Layout.ReferFriendActivity);
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Sent on every start, so coming back to the screen counts as another view.
			Briveren.Client.Droid.Services.AnalyticsService.SendView(this, "ReferFriend");
		}
	}
}
