/*
 * A layout control that lets the user pick one available vehicle from a spinner and, for a real
 * vehicle, enter an odometer reading. Init must run first: it loads the assets, can put a
 * placeholder entry with id 0 at the top, fills the spinner and finds the odometer control. Before
 * Init, the SelectedVehicleId setter does nothing and the OdometerValue setter is ignored. User
 * picks go from the spinner handler through the SelectedVehicleId setter and out through
 * SelectedVehicleChanged, and odometer edits are passed on through OdometerValueChanged. Each
 * vehicle change resets the odometer to 0, which is shown only for a real vehicle and only when
 * Init allowed it.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Text;
using Android.Views.Animations;

using Briveren.Client.Data.Model;
using Briveren.Client.Services.Services;
using Briveren.Client.Droid;


namespace Briveren.Client.Droid.UserControls
{
    public class VehicleSelectorSimpleControl : LinearLayout
    {
        public delegate void SelectedVehicleChangedHandler(int? vehicleId);
        public event SelectedVehicleChangedHandler SelectedVehicleChanged;

        public delegate void OdometerValueChangedHandler(double odometerValue);
        public event OdometerValueChangedHandler OdometerValueChanged;

        ArrayAdapter adapter;
        List<Asset> vehicleCollection;
        /// <summary>
        /// Holds the raw id of the current entry, 0 for the placeholder; the public property turns
        /// both 0 and null into null.
        /// </summary>
        int? selectedVehicleId;

        public int? SelectedVehicleId
        {
            get
            {
                if (selectedVehicleId == null)
                {
                    return null;
                }

                if (selectedVehicleId == 0)
                {
                    return null;
                }

                return selectedVehicleId;
            }
            // Only ids present in the list get selected, and null looks for the placeholder. For
            // example, after Init with a default text, setting null selects index 0 and stores id
            // 0, which the getter reports as null.
            set
            {
                if (vehicleCollection == null)
                {
                    return;
                }

                Asset currentAsset = null;
                if (value != null)
                {
                    // A vehicle that is no longer available, or a null value when Init got no
                    // defaultValue and so added no placeholder with id 0, finds no asset: the
                    // selection then stays as it was.
                    currentAsset = vehicleCollection.Where(a => a.AssetId == value.Value).FirstOrDefault();
                }
                else
                {
                    currentAsset = vehicleCollection.Where(a => a.AssetId == 0).FirstOrDefault();
                }

                var newAsset = currentAsset;
                if (newAsset!=null) 
                {
                    int iIndex = vehicleCollection.IndexOf(newAsset);
                    // The handler is detached while selecting so the programmatic change does not
                    // raise SelectedVehicleChanged or re-enter this setter; a report that Android
                    // sends later anyway is ignored by the handler.
                    vehicleSpinner.ItemSelected -= new EventHandler<AdapterView.ItemSelectedEventArgs>(vehicleSpinner_ItemSelected);
                    vehicleSpinner.SetSelection(iIndex, false);
                    isVehicleSelectionInitialRun = false;
                    vehicleSpinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(vehicleSpinner_ItemSelected);
                    selectedVehicleId = currentAsset.AssetId;
                }

                // These two steps run even when no matching asset was found, so every assignment
                // after Init resets the odometer to 0.
                OdometerValue = 0;
                RefreshOdometerVisibility();
            }
        }

        public double OdometerValue
        {
            get
            {
                return this.odometerControl.OdometerValue;
            }
            set
            {
                if (odometerControl == null)
                {
                    return;
                }

                // Clamps to the range 0 to 9999999: -5 becomes 0 and 12345678 becomes 9999999.
                if (value < 0)
                {
                    this.odometerControl.OdometerValue = 0;
                    return;
                }

                if (value >= 10000000)
                {
                    this.odometerControl.OdometerValue = 9999999;
                    return;
                }

                this.odometerControl.OdometerValue = value;
            }
        }

        /// <summary>
        /// Lets the spinner handler ignore the first selection report after Init; the setter clears
        /// it when it selects an entry itself.
        /// </summary>
        bool isVehicleSelectionInitialRun = true;

        bool allowOdometerDisplay { get; set; }

        /// <summary>
        /// Inflates the layout into this control and finds only the spinner; the odometer control
        /// is looked up in Init.
        /// </summary>
        public VehicleSelectorSimpleControl(Android.Content.Context context, IAttributeSet attributes)
            : base(context, attributes)
        {
            ((LayoutInflater)context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.vehicleselector_simple_view, this);

            vehicleSpinner = FindViewById<Spinner>(Resource.Id.spinnerVehicleSelector_Vehicles);
        }

        /// <summary>
        /// Used by the Xamarin runtime to wrap an existing Java instance; it leaves every field
        /// unset.
        /// </summary>
        protected VehicleSelectorSimpleControl(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public void Init(string defaultValue = null, bool allowOdometerDisplay = false)
        {
            vehicleCollection = BriverenRepositoryService.GetAvailableAssets().ToList();

            if (!string.IsNullOrWhiteSpace(defaultValue))
            {
                vehicleCollection.Insert(0, new Asset { AssetId = 0, Name = defaultValue });
            }

            this.allowOdometerDisplay = allowOdometerDisplay;
            adapter = new ArrayAdapter<string>(this.Context, Android.Resource.Layout.SimpleSpinnerItem,
                            vehicleCollection.Select(v => v.Name).ToArray());
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            vehicleSpinner.Adapter = adapter;
            // Starts on the first entry's id, which is the placeholder's 0 when a default text was
            // given, to match the spinner's starting position.
            if (vehicleCollection != null && vehicleCollection.Count > 0)
            {
                selectedVehicleId = vehicleCollection[0].AssetId;
            }

            vehicleSpinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(vehicleSpinner_ItemSelected);

            odometerControl = FindViewById<OdometerControl>(Resource.Id.odometerControl);
            odometerControl.OdometerValueChange += new OdometerControl.OdometerValueChangeHandler(odometerControl_OdometerValueChange);
            RefreshOdometerVisibility();
        }

        void odometerControl_OdometerValueChange(double odometerValue)
        {
            if (this.OdometerValueChanged != null)
            {
                this.OdometerValueChanged(odometerValue);
            }
        }

        void vehicleSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (isVehicleSelectionInitialRun)
            {
                isVehicleSelectionInitialRun = false;
                return;
            }

            var asset = vehicleCollection[vehicleSpinner.SelectedItemPosition];
            // Android can report a selection made by the setter after the setter has attached
            // this handler again; that is the vehicle already selected, not a user's choice.
            if (asset.AssetId == selectedVehicleId)
            {
                return;
            }

            // Goes through the setter, which reselects the same index with the handler detached
            // and resets the odometer; the event then receives the getter's value, which is null
            // for the placeholder.
            this.SelectedVehicleId = asset.AssetId;
            if (SelectedVehicleChanged != null)
            {
                SelectedVehicleChanged(this.SelectedVehicleId);
            }
            RefreshOdometerVisibility();
        }

        Spinner vehicleSpinner;

        OdometerControl odometerControl;

        private void RefreshOdometerVisibility()
        {
            // The odometer is shown only when Init allowed it and a real vehicle, not the
            // placeholder, is selected.
            if (allowOdometerDisplay && SelectedVehicleId != null && SelectedVehicleId.Value != 0)
            {
                this.odometerControl.Visibility = ViewStates.Visible;
            }
            else
            {
                this.odometerControl.Visibility = ViewStates.Gone;
            }

        }
    }
}
