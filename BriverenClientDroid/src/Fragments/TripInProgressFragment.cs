namespace Briveren.Client.Droid.Fragments
{
    using System;
    using System.Linq;
    using Android.App;
    using Android.Content;
    using Android.Content.Res;
    using Android.Graphics;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;
    using Briveren.Client.Data.General;
    using Briveren.Client.Data.Model;
    using Briveren.Client.Droid.Services;
    using Briveren.Client.Droid.UserControls;
    using Briveren.Client.Localization;
    using Briveren.Client.Services;
    using Briveren.Client.Services.Core;
    using Briveren.Client.Services.Services;
    using Briveren.Data.General;
    using Briveren.Data.Tracking;

    /// <summary>
    /// The trip in progress fragment UI.
    /// </summary>
    public class TripInProgressFragment : BriverenFragmentBase
    {
        /// <summary>
        /// The delegate for when the Stop Tracking button is pressed.
        /// </summary>
        /// <param name="trackGroupId"> The track group id. </param>
        public delegate void OnStopTrackingHandler(Guid trackGroupId);

        /// <summary>
        /// The update odometer from tracker.
        /// </summary>
        private bool updateOdometerFromTracker = true;

        #region Fields

        /// <summary>
        /// The object to prevent multithreading issues when hooking and unhooking events.
        /// </summary>
        private static object eventHookLock = new object();

        /// <summary>
        /// The current track group
        /// </summary>
        private TrackGroup trackGroup;

        /// <summary>
        /// The current track point. Needed to show the position and the speed.
        /// </summary>
        private TrackPoint currentTrackPoint;

        /// <summary>
        /// Shows the trip's duration.
        /// </summary>
        private TextView durationTextView;

        /// <summary>
        /// Shows the trip's distance.
        /// </summary>
        private TextView distanceTextView;

        /// <summary>
        /// Shows the distance unit.
        /// </summary>
        private TextView distanceUnitTextView;

        /// <summary>
        /// Shows the current speed.
        /// </summary>
        private TextView speedTextView;

        /// <summary>
        /// Shows the current speed unit.
        /// </summary>
        private TextView speedUnitTextView;

        /// <summary>
        /// The text view that shows the vehicle.
        /// </summary>
        private TextView vehicleTextView;

        /// <summary>
        /// The text view that shows the privacy icon.
        /// </summary>
        private TextView privacyIconTextView;

        /// <summary>
        /// Shows the signal strength icon.
        /// </summary>
        private ImageView signalStrengthIcon;

        /// <summary>
        /// The linear container for the odometer start.
        /// </summary>
        private LinearLayout odometerStartLayout;

        /// <summary>
        /// The label of the odometer start.
        /// </summary>
        private TextView odometerStartLabelTextView;

        /// <summary>
        /// The control that displays and allows the user to enter in the odometer start position for the current trip.
        /// </summary>
        private OdometerControl odometerStartControl;

        /// <summary>
        /// The control that displays and allows the user to enter in the odometer end position for the current trip.
        /// </summary>
        private OdometerControl odometerUserControl;
        
        /// <summary>
        /// The control that displays and allows the user to enter in the non GPS distance 
        /// in case the user has tracking and GPS turned off.
        /// </summary>
        private OdometerControl nonGpsDistanceControl;

        /// <summary>
        /// Contains the current odometer title.
        /// </summary>
        private TextView currentOdometerTextView;
        
        /// <summary>
        /// Contains the end odometer title, if the track was Planned.
        /// </summary>
        private TextView endOdometerTextView;

        /// <summary>
        /// The user control that displays the track's tags.
        /// </summary>
        private TagsControl TagsUserControl;       

        /// <summary>
        /// The relative container for the speed and the distance.
        /// </summary>
        private RelativeLayout distanceAndSpeedLayout;

        /// <summary>
        /// The linear container for the the position_to.
        /// </summary>
        private LinearLayout addressToLayout;

        /// <summary>
        /// The linear container for the the non gps distance.
        /// </summary>
        private LinearLayout nonGpsDistanceLinearLayout;

        /// <summary>
        /// The measurement unit.
        /// </summary>
        private MeasurementUnitsEnum measurementUnitSystem;

        /// <summary>
        /// The distance unit kilometer like.
        /// </summary>
        private DistanceUnit distanceUnitKilometerLike;

        /// <summary>
        /// The Location Control for the "To" point.
        /// </summary>
        private LocationControl locationToControl;

        /// <summary>
        /// The stop button.
        /// </summary>
        private Button stopButton;

        /// <summary>
        /// The add fuel up button.
        /// </summary>
        private Button addFuelUpButton;

        /// <summary>
        /// The signal strength icon resource identifier.
        /// </summary>
        private int signalStrengthIconResourceId;

        /// <summary>
        /// The privacy icon resource identifier.
        /// </summary>
        private int privacyIconResourceId;

        /// <summary>
        /// The odometer start.
        /// </summary>
        private bool wasOdometerStartSet = false;
        
        #endregion

        #region Events

        /// <summary>
        /// Occurs before the UI stop is clicked.
        /// </summary>
        public static event OnStopTrackingHandler OnStopTracking;

        /// <summary>
        /// Hooked instance.
        /// </summary>
        internal static TripInProgressFragment HookedInstance { get; set; }

        #endregion

        #region Override Method

        /// <summary>
        /// Called when the fragment is created before is attached to the activity.
        /// </summary>
        /// <param name="bundle">The saved state.</param>
        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Required so the stop item in the options menu is created.
            this.SetHasOptionsMenu(true);
        }

        /// <summary>
        /// The on create view.
        /// </summary>
        /// <param name="inflater">
        /// The inflater.
        /// </param>
        /// <param name="container">
        /// The container.
        /// </param>
        /// <param name="savedInstanceState">
        /// The saved instance state.
        /// </param>
        /// <returns>
        /// The fragment View.
        /// </returns>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.TripInProgress, container, false);

            this.durationTextView = view.FindViewById<TextView>(Resource.Id.txtDuration);

            this.distanceTextView = view.FindViewById<TextView>(Resource.Id.txtDistance);

            this.distanceUnitTextView = view.FindViewById<TextView>(Resource.Id.txtSpeedUnit);

            this.speedTextView = view.FindViewById<TextView>(Resource.Id.txtSpeed);

            this.speedUnitTextView = view.FindViewById<TextView>(Resource.Id.txtSpeedUnit2);

            this.vehicleTextView = view.FindViewById<TextView>(Resource.Id.txtVehicle);

            this.currentOdometerTextView = view.FindViewById<TextView>(Resource.Id.txtOdometer);

            this.endOdometerTextView = view.FindViewById<TextView>(Resource.Id.txtOdometerEnd);

            this.TagsUserControl = view.FindViewById<TagsControl>(Resource.Id.tagsUserControl);
            // Tags are shown read-only here and cannot be edited during a trip.
            this.TagsUserControl.IsReadOnly = true;

            this.odometerStartLayout = view.FindViewById<LinearLayout>(Resource.Id.layoutOdometerStart);

            this.odometerStartLabelTextView = view.FindViewById<TextView>(Resource.Id.lblOdometerStart);

            this.odometerStartControl = view.FindViewById<OdometerControl>(Resource.Id.odometerStartControl);

            this.odometerUserControl = view.FindViewById<OdometerControl>(Resource.Id.odometerUserControl);

            this.privacyIconTextView = view.FindViewById<TextView>(Resource.Id.txtPrivacyIcon);
            // The typeface is disposed right after assignment. Only the managed wrapper is
            // released, and the TextView keeps its native reference.
            using (var fontAwesome = Typeface.CreateFromAsset(global::Android.App.Application.Context.Assets, "fonts/FontAwesome.otf"))
            {
                this.privacyIconTextView.Typeface = fontAwesome;
            }
            
            this.signalStrengthIcon = view.FindViewById<ImageView>(Resource.Id.imgSignalStrength);

            this.stopButton = view.FindViewById<Button>(Resource.Id.btnStopRecording);
            this.stopButton.Click += this.stopButton_Click;

            this.addFuelUpButton = view.FindViewById<Button>(Resource.Id.btnAddFuelUp);
            this.addFuelUpButton.Click += this.addFuelUpButton_Click;

            this.odometerUserControl.OdometerValueChange +=
                this.odometerUserControl_OdometerValueChange;

            this.odometerStartControl.OdometerValueChange +=
                this.odometerStartControl_OdometerValueChange;

            // The target odometer user control should not be displayed by default.
            this.odometerUserControl.Visibility = ViewStates.Gone;

            this.TagsUserControl.Visibility = ViewStates.Gone;
            
            this.distanceAndSpeedLayout = view.FindViewById<RelativeLayout>(Resource.Id.relLayoutDistanceAndSpeed);

            this.nonGpsDistanceLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.layoutNonGpsDistance);

            this.addressToLayout = view.FindViewById<LinearLayout>(Resource.Id.layoutAddressTo);

            this.locationToControl = view.FindViewById<LocationControl>(Resource.Id.locationUserControlTo);

            this.locationToControl.DestinationType = PositionTaskType.TripEnd;

            // No auto-focus concerns at plan time...
            this.locationToControl.OpenAutocompleteOnFirstFocus = false;

            this.nonGpsDistanceControl = view.FindViewById<OdometerControl>(Resource.Id.nonGpsDistanceControl);

            // Units are read again in OnStart and OnResume, so a settings change made while the
            // screen was away is picked up.
            this.measurementUnitSystem = AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.MeasurementUnit;

            this.distanceUnitKilometerLike = this.measurementUnitSystem.GetDistanceUnit(UnitLevel.Basic);

            return view;
        }

        private void addFuelUpButton_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The on start.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            this.measurementUnitSystem = AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.MeasurementUnit;

            this.distanceUnitKilometerLike = this.measurementUnitSystem.GetDistanceUnit(UnitLevel.Basic);

            this.SetupScreen();
            this.Refresh();
        }

        /// <summary>
        /// Odometer start control on value change.
        /// </summary>
        /// <param name="odometerValue">
        /// The odometer value.
        /// </param>
        private void odometerStartControl_OdometerValueChange(double odometerValue)
        {
            // The value is converted before the null check. With no track group the edit is
            // dropped and nothing is stored.
            var amount = odometerValue.ToBriverenOdometerValue();

            if (this.trackGroup == null)
            {
                return;
            }
         
            // This raises OnTrackGroupOdometerStartAdjustment, which this fragment also handles to
            // write the value back into the start control.
            BriverenRepositoryService.TrackGroupOdometerStartAdjustment(this.trackGroup.TrackGroupId, amount);

            if (this.trackGroup.TrackOrigin == TrackOrigin.Planned)
            {
                // Keeps the end odometer from being set below the newly chosen start on planned
                // trips.
                this.odometerUserControl.OdometerMinValueLimit = this.odometerStartControl.OdometerValue;
            }
        }

        /// <summary>
        /// Odometer control on value change.
        /// </summary>
        /// <param name="odometerValue">
        /// The odometer value.
        /// </param>
        private void odometerUserControl_OdometerValueChange(double odometerValue)
        {
            if (this.trackGroup == null)
            {
                return;
            }

            // Force the GPS data to not overwrite the closing value.
            this.updateOdometerFromTracker = false;

            if (this.trackGroup.TrackOrigin == TrackOrigin.TrackerGpsLive)
            {
                // Before the calibration update the track's odometer start.

                // Only for new trips that were not driven too far / too long yet
                if (this.trackGroup.DistanceMeasured <= 2000
                    && this.trackGroup.DurationInSeconds <= 120)
                {
                    // The start is the entered current reading minus what has been driven so far.
                    // For example, an entered 150000 with 1200 measured gives a start of 148800,
                    // in the units ToBriverenOdometerValue produces.
                    var localOdometerStart = odometerValue.ToBriverenOdometerValue();

                    if (trackGroup.DistanceMeasured != null)
                    {
                        localOdometerStart = localOdometerStart - trackGroup.DistanceMeasured.Value;
                    }

                    BriverenRepositoryService.TrackGroupOdometerStartAdjustment(
                        this.trackGroup.TrackGroupId, 
                        localOdometerStart);
                }
            }

            // This assumes a current asset is set. The control is only shown for vehicle trips,
            // and Value throws when CurrentAssetId is null.
            var assetId = AppEnvironmentService.Instance.CurrentAssetId.Value;
            
            // The calibration is stored as the asset's odometer, so later heartbeats read the
            // corrected value back through GetCurrentAssetOdometer.
            BriverenRepositoryService.ManualAssetOdometerCalibration(assetId, odometerValue.ToBriverenOdometerValue());

            // Tracker updates of the end odometer resume only after the calibration call returns.
            // If that call throws, updates stay off.
            this.updateOdometerFromTracker = true;

            if (this.trackGroup.TrackOrigin == TrackOrigin.Planned)
            {
                // For planned trips the two controls bound each other: the start can never exceed
                // the end, and the end can never fall below the start.
                this.odometerStartControl.OdometerMaxValueLimit = this.odometerUserControl.OdometerValue;
            }
        }

        /// <summary>
        /// The stop button_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void stopButton_Click(object sender, EventArgs e)
        {
            StopTracking();
        }

        /// <summary>
        /// Raised the <see cref="OnStopTracking" /> event.
        /// </summary>
        private void StopTracking()
        {
            // Clearing the cached id makes the next SetSignalStrengthIconResource call set the
            // image again.
            this.signalStrengthIconResourceId = 0;

            // The event is copied to a local so a concurrent unsubscribe cannot null it between
            // the check and the call.
            var onStopTracking = OnStopTracking;

            if (onStopTracking != null)
                onStopTracking(this.trackGroup == null ? Guid.Empty : this.trackGroup.TrackGroupId);
        }

        /// <summary>
        /// Setups the screen.
        /// </summary>
        private void SetupScreen()
        {
            var activity = this.Activity;

            if (activity != null)
            {
                activity.RunOnUiThread(() =>
                    {
                        var tripParams = AppEnvironmentService.Instance.TripParameters;

                        if (tripParams == null)
                        {
                            return;
                        }

                        // Without GPS the destination entry is shown in place of live distance and
                        // speed. With GPS both start at zero.
                        if (!tripParams.GpsTrackingEnabled)
                        {
                            this.distanceAndSpeedLayout.Visibility = ViewStates.Gone;
                            this.addressToLayout.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            this.distanceAndSpeedLayout.Visibility = ViewStates.Visible;
                            this.addressToLayout.Visibility = ViewStates.Gone;

                            this.durationTextView.Text = 0.ToHourMinuteSecondFormat();

                            this.distanceTextView.Text =
                                Measurement.ConvertDistance(0, DistanceUnit.Meters, this.distanceUnitKilometerLike)
                                    .ToString("N1");

                            this.distanceUnitTextView.Text = 
                                Measurement.GetDistanceUnitText(this.measurementUnitSystem, UnitLevel.Basic);

                            this.speedTextView.Text = string.Format("{0:0.0}", ((ushort)0).GetSpeedFromBriverenSpeed(this.measurementUnitSystem));

                            this.speedUnitTextView.Text = Measurement.GetSpeedUnitText(this.measurementUnitSystem);
                        }
                        
                        // This uses this.Activity rather than the captured activity, and it runs
                        // after the null check on the non-UI thread.
                        this.Activity.Title = tripParams.Name;

                        // When the trip parameters have no vehicle, the non-GPS distance row is
                        // shown only when GPS tracking is disabled.
                        if (tripParams.AssetId == null)
                        {
                            this.odometerUserControl.Visibility = ViewStates.Gone;

                            if (!tripParams.GpsTrackingEnabled)
                            {
                                this.nonGpsDistanceLinearLayout.Visibility = ViewStates.Visible;
                            }
                            else
                            {
                                this.nonGpsDistanceLinearLayout.Visibility = ViewStates.Gone;
                            }
                        }
                        else
                        {
                            this.odometerUserControl.Visibility = ViewStates.Visible;
                            this.nonGpsDistanceLinearLayout.Visibility = ViewStates.Gone;
                        }

                        if ((tripParams.AttributeValueIds == null || tripParams.AttributeValueIds.Count() <= 0))
                        {
                            this.TagsUserControl.Visibility = ViewStates.Gone;
                        }
                        
                        if (AppEnvironmentService.Instance.TripPermission == Permission.Private)
                        {
                            this.privacyIconTextView.Text = "\uF023";
                        }
                        else
                        {
                            this.privacyIconTextView.Text = "\uF13E";
                        }

                        if (AppEnvironmentService.Instance.CurrentAssetId != null)
                        {
                            // GetAsset's result is used without a null check, so the asset must
                            // exist in the repository.
                            var currentAsset = 
                                BriverenRepositoryService.GetAsset(AppEnvironmentService.Instance.CurrentAssetId.Value);

                            this.vehicleTextView.Text = currentAsset.Name;
                        }
                        else
                        {
                            this.vehicleTextView.Visibility = ViewStates.Gone;
                        }
                    });
            }
        }

        /// <summary>
        /// Refreshes the screen.
        /// </summary>
        private void Refresh()
        {
            var activity = this.Activity;

            if (activity == null)
            {
                return;
            }

            // The flag is captured before the UI thread runs. A value typed after this point still
            // blocks tracker updates once the posted action runs.
            var updateOdometer = this.updateOdometerFromTracker;

            var currentVehicleOdometerValue = 0d;

            // Get values from tracker.
            var tracker = AppEnvironmentService.Instance.Tracker;
            if (tracker != null)
            {
                // Get track group...
                this.trackGroup = tracker.CurrentTrackGroup;

                // Get track point...
                this.currentTrackPoint = tracker.CurrentPoint;

                // Set the odometer...
                if (tracker.CurrentAsset != null)
                {                    
                        currentVehicleOdometerValue = tracker.GetCurrentAssetOdometer().ToLocalOdometerValue();
                }
            }

            // Nothing is drawn until the tracker has produced both a track group and a point. The
            // screen keeps the placeholders from SetupScreen until then.
            if (this.trackGroup == null || this.currentTrackPoint == null)
            {
                return;
            }

            // The tracker values are read on the calling thread, which may be a heartbeat thread.
            // Only view changes are posted to the UI thread.
            activity.RunOnUiThread(() =>
                {
                    activity.Title = this.trackGroup.NameAndPurpose;

                    // An AssetId of either null or 0 counts as a trip without a vehicle.
                    if (this.trackGroup.AssetId == null || this.trackGroup.AssetId == 0)
                    {
                        // Non-vehicle trip..
                        this.odometerUserControl.Visibility = ViewStates.Gone;
                        this.odometerStartLayout.Visibility = ViewStates.Gone;
                        if (this.trackGroup.TrackOrigin == TrackOrigin.Planned)
                        {
                            this.nonGpsDistanceLinearLayout.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            this.nonGpsDistanceLinearLayout.Visibility = ViewStates.Gone;
                        }
                    }
                    else
                    {
                        // Vehicle trip..
                        this.odometerUserControl.Visibility = ViewStates.Visible;

                        if (this.trackGroup.TrackOrigin == TrackOrigin.Planned)
                        {
                            // The label uses the environment's current asset, not
                            // trackGroup.AssetId, and requires CurrentAssetId to be non-null.
                            this.odometerStartLabelTextView.Text = 
                                BriverenRepositoryService.GetAsset(AppEnvironmentService.Instance.CurrentAssetId.Value).Name 
                                + " - " + i18n.TripInProgress_StartOdometer;

                            this.odometerStartLayout.Visibility = ViewStates.Visible;
                            this.currentOdometerTextView.Visibility = ViewStates.Gone;
                            this.endOdometerTextView.Visibility = ViewStates.Visible;

                            // The start odometer and its limits are filled only once per fragment
                            // instance. Later heartbeats must not overwrite a start the user has
                            // edited. The single & evaluates both sides, and that is harmless
                            // here.
                            if (tracker != null && tracker.CurrentAsset != null & !this.wasOdometerStartSet)
                            {
                                this.odometerStartControl.OdometerValue = trackGroup.OdometerStart.ToLocalOdometerValue();
                                // The start cannot exceed the vehicle's current tracker odometer.
                                this.odometerStartControl.OdometerMaxValueLimit = currentVehicleOdometerValue;

                                this.odometerUserControl.OdometerMinValueLimit = this.odometerStartControl.OdometerValue;

                                this.wasOdometerStartSet = true;
                            }
                        }
                        else
                        {
                            this.odometerStartLayout.Visibility = ViewStates.Gone;
                            this.currentOdometerTextView.Text = BriverenRepositoryService.GetAsset(AppEnvironmentService.Instance.CurrentAssetId.Value).Name + ": " + i18n.TripInProgress_CurrentOdometer;
                            this.currentOdometerTextView.Visibility = ViewStates.Visible;
                            this.endOdometerTextView.Visibility = ViewStates.Gone;
                        }
                    }
                    
                    // The tags control is hidden when there are no tags and shown otherwise.
                    // It starts hidden in OnCreateView.
                    if (this.trackGroup.TagValueIds.Count() <= 0)
                    {
                        this.TagsUserControl.Visibility = ViewStates.Gone;
                    }
                    else
                    {
                        this.TagsUserControl.Visibility = ViewStates.Visible;
                    }

                    if (this.trackGroup.TrackOrigin == TrackOrigin.Planned)
                    {
                        
                        // Planned trips have no GPS, so the quality icon is replaced by a fixed
                        // one.
                        this.SetSignalStrengthIconResource(Resource.Drawable.icon);
                    }
                    else
                    {
                        // Gps based trips.
                        var lastKnownPosition = AppEnvironmentService.Instance.MainLocationWatcher.LastKnownPosition;

                        if (lastKnownPosition == null)
                        {
                            this.SetSignalStrengthIconResource(Resource.Drawable.signal_strength_no_signal);
                        }
                        else if (lastKnownPosition.HorizontalAccuracy > 100)
                        {
                            this.SetSignalStrengthIconResource(Resource.Drawable.signal_strength);
                        }
                        else if (lastKnownPosition.HorizontalAccuracy > 20
                            && lastKnownPosition.HorizontalAccuracy <= 100)
                        {
                            this.SetSignalStrengthIconResource(Resource.Drawable.signal_strength_weak);
                        }
                        else
                        {
                            this.SetSignalStrengthIconResource(Resource.Drawable.signal_bars);
                        }
                    }

                    if (AppEnvironmentService.Instance.TripPermission == Permission.Private)
                    {
                        this.privacyIconTextView.Text = "\uF023";
                    }
                    else
                    {
                        this.privacyIconTextView.Text = "\uF13E";
                    }

                    if (AppEnvironmentService.Instance.CurrentAssetId != null)
                    {
                        this.vehicleTextView.Text = BriverenRepositoryService.GetAsset(AppEnvironmentService.Instance.CurrentAssetId.Value).Name;
                    }
                    else
                    {
                        this.vehicleTextView.Visibility = ViewStates.Gone;
                    }

                    this.durationTextView.Text =
                        (this.trackGroup.DurationInSeconds ?? 0).ToHourMinuteSecondFormat();

                    this.distanceTextView.Text =
                        Measurement.ConvertDistance(this.trackGroup.Distance ?? 0, DistanceUnit.Meters, this.distanceUnitKilometerLike)
                            .ToString("N1");
                    
                    this.distanceUnitTextView.Text = Measurement.GetDistanceUnitText(this.measurementUnitSystem, UnitLevel.Basic);

                    this.speedTextView.Text =
                        string.Format("{0:0.0}", (this.currentTrackPoint.Position == null ?
                            (ushort)0 : this.currentTrackPoint.Position.Speed).GetSpeedFromBriverenSpeed(this.measurementUnitSystem));
                    
                    this.speedUnitTextView.Text = Measurement.GetSpeedUnitText(this.measurementUnitSystem);  

                    // If not planned set the odometer value and keep updating it.
                    if (this.trackGroup.AssetId != null 
                        && this.trackGroup.AssetId != 0
                        && updateOdometer)
                    {
                        this.odometerUserControl.OdometerValue = currentVehicleOdometerValue;
                    }

                    // This throws if TagValueIds is null. The Count call above would already have
                    // thrown in that case.
                    TagsUserControl.AttributeValueIds = this.trackGroup.TagValueIds.ToArray();

                    // Planned trips replace live distance and speed with the destination entry.
                    // This overrides the layout that SetupScreen chose from the trip parameters.
                    if (this.trackGroup.TrackOrigin == TrackOrigin.Planned)
                    {
                        this.distanceAndSpeedLayout.Visibility = ViewStates.Gone;
                       
                        this.addressToLayout.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        this.distanceAndSpeedLayout.Visibility = ViewStates.Visible;
                        
                        this.addressToLayout.Visibility = ViewStates.Gone;
                    }
                });
        }

        /// <summary>
        /// Sets the signal strength icon resource.
        /// </summary>
        /// <param name="resourceId">
        /// The resource id.
        /// </param>
        private void SetSignalStrengthIconResource(int resourceId)
        {
            // SetImageResource is called only when the icon changes, to avoid reloading the
            // drawable every heartbeat. A reset id of 0 forces a reload.
            if (this.signalStrengthIcon.Drawable == null || this.signalStrengthIconResourceId != resourceId)
            {
                this.signalStrengthIcon.SetImageResource(resourceId);
                this.signalStrengthIconResourceId = resourceId;
            }
        }

        /// <summary>
        /// The on resume.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            // Events are hooked before Refresh so heartbeats arriving during the first draw are
            // not missed.
            this.HookEvents();

            this.measurementUnitSystem = AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.MeasurementUnit;

            this.distanceUnitKilometerLike = this.measurementUnitSystem.GetDistanceUnit(UnitLevel.Basic);

            this.Refresh();

            // Restores destination and distance saved by OnPause or OnTrackingWillStop, in case
            // the activity was recreated.
            var posParams = BriverenRepositoryService.GetTrackerStartEndPositionParameters();

            if (posParams != null)
            {
                this.locationToControl.CustomAddress = posParams.Value.CustomAddress;

                this.locationToControl.Position = posParams.Value.Position;

                this.locationToControl.ReverseGeocoding = posParams.Value.ReverseGeocoding;

                this.locationToControl.TaskTokenId = posParams.Value.PositionTokenId;

                this.locationToControl.Refresh();

                // A missing distance is shown as 0.
                this.nonGpsDistanceControl.OdometerValue =
                    (((long?)posParams.Value.Distance) ?? 0).ToLocalOdometerValue();
            }
        }

        /// <summary>
        /// The on pause.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            this.UnhookEvents();

            // The cached ids are cleared so that after resume the icons are set again on the new
            // drawing pass.
            this.privacyIconResourceId = 0;
            this.signalStrengthIconResourceId = 0;

            // Save parameters in case the Activity is killed.
            if (trackGroup != null 
                && trackGroup.TrackOrigin == TrackOrigin.Planned
                && trackGroup.LastTrack.EndCutReason != CutReason.MilesAndTagsPageFinish)
            {
                SaveTrackerEndParameters();   
            }
        }

        public void SaveTrackerEndParameters()
        {
            if (this.trackGroup == null)
            {
                return;
            }

            int? distance = null;

            // A distance is stored only for trips without a vehicle, where it comes from the
            // non-GPS distance control. Vehicle trips save null.
            if (trackGroup.AssetId == null)
            {
                // The cast to int truncates the converted value.
                distance = (int)nonGpsDistanceControl.OdometerValue.ToBriverenOdometerValue();
            }

            BriverenRepositoryService.PutTrackerEndParameters(
                new TrackerStartEndPositionParameters
                {
                    CustomAddress = this.locationToControl.CustomAddress,
                    PositionTokenId = this.locationToControl.TaskTokenId,
                    Position = this.locationToControl.Position,
                    ReverseGeocoding = this.locationToControl.ReverseGeocoding,
                    Distance = distance
                });
        }

        /// <summary>
        /// Hooks the events.
        /// </summary>
        public void HookEvents()
        {
            // Only one fragment instance is subscribed at a time. Hooking a new instance first
            // unhooks the previous one, so the static handlers never point at two screens.
            lock (eventHookLock)
            {
                if (HookedInstance != null)
                {
                    HookedInstance.UnhookEvents();
                    HookedInstance = null;
                }

                HookedInstance = this;

                // These are static or singleton events, so a missed unhook would keep this
                // fragment alive and refreshing after it is gone.
                Tracker.OnHeartBeat += Tracker_OnHeartBeat;
                AppEnvironmentService.Instance.OnTrackingWillStop += AppEnvironmentService_OnTrackingWillStop;
                BriverenRepositoryService.OnTrackGroupOdometerStartAdjustment += BriverenRepositoryService_OnTrackGroupOdometerStartAdjustment;
                AppEnvironmentService.Instance.OnStartStopCompleted += Instance_OnStartStopCompleted;
            }
        }

        private void Instance_OnStartStopCompleted(bool stopped)
        {
            // Stopping from elsewhere raises OnStopTracking too, so listeners react the same way
            // as when the stop button is pressed.
            if (stopped)
            {
                StopTracking();
            }
        }

        /// <summary>
        /// Called when [BriverenRepositoryService_TrackGroupOdometerStartAdjustment].
        /// </summary>
        /// <param name="trackGroupId">The track group identifier.</param>
        /// <param name="odometer">The odometer.</param>
        private void BriverenRepositoryService_OnTrackGroupOdometerStartAdjustment(
            Guid trackGroupId,
            long odometer, 
            int updatedOnSutc)
        {
            // The controls are null before OnCreateView. The handler also assumes trackGroup is
            // loaded.
            if (this.odometerStartControl != null && this.odometerUserControl != null)
            {
                this.odometerStartControl.OdometerValue = odometer.ToLocalOdometerValue();

                if (this.trackGroup.TrackOrigin == TrackOrigin.Planned)
                {
                    this.odometerUserControl.OdometerMinValueLimit = odometer.ToLocalOdometerValue();
                }
            }
        }

        /// <summary>
        /// Called when [AppEnvironmentService_OnTrackingWillStop].
        /// </summary>
        private void AppEnvironmentService_OnTrackingWillStop()
        {
            SaveTrackerEndParameters();
        }

        /// <summary>
        /// Unhooks the events.
        /// </summary>
        public void UnhookEvents()
        {
            // Unhooking a handler that is not attached is a no-op for C# events, so calling this
            // twice does no harm.
            lock (eventHookLock)
            {
                Tracker.OnHeartBeat -= Tracker_OnHeartBeat;
                AppEnvironmentService.Instance.OnTrackingWillStop -= AppEnvironmentService_OnTrackingWillStop;
                BriverenRepositoryService.OnTrackGroupOdometerStartAdjustment -=
                    BriverenRepositoryService_OnTrackGroupOdometerStartAdjustment;
                AppEnvironmentService.Instance.OnStartStopCompleted -= Instance_OnStartStopCompleted;
            }
        }

        /// <summary>
        /// Handles the event
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="point">The point.</param>
        private void Tracker_OnHeartBeat(Tracker sender, TrackPoint point)
        {
            // Runs on whatever thread raises the heartbeat. Refresh posts its view changes to the
            // UI thread.
            this.Refresh();
        }

        /// <summary>
        /// The on create options menu.
        /// </summary>
        /// <param name="menu">
        /// The menu.
        /// </param>
        /// <param name="menuInflater">
        /// The menu inflater.
        /// </param>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater menuInflater)
        {
            menuInflater.Inflate(Resource.Menu.TripInProgressMenu, menu);
            var stopMenuItem = menu.FindItem(Resource.Id.tripInProgressStopTripMenuItem);

            // The stop icon is drawn from the icon font at size 44 with padding 3, in white.
            var menuIcon = ClientUtil.GetIconFromFont(
                               "\uE176",
                               FontType.Icons,
                               44,
                               3,
                               Resources.GetColor(Resource.Color.White));

            stopMenuItem.SetIcon(menuIcon);

            base.OnCreateOptionsMenu(menu, menuInflater);
        }

        /// <summary>
        /// The on options item selected.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <returns>
        /// A value indicating whether the item was handled.
        /// </returns>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.tripInProgressStopTripMenuItem:

                    this.StopTracking();

                    return true;
            }

            // Other items go to the base handling.
            return base.OnOptionsItemSelected(item);
        }
        #endregion
    }
}
