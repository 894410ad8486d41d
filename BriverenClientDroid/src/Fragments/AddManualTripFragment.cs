/*
 * Lets the user enter a trip by hand (name, tags, purpose, vehicle, start and end date and time,
 * odometer readings or a plain distance, origin and destination), then validates it and inserts it
 * as a track group through the repository service. The picker dialogs write the date and time
 * parts into nullable int fields, and SaveTrip reads and checks those fields later. The save
 * button only raises OnSaveTrip. The public SaveTrip method does the validation and insert
 * whenever it is called, returning false after showing an error dialog.
 * SetParametersFromTrackGroup can prefill the form from a stored trip once the view exists.
 */
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Text.Format;
using Android.Util;
using Android.Views;
using Android.Widget;
using Briveren.Client.Data.Model;
using Briveren.Client.Droid.Activities;
using Briveren.Client.Droid.Services;
using Briveren.Client.Droid.UserControls;
using Briveren.Client.Services;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Data.General;
using Briveren.Data.Tracking;
using Briveren.Cyradex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Briveren.Client.Droid.Fragments
{
    public class AddManualTripFragment : BriverenFragmentBase
    {
        /// <summary>
        /// Each date or time part stays null until its picker callback sets it, and the callback
        /// sets all parts of the group together. That is why SaveTrip only tests yearStart,
        /// hourStart, yearEnd and hourEnd for null. Months are stored 1-based.
        /// </summary>
        private int? hourStart;
        private int? minuteStart;
        private int? yearStart;
        private int? monthStart;
        private int? dayStart;
        private int? hourEnd;
        private int? minuteEnd;
        private int? yearEnd;
        private int? monthEnd;
        private int? dayEnd;
        /// <summary>
        /// Kept in a field because OnCreateView must configure it on the freshly inflated view,
        /// before the fragment's View property returns that view.
        /// </summary>
        private TripPurposeSelectorControl _tripPurposeSelectorControl;

        /// <summary>
        /// Used as the trip's permission on save. SaveTrip overwrites it when the chosen purpose
        /// has a visibility mapping, and the new value stays on this instance for later saves.
        /// </summary>
        private Permission visibilityPermission = Permission.affiliate;
        public delegate void OnSaveTripHandler();
        /// <summary>
        /// Raised by the save button. Subscribers decide when to call SaveTrip.
        /// </summary>
        public event OnSaveTripHandler OnSaveTrip;

        /// <summary>
        /// Each of these properties runs FindViewById on the fragment's view at every access, so
        /// they only work after OnCreateView has returned a view.
        /// </summary>
        private LocationControl LocationFromControl
        {
            get { return View.FindViewById<LocationControl>(Resource.Id.locationFromControl); }
        }

        private LocationControl LocationToControl
        {
            get { return View.FindViewById<LocationControl>(Resource.Id.locationToControl); }
        }

        internal AutoCompleteTextView TripNameEditText { get { return View.FindViewById<AutoCompleteTextView>(Resource.Id.TripNameEditText); } }
        internal TagsControl TagsControl { get { return View.FindViewById<TagsControl>(Resource.Id.tagsControl); } }
        internal OdometerControl OdometerStartControl { get { return View.FindViewById<OdometerControl>(Resource.Id.odometerStartControl); } }
        internal OdometerControl OdometerEndControl { get { return View.FindViewById<OdometerControl>(Resource.Id.odometerEndControl); } }
        internal LinearLayout DistanceLinearLayout { get { return View.FindViewById<LinearLayout>(Resource.Id.distanceLinearLayout); } }
        internal OdometerControl DistanceControl { get { return View.FindViewById<OdometerControl>(Resource.Id.distanceControl); } }
        internal Button SaveButton { get { return View.FindViewById<Button>(Resource.Id.SaveButton); } }
        internal VehicleSelectorControl VehicleSelectorControl { get { return View.FindViewById<VehicleSelectorControl>(Resource.Id.vehicleSelectorControl); } }
        internal EditText StartTimeEditText { get { return View.FindViewById<EditText>(Resource.Id.startTimeEditText); } }
        internal EditText StartDateEditText { get { return View.FindViewById<EditText>(Resource.Id.startDateEditText); } }
        internal EditText EndTimeEditText { get { return View.FindViewById<EditText>(Resource.Id.endTimeEditText); } }
        internal EditText EndDateEditText { get { return View.FindViewById<EditText>(Resource.Id.endDateEditText); } }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Started before inflation. Its result is applied through RunOnUiThread, and that
            // posted callback runs on the UI thread after this method has returned the view.
            InitAutoComplete();

            var view = inflater.Inflate(Resource.Layout.AddManualTripFragment, container, false);
            _tripPurposeSelectorControl = view.FindViewById<TripPurposeSelectorControl>(Resource.Id.tripPurposeSelectorControl);
            _tripPurposeSelectorControl.Init();

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            SaveButton.Click += SaveButton_Click;

            // Each odometer bounds the other: a new start reading becomes the end control's
            // minimum, and a new end reading becomes the start control's maximum.
            OdometerStartControl.OdometerValueChange += new OdometerControl.OdometerValueChangeHandler(OdometerStartControl_OdometerValueChange);
            OdometerEndControl.OdometerValueChange += new OdometerControl.OdometerValueChangeHandler(OdometerEndControl_OdometerValueChange);

            EndTimeEditText.Click += EndTimeEditText_Click;
            EndDateEditText.Click += EndDateEditText_Click;

            StartTimeEditText.Click += StartTimeEditText_Click;
            StartDateEditText.Click += StartDateEditText_Click;

            // Starts on the current vehicle with its odometer hidden. Every later vehicle change
            // switches between the odometer inputs and the distance input.
            VehicleSelectorControl.UseCurrentVehicle = true;
            VehicleSelectorControl.ShowOdometer = false;
            VehicleSelectorControl.SelectedVehicleChanged += new VehicleSelectorControl.SelectedVehicleChangedHandler(delegate (int? assetId)
            {
                RefreshOdomterDistanceLayout();
            });

            VehicleSelectorControl.RefreshFromStorage();

            LocationFromControl.DestinationType = PositionTaskType.Origin;
            LocationToControl.DestinationType = PositionTaskType.Destination;
        }

        /// <summary>
        /// Copies name, tags, purpose, vehicle, distance or odometers, and both locations from the
        /// stored group, and returns without changes if the group isn't found. Dates and times are
        /// not filled, so the user must still pick them before SaveTrip accepts the form.
        /// </summary>
        public void SetParametersFromTrackGroup(Guid trackGroupId)
        {
            TrackGroup trackGroup = BriverenRepositoryService.GetTrackGroup(trackGroupId, true, true);
            if (trackGroup == null)
                return;

            TripNameEditText.Text = trackGroup.Name;

            TagsControl.AttributeValueIds = trackGroup.TagValueIds.ToArray();

            _tripPurposeSelectorControl.SelectedPurposeId = trackGroup.PurposeId;

            // Switches off the current vehicle so the trip's own asset is shown, then relays the
            // inputs because that asset id may be null.
            VehicleSelectorControl.UseCurrentVehicle = false;
            VehicleSelectorControl.AssetId = trackGroup.AssetId;
            VehicleSelectorControl.RefreshFromStorage();

            RefreshOdomterDistanceLayout();

            // A null distance shows as 0. Otherwise the value is truncated to long before being
            // converted to local units.
            DistanceControl.OdometerValue = trackGroup.Distance == null ? 0 : ((long)trackGroup.Distance.Value).ToLocalOdometerValue();
            // Odometers are copied only when the trip has a vehicle, meaning a non-null and
            // non-zero asset id.
            if (trackGroup.AssetId != null && trackGroup.AssetId != 0)
            {
                OdometerStartControl.OdometerValue = trackGroup.OdometerStart.ToLocalOdometerValue();
                OdometerEndControl.OdometerValue = trackGroup.OdometerEnd.ToLocalOdometerValue();
            }

            LocationFromControl.CustomAddress = trackGroup.TrackGroupInfo.CustomAddressFrom;
            // The origin takes reverse geocoding from the first track with a valid position, a
            // place only when placeFromId is set, and the position from the first track point that
            // has one. Any missing piece is left null.
            LocationFromControl.ReverseGeocoding = (trackGroup.FirstTrackWithValidPosition == null) ? null : trackGroup.FirstTrackWithValidPosition.ReverseGeocodingFrom;
            LocationFromControl.Place = (!trackGroup.placeFromId.HasValue) ? null : BriverenRepositoryService.GetPlace(trackGroup.placeFromId.Value);
            TrackPoint firstTrackPoint = BriverenRepositoryService.GetTrackGroupFirstTrackPointWithPosition(trackGroup);
            Position locationFromPosition = null;
            if (firstTrackPoint != null)
            {
                locationFromPosition = firstTrackPoint.Position;
            }
            LocationFromControl.Position = locationFromPosition;
            LocationFromControl.DestinationType = PositionTaskType.Origin;
            LocationFromControl.Refresh();

            LocationToControl.CustomAddress = trackGroup.TrackGroupInfo.CustomAddressTo;
            // Mirrors the origin setup, using the last track and last track point with a position.
            LocationToControl.ReverseGeocoding = (trackGroup.LastTrackWithValidPosition == null) ? null : trackGroup.LastTrackWithValidPosition.ReverseGeocodingTo;
            LocationToControl.Place = (!trackGroup.placeToId.HasValue) ? null : BriverenRepositoryService.GetPlace(trackGroup.placeToId.Value);
            TrackPoint lastTrackPoint = BriverenRepositoryService.GetTrackGroupLastTrackPointWithPosition(trackGroup);
            Position locationToPosition = null;
            if (lastTrackPoint != null)
            {
                locationToPosition = lastTrackPoint.Position;
            }
            LocationToControl.Position = locationToPosition;
            LocationToControl.DestinationType = PositionTaskType.Destination;
            LocationToControl.Refresh();
        }

        /// <summary>
        /// Fetches previous trip names on a background task. Only when the task completes without
        /// fault or cancellation are they attached to the name field through an ArrayAdapter on the
        /// UI thread. A null or empty array leaves the field without suggestions.
        /// </summary>
        private void InitAutoComplete()
        {
            string[] names = null;

            Task t = new Task(() =>
            {
                names = BriverenRepositoryService.GetTripNamesForAutocomplete(null);
            });

            t.ContinueWith(cont =>
            {
                Activity.RunOnUiThread(() =>
                {
                    try
                    {
                        if (names != null)
                        {
                            if (names.Length != 0)
                            {

                                ArrayAdapter adapter = new ArrayAdapter(AuthorizedActivityBase.BaseActivity, Android.Resource.Layout.SimpleDropDownItem1Line, names);
                                TripNameEditText.Adapter = adapter;
                                TripNameEditText.Threshold = 0;
                            }
                        }
                    }
                    catch { }
                });
            }, TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.NotOnFaulted);

            t.Start();
        }

        #region Time and date pickers

        private void StartDateEditText_Click(object sender, EventArgs e)
        {
            // The picker uses 0-based months, so 1 is added when storing and subtracted when
            // reopening. For example, picker month 0 is stored as monthStart 1 and passed back as
            // 0. The 1:01:01 time only serves to build a DateTime for display.
            DatePickerFragment frag = new DatePickerFragment((y, m, d) =>
            {
                yearStart = y;
                monthStart = m + 1;
                dayStart = d;
                var tripstarttime = new DateTime(yearStart.Value, monthStart.Value, dayStart.Value, 1, 1, 1);
                StartDateEditText.Text = tripstarttime.ToAndroidShortDateString(Activity);

                // When no end date was picked yet, the start date is copied to it, so a same-day
                // trip needs only one date pick.
                if (yearEnd == null)
                {
                    yearEnd = yearStart;
                    monthEnd = monthStart;
                    dayEnd = dayStart;
                    var tripendtime = new DateTime(yearEnd.Value, monthEnd.Value, dayEnd.Value, 1, 1, 1);
                    EndDateEditText.Text = tripendtime.ToAndroidShortDateString(Activity);
                }
            },
            yearStart, monthStart == null ? (int?)null : monthStart.Value - 1, dayStart);

            // All four picker dialogs share the tag "timePicker".
            frag.Show(FragmentManager, "timePicker");
        }

        private void StartTimeEditText_Click(object sender, EventArgs e)
        {
            var frag = new TimePickerFragment((h, m) =>
                {
                    SetStartTime(h, m);

                },
           hourStart, minuteStart);

            frag.Show(FragmentManager, "timePicker");
        }

        /// <summary>
        /// The fixed date only carries h and m for formatting. With the 24-hour setting the
        /// culture's short time is used, otherwise "h:mm tt". For example, h=14 and m=5 give "2:05
        /// PM" in an English culture. The fields are set after the text.
        /// </summary>
        private void SetStartTime(int h, int m)
        {
            var tripstarttime = new DateTime(2000, 1, 1, h, m, 0);

            string timeString;
            if (DateFormat.Is24HourFormat(Activity))
                timeString = tripstarttime.ToShortTimeString();
            else
                timeString = tripstarttime.ToString("h:mm tt");

            StartTimeEditText.Text = timeString;
            hourStart = h;
            minuteStart = m;
        }

        private void EndDateEditText_Click(object sender, EventArgs e)
        {
            // Same 0-based month handling as the start date, with no copy back to the start.
            DatePickerFragment frag = new DatePickerFragment((y, m, d) =>
            {
                yearEnd = y;
                monthEnd = m + 1;
                dayEnd = d;
                var tripendtime = new DateTime(yearEnd.Value, monthEnd.Value, dayEnd.Value, 1, 1, 1);
                EndDateEditText.Text = tripendtime.ToAndroidShortDateString(Activity);
            },
            yearEnd, monthEnd == null ? (int?)null : monthEnd.Value - 1, dayEnd);

            frag.Show(FragmentManager, "timePicker");
        }

        private void EndTimeEditText_Click(object sender, EventArgs e)
        {
            var frag = new TimePickerFragment((h, m) =>
            {
                SetEndTime(h, m);

            },
           hourEnd, minuteEnd);

            frag.Show(FragmentManager, "timePicker");
        }

        /// <summary>
        /// Same formatting as SetStartTime, applied to the end time field and the end hour and
        /// minute.
        /// </summary>
        private void SetEndTime(int h, int m)
        {
            var tripstarttime = new DateTime(2000, 1, 1, h, m, 0);

            string timeString;
            if (DateFormat.Is24HourFormat(Activity))
                timeString = tripstarttime.ToShortTimeString();
            else
                timeString = tripstarttime.ToString("h:mm tt");

            EndTimeEditText.Text = timeString;
            hourEnd = h;
            minuteEnd = m;
        }
        #endregion

        #region Odometer
        void OdometerStartControl_OdometerValueChange(double odometerValue)
        {
            OdometerEndControl.OdometerMinValueLimit = odometerValue;
        }

        void OdometerEndControl_OdometerValueChange(double odometerValue)
        {
            OdometerStartControl.OdometerMaxValueLimit = odometerValue;
        }

        #endregion

        /// <summary>
        /// Only notifies subscribers. Nothing is validated or stored here.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            if (OnSaveTrip != null)
                OnSaveTrip();
        }

        /// <summary>
        /// With no vehicle only the distance input is shown. With a vehicle the start and end
        /// odometers are shown and the distance layout is hidden.
        /// </summary>
        private void RefreshOdomterDistanceLayout()
        {
            if (VehicleSelectorControl.AssetId == null)
            { //no vehicle selected, we want to enter just distance
                OdometerStartControl.Visibility = ViewStates.Gone;
                OdometerEndControl.Visibility = ViewStates.Gone;
                DistanceLinearLayout.Visibility = ViewStates.Visible;
            }
            else
            { //vehicle selected, we want to enter odometers
                OdometerStartControl.Visibility = ViewStates.Visible;
                OdometerEndControl.Visibility = ViewStates.Visible;
                DistanceLinearLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: name, start date, start time, end date, end time, time
        /// order, then odometers. The first failure shows a dialog and returns false with nothing
        /// stored. On success the trip is inserted under a new Guid, the location controls are
        /// linked to its first and last tracks, reverse geocoding may be requested, a sync runs,
        /// and true is returned.
        /// </summary>
        public bool SaveTrip()
        {
            int? distance = null;
            long? odometerStart = null;
            long? odometerEnd = null;

            #region Validation code
            if (string.IsNullOrWhiteSpace(TripNameEditText.Text))
            {
                ReportValidationError(GetString(Resource.String.Error_MissingTripName));
                return false;
            }

            if (yearStart == null)
            {
                ReportValidationError(GetString(Resource.String.Error_MissingStartDate));
                return false;
            }

            if (hourStart == null)
            {
                ReportValidationError(GetString(Resource.String.Error_MissingStartTime));
                return false;
            }

            if (yearEnd == null)
            {
                ReportValidationError(GetString(Resource.String.Error_MissingEndDate));
                return false;
            }

            if (hourEnd == null)
            {
                ReportValidationError(GetString(Resource.String.Error_MissingEndTime));
                return false;
            }

            // Both ends are built in local time and converted to UTC before comparing, so equal
            // start and end times pass.
            DateTime startDateTime = new DateTime(yearStart.Value, monthStart.Value, dayStart.Value, hourStart.Value, minuteStart.Value, 0, DateTimeKind.Local).ToUniversalTime();
            DateTime endDateTime = new DateTime(yearEnd.Value, monthEnd.Value, dayEnd.Value, hourEnd.Value, minuteEnd.Value, 0, DateTimeKind.Local).ToUniversalTime();

            if (startDateTime > endDateTime)
            {
                ReportValidationError(GetString(Resource.String.Error_EndTimeBeforeStartTime));
                return false;
            }


            // Controls still in edit mode commit their typed text first, so OdometerValue reflects
            // what the user entered.
            if (OdometerStartControl.IsInEditMode)
                OdometerStartControl.SaveOdometerValue();
            if (OdometerEndControl.IsInEditMode)
                OdometerEndControl.SaveOdometerValue();
            if (DistanceControl.IsInEditMode)
                DistanceControl.SaveOdometerValue();

            // Exactly one of the two is filled: odometers when a vehicle is chosen, otherwise
            // distance. The other stays null, and a null distance is sent as 0.
            if (VehicleSelectorControl.AssetId != null)
            {//a vehicle was selected, check odometers

                odometerStart = OdometerStartControl.OdometerValue.ToBriverenOdometerValue();
                odometerEnd = OdometerEndControl.OdometerValue.ToBriverenOdometerValue();

                if (odometerEnd < odometerStart)
                {
                    ReportValidationError(GetString(Resource.String.Error_OutOfBoundsOdometerEnd));
                    return false;
                }
            }
            else
            {//no vehicle selected, take distance
                // The converted value is cast to int, which truncates it.
                distance = (int)DistanceControl.OdometerValue.ToBriverenOdometerValue();
            }
            #endregion

            //insert
            var trackGroupId = Guid.NewGuid();

            // Tags and the purpose id travel together in this one array. The purpose is appended
            // last when one is chosen.
            List<int> attributeValueIds = new List<int>();
            if (TagsControl.AttributeValueIds != null && TagsControl.AttributeValueIds.Any())
            {
                attributeValueIds.AddRange(TagsControl.AttributeValueIds);
            }

            if (_tripPurposeSelectorControl.SelectedPurposeId != null)
            {
                attributeValueIds.Add(_tripPurposeSelectorControl.SelectedPurposeId.Value);
                var purposePrivacy = BriverenRepositoryService.GetPurposeVisibilityMapping(_tripPurposeSelectorControl.SelectedPurposeId.Value);
                if (purposePrivacy != null)
                {
                    this.visibilityPermission = purposePrivacy.Permission;
                }
            }

            BriverenRepositoryService.InsertManualTrackGroup(
                trackGroupId: trackGroupId,
                name: TripNameEditText.Text,
                distance: distance ?? 0,
                permission: visibilityPermission,
                startedOnSutc: startDateTime.ToCyradexTime(),
                finishedOnSutc: endDateTime.ToCyradexTime(),
                assetId: VehicleSelectorControl.AssetId,
                odometerStart: odometerStart,
                odometerEnd: odometerEnd,
                attributeValueIds: attributeValueIds.ToArray(),
                customAddressFrom: LocationFromControl.CustomAddress,
                customAddressTo: LocationToControl.CustomAddress,
                positionFrom: LocationFromControl.Position,
                reverseGeocodingFrom: LocationFromControl.ReverseGeocoding,
                positionTo: LocationToControl.Position,
                reverseGeocodingTo: LocationToControl.ReverseGeocoding
                );
            // Reloads the group right after the insert to get its first and last track ids for the
            // location controls.
            var newTrackGroup = BriverenRepositoryService.GetTrackGroup(trackGroupId, false, false);

            LocationFromControl.TrackId = newTrackGroup.FirstTrack.TrackId;
            LocationToControl.TrackId = newTrackGroup.LastTrack.TrackId;

            // A chosen place on either end triggers a check for items that still need reverse
            // geocoding.
            if (LocationFromControl.Place != null || LocationToControl.Place != null)
            {// we got a place, we must force requesting reverse geocoding
                ReverseGeocodingManager.CheckForNonGeocodedItemsAsync();
            }

            AppEnvironmentService.Instance.ExplicitSync();
            return true;
        }

        /// <summary>
        /// Shows a modal, non-cancelable message whose OK button only closes it.
        /// </summary>
        private void ReportValidationError(string message)
        {
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Activity);
            alert.SetMessage(message);
            alert.SetCancelable(false);
            alert.SetPositiveButton(GetString(Resource.String.Ok), delegate(object sender, DialogClickEventArgs e)  {});
            alert.Show();
        }
    }
}
