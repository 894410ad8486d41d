/*
 * Screen where an authorized user prepares a trip and starts tracking. While resumed, it
 * subscribes to server sync notifications through a static hook that leaves at most one instance
 * subscribed. It also starts a GPS position request of up to three minutes, so a fix may already
 * be available when tracking begins. When the fragment raises its start event, the trip parameters
 * are saved and the user may be offered location settings once. Then the tracking service and the
 * trip-in-progress screen are started, and this activity finishes. If tracking is already running
 * on resume, it goes straight to the trip-in-progress screen.
 */
namespace Briveren.Client.Droid.Activities
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Threading;
	using System.Threading.Tasks;

	using Android.App;
	using Android.Content;
	using Android.Content.PM;
	using Android.OS;
	using Android.Provider;
	using Android.Views;
	using Android.Widget;

	using Briveren.Client.Data;
	using Briveren.Client.Droid.Fragments;
	using Briveren.Client.Droid.Services;
	using Briveren.Client.Services;
	using Briveren.Client.Services.Communication;
	using Briveren.Client.Services.Core;
	using Briveren.Client.Services.Services;
	using Briveren.Data.General;
	using Briveren.Data.Tracking;

	[Activity(ConfigurationChanges = ConfigChanges.Keyboard, LaunchMode = LaunchMode.SingleTask)]
	public class NewTripActivity : AuthorizedActivityBase
	{
		internal NewTripFragment NewTripFragment { get; set; }

		private CancellationTokenSource warmUpGpsCancellationTokenSource;
		private Task<Position> warmUpTask;

		private const int GpsDialog = 1;
		/// <summary>
		/// Static, so every instance serialises hooking and unhooking against the shared
		/// HookedInstance.
		/// </summary>
		private static object eventHookLock = new object();

		/// <summary>
		/// The last instance that hooked sync events; a newer instance unhooks it before
		/// subscribing itself.
		/// </summary>
		internal static NewTripActivity HookedInstance { get; set; }

		#region Activity life cycle events

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			activityLabel = GetString(Resource.String.new_trip);

			// Unauthorized users get no layout or fragment wiring; the later lifecycle methods
			// check the same flag before doing work.
			if (!IsAuthorized)
				return;

			this.SetContentView(Resource.Layout.NewTrip);
			NewTripFragment = (NewTripFragment)FragmentManager.FindFragmentById(Resource.Id.new_trip_fragment);
			NewTripFragment.OnStartTracking += NewTripFragment_OnStartTracking;
		}

		protected override void OnStart()
		{
			base.OnStart();


			if (!IsAuthorized)
				return;


			AnalyticsService.SendView(this, "NewTrip");

			ExceptionReporter.CheckForUnsentException();
		}

		protected override void OnResume()
		{
			base.OnResume();

			if (!IsAuthorized)
				return;

			HookEvents();

			// check if there is active session and go to other screen if there is
			if (App.AppEnvironmentService.AppTrackingAndCommunicationStatus == AppTrackingAndCommunicationStatus.Tracking)
			{
				this.StartActivity(typeof(TripInProgressActivity));
				this.Finish();
			}


			// initiate GPS warm-up if we have to
			if (warmUpGpsCancellationTokenSource == null || (warmUpTask != null && warmUpTask.IsCompleted))
			{
				warmUpGpsCancellationTokenSource = new CancellationTokenSource();
				warmUpTask = AppEnvironmentService.Instance.MainLocationWatcher.GetPosition(warmUpGpsCancellationTokenSource, 3 * 60 * 1000/*warmup for max 3 min*/);
				warmUpTask.Start();
			}
		}

		protected override void OnPause()
		{
			base.OnPause();
			this.UnhookEvents();
		}

		protected override void OnStop()
		{
			base.OnStop();
		}

		protected override void OnDestroy()
		{
			// Only an unfinished warm-up is cancelled, and any exception from Cancel is ignored so
			// that destruction still reaches the base call.
			if (warmUpTask != null && !warmUpTask.IsCompleted)
			{
				try
				{
					warmUpGpsCancellationTokenSource.Cancel();
				}
				catch { }
			}

			base.OnDestroy();
		}

		/// <summary>
		/// Per instance, so the settings dialog is offered at most once per activity lifetime; the
		/// next start press goes ahead even with GPS still off.
		/// </summary>
		private bool wasAskedForGpsSettings = false;
		void NewTripFragment_OnStartTracking()
		{
			NewTripFragment.SaveTripParameters();

			bool gpsAvailable = this.PackageManager.HasSystemFeature(PackageManager.FeatureLocationGps);
			// Splits the allowed providers setting by substring search; a missing setting counts as
			// GPS off.
			bool gpsCapabilityEnabled = Settings.Secure.GetString(this.ContentResolver, Settings.Secure.LocationProvidersAllowed)?.Contains("gps") == true;

			// Example: with GPS tracking on, a device that has GPS, the GPS provider off and a
			// first press, the dialog is shown and tracking is not started. Builds for AmazonDE
			// never show it.
			if (AppEnvironmentService.Instance.GpsTrackingEnabled && gpsAvailable && !gpsCapabilityEnabled && !wasAskedForGpsSettings && BuildInfo.Store != Store.AmazonDE)
			{
				this.ShowDialog(GpsDialog);
				wasAskedForGpsSettings = true;
			}
			else
			{
				// Starting the service and navigating run in a pool task. The continuation runs
				// whether that task succeeds or faults, and it finishes the activity on the UI
				// thread.
				var task = new Task(new Action(() =>
				{
					PrinerenServiceProxy.Start();
					StartActivity(typeof(TripInProgressActivity));
				}));
				task.ContinueWith((t) =>
				{
					RunOnUiThread(() => Finish());
				});
				task.Start();
			}

		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			using (var inflater = new MenuInflater(this))
			{
				inflater.Inflate(Resource.Menu.NewTripOptionsMenu, menu);
				if (AppEnvironmentService.Instance.CurrentSession == null || AppEnvironmentService.Instance.CurrentSession.AccounClientId == 0)
				{
					// disable sync if there is no credentials
					menu.FindItem(Resource.Id.menu_sync).SetVisible(false);
				}
			}
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.menu_sync:
					App.AppEnvironmentService.DoManualSync();
					Toast.MakeText(this, GetString(Resource.String.NewTrip_SyncInProgress), ToastLength.Short).Show();
					return true;
				case Resource.Id.menu_settings:
					this.StartActivity(typeof(SettingsActivity));
					return true;
				case Resource.Id.menu_about:
					// Returning false leaves the about item to default menu handling.
					return false;
				default:
					return base.OnOptionsItemSelected(item);
			}
		}

		public void HookEvents()
		{
			lock (eventHookLock)
			{
				if (HookedInstance != null)
				{
					HookedInstance.UnhookEvents();
					HookedInstance = null;
				}
				HookedInstance = this;
				CommunicationManager.InSyncWithServer += CommunicationManager_InSyncWithServer;
			}
		}

		public void UnhookEvents()
		{
			lock (eventHookLock)
			{
				// Removes only this instance's handler; HookedInstance keeps pointing here until
				// another instance hooks.
				CommunicationManager.InSyncWithServer -= CommunicationManager_InSyncWithServer;
			}
		}

		#endregion

		private void CommunicationManager_InSyncWithServer(bool userTriggered, DateTime time)
		{
			// Only user-triggered syncs with unpaid billing produce a warning, and the toast is
			// posted through RunOnUiThread.
			if (userTriggered && BriverenRepositoryService.CurrentBillingStatus == BillingStatus.NotPayed)
			{
				RunOnUiThread(() => Toast.MakeText(this, this.GetString(Resource.String.new_trip_tariff_expired), ToastLength.Long).Show());
			}
		}


		protected override Android.App.Dialog OnCreateDialog(int id)
		{
			if (id == GpsDialog)
			{
				var builder = new AlertDialog.Builder(this);
				return builder.SetTitle(GetString(Resource.String.NewTrip_GpsProviderDisabledTitle))
				       .SetMessage(GetString(Resource.String.NewTrip_GpsProviderDisabledMessage))
				       .SetCancelable(false)
				       .SetPositiveButton(GetString(Resource.String.Yes), (o, args) =>
					{
						var intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
						// NoHistory keeps the settings screen out of the back stack once the user
						// leaves it.
						intent.SetFlags(ActivityFlags.NoHistory);
						this.StartActivity(intent);
					})
				       .SetNegativeButton(GetString(Resource.String.No), (o, args) =>
					{
					})
				       .Create();
			}
			// Any other id has no dialog.
			return null;
		}
	}
}
