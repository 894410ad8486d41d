/*
 * Lets the user edit a recorded trip: its name with autocomplete suggestions, tags, purpose,
 * odometer readings or distance, and start and end addresses. InitializeFragment copies a
 * TrackGroup into the controls. It picks odometer or distance fields by whether the trip has an
 * asset, and free-text or location controls by whether the trip came from iOS. The save button
 * only raises OnSaveTrip. SaveTripChanges, called separately, reads the controls back, commits
 * pending odometer edits, passes everything to UpdateTrackGroup and requests a sync.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briveren.Client.Data.Model;
using Briveren.Client.Droid.Activities;
using Briveren.Client.Droid.UserControls;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Data.General;
using Briveren.Client.Localization;
using System.Threading.Tasks;
using System.Collections.Generic;
using Briveren.Client.Services;

namespace Briveren.Client.Droid.Fragments
{
    public class EditTripFragment : BriverenFragmentBase
    {
        #region Events
        public delegate void OnSaveTripHandler();
        /// <summary>
        /// Raised by the save button; the fragment writes nothing on its own when this fires.
        /// </summary>
        public event OnSaveTripHandler OnSaveTrip;
        #endregion

        #region Properties
        /// <summary>
        /// The trip being edited. It is set only by InitializeFragment and read by SaveTripChanges,
        /// which needs it to be non-null.
        /// </summary>
        public TrackGroup TrackGroup { get; set; }
        TripPurposeSelectorControl tripPurposeSelectorControl;

        /// <summary>
        /// These properties search the view tree through Fragment.View on every access. They work
        /// only after OnCreateView has returned a view and until that view is destroyed.
        /// </summary>
        private LocationControl LocationFromControl => View.FindViewById<LocationControl>(Resource.Id.tripFromControl);

        private LocationControl LocationToControl =>  View.FindViewById<LocationControl>(Resource.Id.tripToControl);

        internal AutoCompleteTextView TripNameEditText =>  View.FindViewById<AutoCompleteTextView>(Resource.Id.tripNameEditText);

        internal TagsControl TagsControl => View.FindViewById<TagsControl>(Resource.Id.tagsControl1);

        internal OdometerControl OdometerStartControl => View.FindViewById<OdometerControl>(Resource.Id.tripOdometerStart);

        internal OdometerControl OdometerEndControl => View.FindViewById<OdometerControl>(Resource.Id.tripOdometerEnd);

        internal LinearLayout DistanceLinearLayout => View.FindViewById<LinearLayout>(Resource.Id.DistanceLinearLayout);
        internal OdometerControl DistanceControl => View.FindViewById<OdometerControl>(Resource.Id.tripDistance);

        internal EditText CustomAddressFromEditText => View.FindViewById<EditText>(Resource.Id.tripCustomAddressFromEditText);

        internal EditText CustomAddressToEditText => View.FindViewById<EditText>(Resource.Id.tripCustomAddressToEditText);

        internal Button SaveButton => View.FindViewById<Button>(Resource.Id.tagsControlSave);

        #endregion


        /// <summary>
        /// Autocomplete names start loading before inflation and are bound later by a continuation,
        /// not here.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            InitAutoComplete();

            var rootView = inflater.Inflate(Resource.Layout.EditTrip, container, false);
            tripPurposeSelectorControl = rootView.FindViewById<TripPurposeSelectorControl>(Resource.Id.tripPurposeSelectorControl);
            tripPurposeSelectorControl.Init();
            return rootView;
        }

        /// <summary>
        /// Event wiring happens here rather than in OnCreateView because the lookup properties need
        /// Fragment.View, which is set only after OnCreateView returns.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            SaveButton.Click += SaveButton_Click;

            // The two handlers keep the start reading no greater than the end. For example,
            // entering a start of 1200 makes 1200 the end control's minimum, and an end of 1350
            // makes 1350 the start's maximum.
            OdometerStartControl.OdometerValueChange += OdometerStartControl_OdometerValueChange;
            OdometerEndControl.OdometerValueChange += OdometerEndControl_OdometerValueChange;
        }

        /// <summary>
        /// Fetches trip names on a background task and binds them to the name field on the UI
        /// thread.
        /// </summary>
        private void InitAutoComplete()
        {
            // get purposes
            string[] names = null;

            // names is captured by both the task and its continuation. The continuation runs only
            // after the task finishes, so it sees the assigned array.
            var task = new Task(() =>
            {
                names = BriverenRepositoryService.GetTripNamesForAutocomplete();

            });
            // OnlyOnRanToCompletion skips binding entirely when the fetch throws.
            task.ContinueWith((t) =>
            {
                Activity.RunOnUiThread(() =>
                {
                    // Any exception while binding is discarded, which leaves the name field
                    // working as plain text without suggestions.
                    try
                    {
                        // A null or empty name list leaves the field without an adapter.
                        if (names != null && names.Length > 0)
                        {
                            var adapter = new ArrayAdapter(AuthorizedActivityBase.BaseActivity, Android.Resource.Layout.SimpleDropDownItem1Line, names);
                            TripNameEditText.Adapter = adapter;
                            TripNameEditText.Threshold = 0;
                        }
                    }
                    catch
                    {
                    }
                });

            }, TaskContinuationOptions.OnlyOnRanToCompletion);


            task.Start();


        }

        #region Odometer
        private void OdometerStartControl_OdometerValueChange(double odometerValue)
        {
            OdometerEndControl.OdometerMinValueLimit = odometerValue;
        }

        private void OdometerEndControl_OdometerValueChange(double odometerValue)
        {
            OdometerStartControl.OdometerMaxValueLimit = odometerValue;
        }
        #endregion

        #region Trip actions
        private void SaveButton_Click(object sender, System.EventArgs e)
        {
            if (OnSaveTrip != null)
            {
                OnSaveTrip();
            }
        }
        #endregion

        #region General
        /// <summary>
        /// A repeat call with the same TrackGroupId returns at once, so edits made in the controls
        /// since the first call are not overwritten. This method needs the view to exist, since
        /// every control is reached through Fragment.View.
        /// </summary>
        public void InitializeFragment(TrackGroup trackGroup)
        {
            if (TrackGroup != null && TrackGroup.TrackGroupId == trackGroup.TrackGroupId)
            {
                return;
            }

            this.TrackGroup = trackGroup;

            // Trips with an asset are edited by start and end odometer readings. Trips without one
            // are edited by a single distance value, which SaveTripChanges then sends.
            if (TrackGroup.AssetId != null)
            {
                OdometerStartControl.Visibility = ViewStates.Visible;
                OdometerEndControl.Visibility = ViewStates.Visible;
                DistanceLinearLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                OdometerStartControl.Visibility = ViewStates.Gone;
                OdometerEndControl.Visibility = ViewStates.Gone;
                DistanceLinearLayout.Visibility = ViewStates.Visible;
            }

            TripNameEditText.Text = TrackGroup.Name;
            TagsControl.AttributeValueIds = TrackGroup.TagValueIds.ToArray();
            tripPurposeSelectorControl.SelectedPurposeId = trackGroup.PurposeId;

            OdometerStartControl.OdometerValue = TrackGroup.OdometerStart.ToLocalOdometerValue();

            // The cross limits are set from the stored readings, so the start-not-above-end rule
            // holds before the user edits anything.
            OdometerStartControl.OdometerMaxValueLimit = TrackGroup.OdometerEnd.ToLocalOdometerValue();
            OdometerEndControl.OdometerValue = TrackGroup.OdometerEnd.ToLocalOdometerValue();
            OdometerEndControl.OdometerMinValueLimit = TrackGroup.OdometerStart.ToLocalOdometerValue();
            // A missing distance shows 0. A stored distance is truncated to a whole number before
            // conversion, so 12345.8 becomes 12345.
            DistanceControl.OdometerValue = TrackGroup.Distance != null ? ((long)TrackGroup.Distance.Value).ToLocalOdometerValue() : 0;


            // iOS trips get free-text address fields. The location controls are hidden but still
            // receive positions and reverse geocoding, because SaveTripChanges passes those values
            // for every trip.
            if (TrackGroup == null || TrackGroup.TrackOrigin == TrackOrigin.IOs)
            {
                CustomAddressFromEditText.Visibility = ViewStates.Visible;
                CustomAddressToEditText.Visibility = ViewStates.Visible;

                LocationFromControl.Visibility = ViewStates.Gone;
                LocationToControl.Visibility = ViewStates.Gone;

                CustomAddressFromEditText.Text = TrackGroup.AddressFrom;
                CustomAddressToEditText.Text = TrackGroup.AddressTo;

                LocationFromControl.ReverseGeocoding = trackGroup.FirstTrack.ReverseGeocodingFrom;
                LocationFromControl.Position = BriverenRepositoryService.GetTrackGroupFirstTrackPoint(trackGroup)?.Position;
                LocationToControl.ReverseGeocoding = trackGroup.LastTrack.ReverseGeocodingTo;
                LocationToControl.Position = BriverenRepositoryService.GetTrackGroupLastTrackPoint(trackGroup)?.Position;
            }
            else
            {
                CustomAddressFromEditText.Visibility = ViewStates.Gone;
                CustomAddressToEditText.Visibility = ViewStates.Gone;

                // Other trips use the location controls, which also show a saved place when the
                // trip has a place id. Refresh runs after all properties of a control are set.
                LocationFromControl.Visibility = ViewStates.Visible;
                LocationToControl.Visibility = ViewStates.Visible;

                LocationFromControl.CustomAddress = trackGroup.TrackGroupInfo.CustomAddressFrom;
                LocationFromControl.ReverseGeocoding = trackGroup.FirstTrack.ReverseGeocodingFrom;
                LocationFromControl.Place = trackGroup.placeFromId.HasValue ? BriverenRepositoryService.GetPlace(trackGroup.placeFromId.Value) : null;
                LocationFromControl.Position = BriverenRepositoryService.GetTrackGroupFirstTrackPoint(trackGroup)?.Position;
                LocationFromControl.DestinationType = PositionTaskType.From;
                LocationFromControl.Refresh();

                LocationToControl.CustomAddress = TrackGroup.TrackGroupInfo.CustomAddressTo;
                LocationToControl.ReverseGeocoding = trackGroup.LastTrack.ReverseGeocodingTo;
                LocationToControl.Place = trackGroup.placeToId.HasValue ? BriverenRepositoryService.GetPlace(trackGroup.placeToId.Value) : null;
                LocationToControl.Position = BriverenRepositoryService.GetTrackGroupLastTrackPoint(trackGroup)?.Position;
                LocationToControl.DestinationType = PositionTaskType.To;
                LocationToControl.Refresh();
            }
        }

        /// <summary>
        /// Commits odometer and distance values still being edited, so the values read below
        /// include them.
        /// </summary>
        public void SaveTripChanges()
        {
            if (OdometerStartControl.IsInEditMode)
            {
                OdometerStartControl.SaveOdometerValue();
            }
            if (OdometerEndControl.IsInEditMode)
            {
                OdometerEndControl.SaveOdometerValue();
            }
            if (DistanceControl.IsInEditMode)
            {
                DistanceControl.SaveOdometerValue();
            }

            // distance stays null for asset trips, which are saved by their odometer readings. For
            // other trips the distance field is converted and truncated to int.
            int? distance = null;
            if (!TrackGroup.AssetId.HasValue)
            {
                distance = (int)DistanceControl.OdometerValue.ToBriverenOdometerValue();
            }
            var customAddressFrom = string.Empty;
            var customAddressTo = string.Empty;

            // Custom addresses come from whichever pair of controls InitializeFragment showed for
            // this trip's origin.
            if (TrackGroup == null || TrackGroup.TrackOrigin == TrackOrigin.IOs)
            {
                customAddressFrom = CustomAddressFromEditText.Text;
                customAddressTo = CustomAddressToEditText.Text;
            }
            else
            {
                customAddressFrom = LocationFromControl.CustomAddress;
                customAddressTo = LocationToControl.CustomAddress;
            }


            // Tags and purpose travel together in one attribute id list, with the selected purpose
            // id appended after the tag ids.
            var attributesList = new List<int>();

            if (TagsControl.AttributeValueIds != null && TagsControl.AttributeValueIds.Any())
            {
                attributesList.AddRange(TagsControl.AttributeValueIds);
            }

            // The trip's own permission is kept unless the selected purpose has a visibility
            // mapping, in which case the mapping's permission replaces it.
            var permission = TrackGroup.Permission;
            
            if (tripPurposeSelectorControl.SelectedPurposeId != null)
            {
                attributesList.Add(tripPurposeSelectorControl.SelectedPurposeId.Value);

                var purposeMapping = BriverenRepositoryService.GetPurposeVisibilityMapping(tripPurposeSelectorControl.SelectedPurposeId.Value);
                if (purposeMapping != null)
                {
                    permission = purposeMapping.Permission;
                }
            }

            // Odometer values are sent for every trip, while distance is sent only for trips
            // without an asset.
            BriverenRepositoryService.UpdateTrackGroup(TrackGroup.TrackGroupId, 
                this.TripNameEditText.Text, 
                permission, 
                attributesList.ToArray(),
                OdometerStartControl.OdometerValue.ToBriverenOdometerValue(), 
                OdometerEndControl.OdometerValue.ToBriverenOdometerValue(), 
                distance,
                customAddressFrom,
                customAddressTo,
                LocationFromControl.Position,
                LocationFromControl.ReverseGeocoding,
                LocationToControl.Position,
                LocationToControl.ReverseGeocoding);

            // After the update, the location controls get the first and last track ids. When
            // either end has a saved place, a check for items still lacking reverse geocoding
            // starts, and then a sync is requested.
            LocationFromControl.TrackId = TrackGroup.FirstTrack.TrackId;
            LocationToControl.TrackId = TrackGroup.LastTrack.TrackId;

            if (LocationFromControl.Place != null || LocationToControl.Place != null)
            {
                ReverseGeocodingManager.CheckForNonGeocodedItemsAsync();
            }

            AppEnvironmentService.Instance.ExplicitSync();
        }
        #endregion
    }
}
