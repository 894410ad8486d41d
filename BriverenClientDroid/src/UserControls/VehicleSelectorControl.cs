/*
 * Lets the user choose a vehicle from a spinner of assets and, for a real asset, shows and edits
 * its odometer through an embedded OdometerControl. RefreshFromStorage rebuilds the asset list
 * from the repository and compares it with the current one. On a change it swaps the adapter on
 * the UI thread and selects the asset given by AssetId or, with UseCurrentVehicle, by the app's
 * current or last-used vehicle. It then revalidates AssetId, loads that asset's odometer and
 * updates odometer visibility. User picks go through the ItemSelected handler, which updates
 * AssetId and the odometer and raises SelectedVehicleChanged, while odometer edits are forwarded
 * as OdometerValueChanged.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Briveren.Client.Data.Model;
using Briveren.Client.Droid.Activities;
using Briveren.Client.Services;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using System.Linq;
using Briveren.Client.Services.Db;
using Briveren.Data.General;
using EventArgs = System.EventArgs;
using Briveren.Client.Droid.Services;

namespace Briveren.Client.Droid.UserControls
{
    class VehicleSelectorControl : PausableControlBase
    {
        public delegate void OdometerValueChangedHandler(double odometerValue);

        public delegate void SelectedVehicleChangedHandler(int? assetId);
        /// <summary>
        /// Set by OnResume and cleared by OnPause; RefreshFromStorage returns early while it is
        /// false, including during the call from the constructor.
        /// </summary>
        private bool isInForeground;

        public event SelectedVehicleChangedHandler SelectedVehicleChanged;

        public event OdometerValueChangedHandler OdometerValueChanged;

        #region Fields

        /// <summary>
        /// When true, GetNewAssetCollection puts a default entry with AssetId 0 at index 0.
        /// SetCurrentAsset(null) and the index-1 fallback in RefreshFromStorage assume that entry
        /// is present.
        /// </summary>
        public bool ShowDefaultOption = true;

        private List<Asset> assetCollection = new List<Asset>();

        /// <summary>
        /// Set while RefreshFromStorage swaps the adapter and sets the selection, so the
        /// ItemSelected handler ignores the selection changes raised in that span.
        /// </summary>
        private bool isInternalSelectedItemChange;

        /// <summary>
        /// The asset whose odometer is shown; null, or an asset with id 0, hides the odometer
        /// editor.
        /// </summary>
        private Asset currentAsset;

        private Spinner vehicleSpinner;

        private OdometerControl vehicleOdometerEditorUserControl1;

        #endregion Fields

        #region Properties


        public bool UseCurrentVehicle { get; set; }
        public int? AssetId { get; set; }

        public bool ShowOdometer { get; set; }

        /// <summary>
        /// The getter reads the embedded editor, and the setter clamps first: -3 becomes 0 and
        /// 10000000.5 becomes 9999999.0, while 9999999.5 passes through unchanged.
        /// </summary>
        public double OdometerValue
        {
            get
            {
                return this.vehicleOdometerEditorUserControl1.OdometerValue;
            }
            set
            {
                if (value < 0)
                {
                    this.vehicleOdometerEditorUserControl1.OdometerValue = 0;
                }
                else if (value >= 10000000.0)
                {
                    this.vehicleOdometerEditorUserControl1.OdometerValue = 9999999.0;
                }
                else
                {
                    this.vehicleOdometerEditorUserControl1.OdometerValue = value;
                }
            }
        }

        #endregion Properties

        #region Constructors


        /// <summary>
        /// Selects the asset with the given id, or the default id-0 entry for null; the id has to
        /// be in assetCollection, since First throws otherwise. currentAsset is assigned before
        /// SetSelection, so an ItemSelected callback for that position finds the same asset and
        /// returns without raising SelectedVehicleChanged.
        /// </summary>
        public void SetCurrentAsset(int? assetId)
        {
            if (assetId.HasValue)
            {
                currentAsset = this.assetCollection.Where(a => a.AssetId == assetId.Value).First();
            }
            else
            {
                currentAsset =
                    this.assetCollection.Where(a => a.AssetId == 0).First();
            }

            this.AssetId = assetId;
            this.vehicleSpinner.SetSelection(this.assetCollection.IndexOf(currentAsset));
            this.RefreshOdometerVisibility();
        }

        private void FindControls()
        {
            this.vehicleSpinner = this.FindViewById<Spinner>(Resource.Id.VehicleSpinner);
            this.vehicleOdometerEditorUserControl1 = this.FindViewById<OdometerControl>(Resource.Id.VehicleOdometerEditor);
        }


        protected VehicleSelectorControl(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Handlers are attached after FindControls, which needs the inflated layout. The closing
        /// refresh builds the asset list but returns before touching the spinner, because
        /// isInForeground is still false.
        /// </summary>
        public VehicleSelectorControl(Context context, IAttributeSet attributes)
            : base(context, attributes)
        {
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.VehicleSelectionUserControl, this);
            FindControls();
            this.vehicleSpinner.ItemSelected += this.vehicleSpinner_ItemSelected;
            this.vehicleOdometerEditorUserControl1.OdometerValueChange += this.vehicleOdometerEditorUserControl1_OdometerValueChange;

            RefreshFromStorage();
        }

        /// <summary>
        /// Re-raises the embedded editor's change as this control's own event, with the same value.
        /// </summary>
        private void vehicleOdometerEditorUserControl1_OdometerValueChange(double odometerValue)
        {
            if (this.OdometerValueChanged != null)
                this.OdometerValueChanged(odometerValue);
        }

        private void manageVehiclesLink_Click(object sender, EventArgs e)
        {
            SeamlessLogin.NavigateToWebPage(SeamlessNavigationOptions.SupportVehicles);
        }

        /// <summary>
        /// Subscribes to the static asset-update event and marks the control as foreground before
        /// refreshing, because RefreshFromStorage does nothing visible otherwise.
        /// </summary>
        protected override void OnResume()
        {
            if (AppEnvironmentService.Instance.CurrentSession != null &&
                    (BriverenRepositoryService.IsAdmin(AppEnvironmentService.Instance.CurrentSession.AccounClientId) ?? false))
            {
            }
            BriverenAppRepository.OnAssetsUpdated += this.BriverenAppRepository_OnAssetsUpdated;
            this.isInForeground = true;
            this.RefreshFromStorage();
        }

        /// <summary>
        /// Unsubscribing from the static event keeps repository updates from reaching this control
        /// while it is paused.
        /// </summary>
        protected override void OnPause()
        {
            this.isInForeground = false;

            BriverenAppRepository.OnAssetsUpdated -= this.BriverenAppRepository_OnAssetsUpdated;
        }

        void BriverenAppRepository_OnAssetsUpdated()
        {
            // The refresh is handed to TaskHelper.StartNew. RefreshFromStorage routes its view
            // changes through RunOnUiThread, so it can be called off the UI thread.
            TaskHelper.StartNew(() =>
            {
                if (AppEnvironmentService.Instance.CurrentSession != null)
                {
                    this.RefreshFromStorage();
                }
            });
        }

        #endregion Constructors

        #region Storage


        public void RefreshFromStorage()
        {
            //downloaded assets 

            var newAssetCollection = GetNewAssetCollection();

            // The lists count as changed if their lengths differ or any position has a different
            // AssetId or Name; odometers are not compared. Example: [0 default, 5 Van] against [0
            // default, 5 Van 2] is changed, while two empty lists are unchanged.
            bool changed = false;

            if (assetCollection != null && newAssetCollection.Count() == assetCollection.Count())
            {
                for (int i = 0; i < newAssetCollection.Count(); i++)
                {
                    var o = assetCollection[i];
                    var n = newAssetCollection[i];
                    if (o.AssetId != n.AssetId || o.Name != n.Name)
                    {
                        changed = true;
                    }
                }
            }
            else
            {
                changed = true;
            }

            // In the background nothing else happens: the adapter, AssetId, currentAsset and
            // odometer keep their values.
            if (!this.isInForeground)
                return;

            if (changed)
            {
                AuthorizedActivityBase.BaseActivity.RunOnUiThread(() =>
                {
                    if (changed)
                        this.assetCollection = newAssetCollection;



                    try
                    {
                        var vehicleAdapter = new ArrayAdapter<Asset>(this.Context, Android.Resource.Layout.SimpleSpinnerItem, this.assetCollection);
                        vehicleAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                        // The guard flag brackets both the adapter swap and the selection, and it
                        // is cleared on both the normal path and the exception path.
                        this.isInternalSelectedItemChange = true;
                        this.vehicleSpinner.Adapter = vehicleAdapter;

                        // With UseCurrentVehicle, the choice is the app's CurrentAssetId if set,
                        // else the asset of the last measured track's group, else the entry at
                        // index 1. That entry is the first real asset when the default entry holds
                        // index 0. Example: [0 default, 7 Car, 9 Van] with no current asset and no
                        // track picks 7.
                        if (this.UseCurrentVehicle)
                        {
                            if (AppEnvironmentService.Instance.CurrentAssetId == null)
                            {
                                var lastTrack = BriverenRepositoryService.GetMyLastMeasuredTrack();

                                if (lastTrack != null)
                                {
                                    var utg = BriverenRepositoryService.GetTrackGroup(lastTrack.TrackGroupId, true, false);
                                    this.AssetId = utg.AssetId;
                                }
                                else if (this.assetCollection != null && this.assetCollection.Count > 1)
                                {
                                    var assetId = this.assetCollection[1].AssetId;
                                    this.AssetId = assetId;
                                }
                            }
                            else
                            {
                                this.AssetId = AppEnvironmentService.Instance.CurrentAssetId;
                            }
                        }

                        // An AssetId not found in the new list leaves the spinner at whatever
                        // position the new adapter starts on.
                        if (this.AssetId.HasValue)
                        {
                            var currentAsset =
                                this.assetCollection.Where(a => a.AssetId == this.AssetId).FirstOrDefault();
                            if (currentAsset != null)
                            {
                                //set selection
                                this.vehicleSpinner.SetSelection(this.assetCollection.IndexOf(currentAsset));
                            }
                        }

                        isInternalSelectedItemChange = false;
                    }
                    catch (Exception ex)
                    {
                        isInternalSelectedItemChange = false;
                        Briveren.Client.Services.Logging.Log.Error(ex);
                    }
                });
            }
            // AssetId is rechecked against the repository. A missing asset clears both AssetId and
            // currentAsset, which hides the odometer below.
            if (this.AssetId != null)
            {
                var asset = BriverenRepositoryService.GetAsset(AssetId.Value);
                if (asset != null)
                {
                    currentAsset = asset;
                }
                else
                {
                    // vehicle probably deleted
                    currentAsset = null;
                    AssetId = null;
                }
            }
            else
            {
                currentAsset = null;
            }

            AuthorizedActivityBase.BaseActivity.RunOnUiThread(() =>
            {
                if (this.currentAsset != null)
                {
                    // Goes through the OdometerValue setter, so the converted value is clamped to
                    // 0..9999999.0.
                    this.OdometerValue = this.currentAsset.Odometer.ToLocalOdometerValue();
                }
            });

            AuthorizedActivityBase.BaseActivity.RunOnUiThread(() =>
            {
                this.RefreshOdometerVisibility();
            });
        }

        /// <summary>
        /// Builds the spinner's list: first the optional default entry with AssetId 0 and the
        /// localized offline-mode name, then the repository's available assets in the order
        /// returned.
        /// </summary>
        private List<Asset> GetNewAssetCollection()
        {
            var newAssetCollection = new List<Asset>();
            if (this.ShowDefaultOption)
            {
                //add blank:
                var name = this.Context.GetString(Resource.String.VehicleSelectorControl_OfflineModeOption);
                newAssetCollection.Add(new Asset { AssetId = 0, Name = name });
            }
            newAssetCollection.AddRange(BriverenRepositoryService.GetAvailableAssets());
            return newAssetCollection;


        }

        #endregion Storage

        #region Handlers

        private void vehicleSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (this.isInternalSelectedItemChange)
            {
                return;
            }

            // Reselecting the asset that is already current does nothing, which also absorbs the
            // callback from SetCurrentAsset's own SetSelection.
            if (this.assetCollection[e.Position] == this.currentAsset)
            {
                return;
            }

            this.currentAsset = this.assetCollection[e.Position];
            // The default entry, id 0, is reported as a null AssetId.
            if (this.currentAsset.AssetId != 0)
            {
                this.AssetId = this.currentAsset.AssetId;
            }
            else
            {
                this.AssetId = null;
            }

            // The odometer is loaded and visibility updated before SelectedVehicleChanged fires,
            // so subscribers see the new asset's state.
            this.OdometerValue = this.currentAsset.Odometer.ToLocalOdometerValue();

            RefreshOdometerVisibility();

            if (this.SelectedVehicleChanged != null)
                this.SelectedVehicleChanged(this.AssetId);
        }
        #endregion Handlers

        /// <summary>
        /// The editor is shown only for a real asset (non-null, id not 0) and only when
        /// ShowOdometer is true; every other case hides it.
        /// </summary>
        private void RefreshOdometerVisibility()
        {
            if (this.currentAsset == null || this.currentAsset.AssetId == 0)
            {
                this.vehicleOdometerEditorUserControl1.Visibility = ViewStates.Gone;
            }
            else
            {
                if (this.ShowOdometer)
                {
                    this.vehicleOdometerEditorUserControl1.Visibility = ViewStates.Visible;
                }
                else
                {
                    this.vehicleOdometerEditorUserControl1.Visibility = ViewStates.Gone;
                }
            }
        }
    }
}
