/*
 * Offers a choice between GPS tracking and manual tracking in a two-row spinner, where each row
 * shows a title and a description. GpsOptionSpinnerItem supplies the title through ToString and
 * the description through Subtitle. GpsOptionControl fills the spinner with a GPS item at index 0
 * and a manual item at index 1. It raises OnTrackingModeChanged on every spinner selection and
 * exposes the current choice as the GpsTrackingEnabled flag.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Briveren.Client.Services.Core;
using Briveren.Client.Services.Db;
using Briveren.Client.Services.Services;
using Briveren.Data.Tracking;
using Briveren.Web;
using Briveren.Client.Droid.Activities;
using Briveren.Client.Data.Model;

using Java.Lang;

namespace Briveren.Client.Droid.UserControls
{
    public class GpsOptionSpinnerItem : TwoRowSpinnerItemBase
    {
        public bool IsGpsTracking { get; set; }

        /// <summary>
        /// Title row text: the GPS tracking string when IsGpsTracking is true, the manual tracking
        /// string otherwise.
        /// </summary>
        public override string ToString ()
        {
            if (IsGpsTracking)
            {
                return Application.Context.GetString (Resource.String.GpsTracking);
            }
            else
            {
                return Application.Context.GetString (Resource.String.ManualTracking);
            }
        }

        public override string Subtitle
        {
            get
            {
                if (IsGpsTracking)
                {
                    return Application.Context.GetString (Resource.String.GpsTrackingDescription);
                }
                else if(!IsGpsTracking)
                {
                    return Application.Context.GetString (Resource.String.ManualTrackingDescription);
                }
                else
                {
                    return string.Empty;
                }
            }
        }
    }

    public class GpsOptionControl : LinearLayout
    {
        /// <summary>
        /// Carries no arguments, so handlers read GpsTrackingEnabled to learn the new mode.
        /// </summary>
        public delegate void OnTrackingModeChangedHandler ();

        public event OnTrackingModeChangedHandler OnTrackingModeChanged;

        /// <summary>
        /// Order matters: GpsTrackingEnabled maps position 0 to GPS and position 1 to manual, which
        /// matches the two Add calls in the constructor.
        /// </summary>
        List<TwoRowSpinnerItemBase> items = new List<TwoRowSpinnerItemBase> ();

        #region gen code
        public GpsOptionControl (Context context, IAttributeSet attributes) : base (context, attributes)
        {
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.GpsOptionControl, this);

            items.Add (new GpsOptionSpinnerItem (){ IsGpsTracking = true });
            items.Add (new GpsOptionSpinnerItem (){ IsGpsTracking = false });

            // The context is cast to Activity, so the control must be inflated from an Activity
            // context or this cast throws.
            TwoRowSpinnerAdapter adapter = new TwoRowSpinnerAdapter((Activity)context, 
                                                                    Android.Resource.Layout.SimpleSpinnerItem, 
                                                                    items);
            gpsTrackingOptionSpinner.Adapter = adapter;

            gpsTrackingOptionSpinner.ItemSelected += gpsTrackingOptionSpinner_ItemSelected;
        }

        protected GpsOptionControl(IntPtr javaReference, JniHandleOwnership transfer)
            : base (javaReference, transfer)
        {
        }
        #endregion

        /// <summary>
        /// Looked up with FindViewById on every access instead of being cached in a field.
        /// </summary>
        private Spinner gpsTrackingOptionSpinner
        {
            get
            {
                return FindViewById <Spinner> (Resource.Id.gpsTrackingOptionSpinner);
            }
        }

        #region event handling
        void gpsTrackingOptionSpinner_ItemSelected (object sender, AdapterView.ItemSelectedEventArgs e)
        {
            OnTrackingModeChangedHandler handler = OnTrackingModeChanged;

            if (handler != null)
                handler ();
        }
        #endregion

        public bool GpsTrackingEnabled
        {
            get
            {
                // Casts the selected row back to GpsOptionSpinnerItem, which holds because only
                // those two items are added to the list.
                return ((GpsOptionSpinnerItem)items [gpsTrackingOptionSpinner.SelectedItemPosition]).IsGpsTracking;
            }
            set
            {
                // Changing the selection can make the spinner raise ItemSelected, and with it
                // OnTrackingModeChanged.
                if (value)
                    gpsTrackingOptionSpinner.SetSelection (0);
                else
                    gpsTrackingOptionSpinner.SetSelection (1);
            }
        }
    }
}
