/*
 * Collects the settings for a new trip (name, vehicle and odometer, purpose, tags, and GPS
 * tracking or a manual start location) and starts tracking. OnActivityCreated wires the start
 * button and prefills fields from the last measured track. OnResume records the vehicle's loaded
 * odometer and hooks the shared start/stop event; OnPause undoes the hooks. Editing the odometer
 * looks for the newest recent trip of that vehicle ending at the loaded value, and StartTracking
 * moves that trip's end when the box is checked, then raises OnStartTracking. SaveTripParameters
 * copies the choices into AppEnvironmentService.Instance.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using System.Linq;
using System.Threading.Tasks;
using Briveren.Client.Services;
using Briveren.Client.Services.Services;
using Briveren.Client.Services.Core;
using Android.Content;
using Android.Graphics;
using Briveren.Data.General;
using Briveren.Client.Droid.UserControls;
using Android.Widget;
using Briveren.Client.Droid.Activities;
using Briveren.Client.Data.Model;
using Briveren.Client.Droid.Services;
using Briveren.Client.Data.General;
using System.Collections.Generic;
using Briveren.Client.Localization;

namespace Briveren.Client.Droid.Fragments
{
	public class NewTripFragment : BriverenFragmentBase
	{
		Button startTrackingButton;
		TripPurposeSelectorControl purposeSelectorControl;
		VehicleSelectorControl VehicleSelectorControl;

		/// <summary>
		/// Looked up through View on every access, so it works only after OnCreateView has returned
		/// the root view.
		/// </summary>
		LocationControl LocationFromControl
		{
			get { return View.FindViewById<LocationControl> (Resource.Id.AdressFromView); }
		}

		internal AutoCompleteTextView TripNameEditText {get;set;}
		internal TagsControl TagsControl { get {return View.FindViewById<TagsControl> (Resource.Id.tagsControl); } }
		internal LinearLayout AddressFromLinearLayout {get {return View.FindViewById<LinearLayout> (Resource.Id.AddressFromLinearLayout);} }
		internal GpsOptionControl GpsOptionControl{get {return View.FindViewById<GpsOptionControl> (Resource.Id.GpsTrackingOptionControl);}}

		CheckBox AdjustLastTripOdometerCheckBox;
		Button AdjustLastTripOdometerInfoButton;
		RelativeLayout AdjustLastTripOdometerLayout;


		public delegate void OnStartTrackingHandler();
		public event OnStartTrackingHandler OnStartTracking;

		/// <summary>
		/// Odometer value of the selected vehicle before the user edits it; a previous trip ending
		/// at this value is the one offered for adjustment.
		/// </summary>
		double unadjustedOdometerValue;

		#region hook events control
		/// <summary>
		/// Static, so every instance shares one lock and one HookedInstance, which keeps the
		/// start/stop subscription on the most recently resumed fragment.
		/// </summary>
		static object eventHookLock = new object ();

		internal static NewTripFragment HookedInstance { get; set; }
		#endregion

		#region LifeCycle

		public override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetHasOptionsMenu (true);
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var rootView = inflater.Inflate (Resource.Layout.NewTripFragment, container, false);

			TripNameEditText = rootView.FindViewById<AutoCompleteTextView> (Resource.Id.TripNameEditText);

			purposeSelectorControl = rootView.FindViewById<TripPurposeSelectorControl>(Resource.Id.purposeSelectorControl);
			purposeSelectorControl.Init ();

			VehicleSelectorControl = rootView.FindViewById<VehicleSelectorControl> (Resource.Id.vehicleSelectorControl);
			VehicleSelectorControl.OdometerValueChanged += VehicleSelectorControl_OdometerValueChanged;

			// prepare the controls for the adjust last trip odometer
			AdjustLastTripOdometerLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.AdjustLastTripOdometerLayout);
			AdjustLastTripOdometerCheckBox = rootView.FindViewById<CheckBox> (Resource.Id.AdjustLastTripOdometerCheckBox);
			AdjustLastTripOdometerInfoButton = rootView.FindViewById<Button> (Resource.Id.AdjustLastTripOdometerInfoButton);
			AdjustLastTripOdometerInfoButton.Click += AdjustLastTripOdometerInfoButton_Click;
			// The info button is rendered with the glyph font loaded from the app assets.
			Typeface glyphs = Typeface.CreateFromAsset(Activity.Assets, "fonts/glyphicons.otf");
			AdjustLastTripOdometerInfoButton.Typeface = glyphs;

			VehicleSelectorControl.SelectedVehicleChanged += VehicleSelectorControl_SelectedVehicleChanged;

			return rootView;			
		}

		void AdjustLastTripOdometerInfoButton_Click (object sender, EventArgs e)
		{
			new AlertDialog.Builder (Activity)
				.SetTitle (GetString (Resource.String.AdjustLastTripOdometerInfoHeaderText))
				.SetMessage (GetString(Resource.String.AdjustLastTripOdometerInfoMessageText))
				.SetPositiveButton (GetString(Resource.String.OKMessageText),  (s1, e1) => {
					// nothing to do.
				})
				.SetCancelable(true)
				.Show ();
		}

		void VehicleSelectorControl_SelectedVehicleChanged (int? assetId)
		{
			// A different vehicle invalidates any matched trip: the continuation is cleared, the
			// new vehicle's odometer becomes the baseline and the prompt is hidden.
			continuationToTrackGroupId = Guid.Empty;
			unadjustedOdometerValue = VehicleSelectorControl.OdometerValue;
			AdjustLastTripOdometerLayout.Visibility = ViewStates.Gone;
		}

		void VehicleSelectorControl_OdometerValueChanged (double odometerValue)
		{
			// Matches on the baseline, not the edited value. For example, with a loaded odometer
			// of 12000 and a typed value of 12050, the newest returned trip of this vehicle whose
			// converted OdometerEnd equals 12000 is remembered and the prompt is shown. With no
			// match, an earlier match and a visible prompt are left unchanged.
			var lastTripGroup = BriverenRepositoryService
				.GetTrackGroups (Briveren.Cyradex.Time.Now, 100)
				.Where (x => x.AssetId == VehicleSelectorControl.AssetId && x.OdometerEnd == unadjustedOdometerValue.ToBriverenOdometerValue ())
				.OrderByDescending (x => x.StartedOnSutc)
				.FirstOrDefault ();

			if (lastTripGroup != null) {
				continuationToTrackGroupId = lastTripGroup.TrackGroupId;
				AdjustLastTripOdometerLayout.Visibility = ViewStates.Visible;
			}
		}

		public override void OnResume ()
		{
			base.OnResume ();
			HookEvents ();

			// Taken on resume, before any edit, as the baseline for the trip lookup.
			unadjustedOdometerValue = VehicleSelectorControl.OdometerValue;

			// Paired with the removal in OnPause so the control does not keep calling a paused
			// fragment.
			GpsOptionControl.OnTrackingModeChanged += GpsTrackingOptionControl_OnTrackingModeChanged;
        }

		void GpsTrackingOptionControl_OnTrackingModeChanged ()
		{
			// switch the visibility when the gpstracking is switched.
			if (GpsOptionControl.GpsTrackingEnabled) {
				AddressFromLinearLayout.Visibility = ViewStates.Gone;
			}
			else {
				AddressFromLinearLayout.Visibility = ViewStates.Visible;
			}
		}

		public override void OnPause ()
		{
			base.OnPause ();
			UnhookEvents ();

			GpsOptionControl.OnTrackingModeChanged -= GpsTrackingOptionControl_OnTrackingModeChanged;
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);

			startTrackingButton = View.FindViewById<Button> (Resource.Id.StartTrackingButton);
			startTrackingButton.Click +=  StartTrackingButton_Click;

			VehicleSelectorControl.UseCurrentVehicle = true;
			VehicleSelectorControl.RefreshFromStorage ();

			LocationFromControl.DestinationType = PositionTaskType.TrackFrom;
			// A fresh id for each activity creation; SaveTripParameters passes it as the start
			// parameters' TrackGroupId when GPS tracking is off.
			LocationFromControl.TrackGroupId = Guid.NewGuid ();

			InitializeFragment ();
		}

		void InitializeFragment()
		{
			InitAutoComplete ();

			VehicleSelectorControl.ShowOdometer = true;

			// Prefills name, tags, purpose and the GPS option from the group of the last measured
			// track, with GPS on when that trip came from a GPS device. Without a last track, the
			// fields keep their defaults.
			var lastTrack = BriverenRepositoryService.GetMyLastMeasuredTrack();
			if (lastTrack != null) {
				TrackGroup lastTrackGroup = BriverenRepositoryService.GetTrackGroup(lastTrack.TrackGroupId, true, false);
				TripNameEditText.Text = lastTrackGroup.Name;
				TagsControl.AttributeValueIds = lastTrackGroup.TagValueIds.ToArray();
				purposeSelectorControl.SelectedPurposeId = lastTrackGroup.PurposeId;

				GpsOptionControl.GpsTrackingEnabled = lastTrackGroup.TrackOrigin == TrackOrigin.GpsDevice;
            }
		}

		void InitAutoComplete()
		{
			string[] allTripNames = null;

			// Trip names load on a worker task. The continuation runs only after success and posts
			// to the UI thread, where it checks that the view and text box still exist, because
			// the fragment may have been torn down meanwhile. Exceptions in either step are
			// swallowed, so a failure just leaves no suggestions.
			Task load = new Task (() => {
				allTripNames = BriverenRepositoryService.GetTripNamesForAutocomplete(null);

			});
			load.ContinueWith( (t) => {
				try
				{
					Activity.RunOnUiThread(() =>
						{
							try
							{
								if(allTripNames!=null&&allTripNames.Length>0&&View!=null&&TripNameEditText!=null)
								{
									var adapter = new ArrayAdapter(AuthorizedActivityBase.BaseActivity,Android.Resource.Layout.SimpleDropDownItemLine1 ,allTripNames);
									TripNameEditText.Adapter=adapter;
									TripNameEditText.Threshold=0;
								}
							}catch{}
						});
				}catch{}
			},TaskContinuationOptions.OnlyOnRanToCompletion);
			load.Start();
		}
		#endregion

		#region Controls events
		public void SaveTripParameters()
		{
			// A blank or whitespace-only name falls back to the localized Trip string.
			AppEnvironmentService.Instance.TripName = string.IsNullOrWhiteSpace(TripNameEditText.Text) ? GetString (Resource.String.Trip): TripNameEditText.Text;

			// vehicle
			AppEnvironmentService.Instance.CurrentAssetId = VehicleSelectorControl.AssetId;
			// Odometer calibration is stored only when a vehicle is selected.
			if (VehicleSelectorControl.AssetId.HasValue) {
				BriverenRepositoryService.ManualAssetOdometerCalibration (VehicleSelectorControl.AssetId.Value, VehicleSelectorControl.OdometerValue.ToBriverenOdometerValue ());
			}

			// With a purpose, the purpose id is appended after the tag ids, so tags [3, 7] and
			// purpose 12 give [3, 7, 12]. The permission then comes from the purpose's visibility
			// mapping, or is Private when there is none. Without a purpose, the tag ids pass
			// through as they are, possibly null, and TripPermission is left untouched.
			if (purposeSelectorControl.SelectedPurposeId.HasValue) {
				List<int> selectedAttributeValueIds = new List<int> ();
				if (TagsControl.AttributeValueIds != null && TagsControl.AttributeValueIds.Any ()) {
					selectedAttributeValueIds.AddRange (TagsControl.AttributeValueIds);
				}

				selectedAttributeValueIds.Add (purposeSelectorControl.SelectedPurposeId.Value);

				AppEnvironmentService.Instance.AttributeValueIds = selectedAttributeValueIds.ToArray ();

				var purposeMapping = BriverenRepositoryService.GetPurposeVisibilityMapping (purposeSelectorControl.SelectedPurposeId.Value);
				if (purposeMapping != null) {
					var permission = purposeMapping.Permission;
					AppEnvironmentService.Instance.TripPermission = permission;
				}
				else {
					AppEnvironmentService.Instance.TripPermission = Permission.Private;
				}
			}
			else {
				AppEnvironmentService.Instance.AttributeValueIds = TagsControl.AttributeValueIds;
			}

			AppEnvironmentService.Instance.GpsTrackingEnabled = GpsOptionControl.GpsTrackingEnabled;
			// A manual start position is recorded only when GPS tracking is off;
			// TrackGroupId.Value throws if the control has no id, which OnActivityCreated assigns.
			if (!AppEnvironmentService.Instance.GpsTrackingEnabled) {
				AppEnvironmentService.Instance.Tracker.TrackerStartParameters = new TrackerStartEndPositionParameters () {
					TrackGroupId = LocationFromControl.TrackGroupId.Value,
					CustomAddress = LocationFromControl.CustomAddress,
					Position = LocationFromControl.Position,
					ReverseGeocoding = LocationFromControl.ReverseGeocoding,
					PositionTokenId = LocationFromControl.TaskToken == null ? (Guid?) null : LocationFromControl.TaskToken.TokenId,
				};
			}

			// Runs only when the start location's token already carries reverse-geocoding data.
			if (LocationFromControl.TaskToken != null && LocationFromControl.TaskToken.ReverseGeocoding != null) {
				AppEnvironmentService.Instance.TrackPositionTaskManager.RemoveTokenIfCompleted (LocationFromControl.TaskToken.TokenId);
			}
		}

		void StartTrackingButton_Click (object sender, EventArgs e)
		{
			StartTracking ();
		}

		public override void OnDestroy ()
		{
			// The autocomplete adapter created in InitAutoComplete wraps a Java object, so it is
			// disposed here before base teardown.
			var autoCompleteTextView = TripNameEditText;
			if (autoCompleteTextView != null && autoCompleteTextView.Adapter != null)
				autoCompleteTextView.Adapter.Dispose ();

			base.OnDestroy ();
		}


		public override void OnCreateOptionsMenu (IMenu menu, MenuInflater menuInflater)
		{
			menuInflater.Inflate (Resource.Menu.startStopTripMenu, menu);  
			menu.FindItem (Resource.Id.action_start_stop).SetIcon (ClientUtil.GetIconFromFont ("\uE174", FontType.Glyphicons, 42, 4, Resources.GetColor (Resource.Color.actionbar_icon_color)));
			base.OnCreateOptionsMenu (menu, menuInflater);
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId) {
			case Resource.Id.action_start_stop:
				StartTracking ();
				return true;
			}

			return base.OnOptionsItemSelected (item);
		}

		void StartTracking()
		{
			// The previous trip's end is set to the current odometer only when a trip was matched
			// and the box is checked; the prompt is hidden in both cases.
			if (continuationToTrackGroupId != Guid.Empty && AdjustLastTripOdometerCheckBox.Checked) {
				BriverenRepositoryService.TrackGroupOdometerEndAdjustment (continuationToTrackGroupId, VehicleSelectorControl.OdometerValue.ToBriverenOdometerValue());
			}
			AdjustLastTripOdometerLayout.Visibility = ViewStates.Gone;

			if (OnStartTracking != null)
				OnStartTracking ();
		}

		#endregion

		#region Events subscription 
		/// <summary>
		/// Subscribes this instance to the app environment events, unhooking the previously hooked instance
		/// </summary>
		public void HookEvents()
		{
			lock (eventHookLock) {
				// Unhooks whichever instance held the subscription, possibly this one, before
				// subscribing, so a resume without a matching pause cannot add the handler twice.
				if (HookedInstance != null) {
					HookedInstance.UnhookEvents ();
					HookedInstance = null;
				}

				HookedInstance = this;
				AppEnvironmentService.Instance.OnStartStopCompleted += Instance_OnStartStopCompleted;
			}
		}

		/// <summary>
		/// Unhooks the app environment events
		/// </summary>
		public void UnhookEvents()
		{
			// HookedInstance is not cleared here; HookEvents replaces it on the next resume.
			lock (eventHookLock) {
				AppEnvironmentService.Instance.OnStartStopCompleted -= Instance_OnStartStopCompleted;
			}
		}

		void Instance_OnStartStopCompleted (bool stopped)
		{
			// A start, reported with stopped false, opens the in-progress screen; a stop is
			// ignored here.
			if (!stopped) 
			{
				Activity.StartActivity (typeof(TripInProgressActivity));	
			}
		}
		#endregion

		/// <summary>
		/// Track group chosen for odometer adjustment; Guid.Empty means none was matched.
		/// </summary>
		Guid continuationToTrackGroupId = Guid.Empty;
	}
}
