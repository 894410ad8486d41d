/*
 * Shows trip purposes in a spinner and reports the chosen purpose id. Init loads the purpose
 * values from the repository, falls back to a single placeholder with id 0 when none exist, and
 * builds the spinner from their names in list order, so a spinner position is also a list index.
 * SelectedPurposeId maps between ids and positions and treats id 0 as no purpose. The ItemSelected
 * handler raises SelectedPurposeChanged for later picks after skipping the first callback. Init
 * has to run before the setter has any effect.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Briveren.Client.Data.Model;
using Briveren.Client.Services.Services;
using System.Linq;
using Enum = System.Enum;

namespace Briveren.Client.Droid.UserControls
{
    class TripPurposeSelectorControl : LinearLayout
    {
        #region Fields

        private List<AttributeValue> purposeCollection;

        /// <summary>
        /// Id of the spinner's current entry; 0 stands for the placeholder entry added by Init.
        /// </summary>
        private int? selectedPurposeId;

        private Spinner purposeSpinner;

        #endregion Fields

        #region Public Events

        public event SelectedCategoryChangedHandler SelectedPurposeChanged;

        #endregion Public Events

        #region Public Delegates

        public delegate void SelectedCategoryChangedHandler(int? purposeId);

        #endregion Public Delegates

        #region Public Properties

        /// <summary>
        /// Gets or sets the selected purpose id.
        /// </summary>
        /// <value>
        /// The selected purpose id.
        /// </value>
        public int? SelectedPurposeId
        {
            get
            {
                // A null or 0 id both read as null, so callers never receive the placeholder's id.
                if (!this.selectedPurposeId.HasValue)
                    return this.selectedPurposeId;

                if (this.selectedPurposeId == 0)
                    return null;

                return this.selectedPurposeId;
            }
            set
            {
                // Before Init has filled the collection, the assignment is ignored.
                if (this.purposeCollection == null)
                    return;

                AttributeValue attributeValue = null;

                if (value.HasValue)
                {
                    attributeValue =
                        this.purposeCollection.Where(a => a.AttributeValueId == value.Value).FirstOrDefault();
                }

                // An unknown or null id falls back to the entry with the smallest id. Init
                // guarantees at least one entry, so First finds one after Init.
                if (attributeValue == null)
                {
                    attributeValue = this.purposeCollection.OrderBy(a => a.AttributeValueId).First();
                }

                // Animation is off, and the index is valid because attributeValue was taken from
                // the same list.
                this.purposeSpinner.SetSelection(this.purposeCollection.IndexOf(attributeValue), false);
                this.selectedPurposeId = attributeValue.AttributeValueId;
            }
        }

        #endregion Public Properties
        /// <summary>
        /// Lets the first ItemSelected notification after subscribing, from the spinner's initial
        /// selection, pass without raising SelectedPurposeChanged.
        /// </summary>
        private bool isPurposeSelectionInitialRun = true;
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TripPurposeSelectorControl"/> class.
        /// </summary>
        public TripPurposeSelectorControl(Context context, IAttributeSet attributes)
            : base(context, attributes)
        {
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.TripPurposeSelectorUserControl, this);

            this.purposeSpinner = this.FindViewById<Spinner>(Resource.Id.TrackPurposeSpinner);
        }

        protected TripPurposeSelectorControl(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        #endregion Constructors

        #region Public Methods

        public void Init()
        {
            //get attribute
            var attribute = BriverenRepositoryService.GetTripPurposeAttribute();
            if (attribute != null)
            {
                this.purposeCollection =
                    BriverenRepositoryService.GetAvailableAttributeValues(attribute.AttributeId).ToList();
            }
            else
            {
                this.purposeCollection = new List<AttributeValue>();
            }

            // With no values, a single entry with id 0 and a localized offline-mode label is
            // inserted, so the spinner is never empty and the getter reports it as null.
            if (this.purposeCollection.Count == 0)
            {
                this.purposeCollection.Insert(0,
                    new AttributeValue
                    {
                        AttributeValueId = 0,
                        Name = this.Context.GetString(Resource.String.TripPurposeSelectorControl_OfflineModeOption)
                    });
            }

            // The adapter is built from names in list order, so SelectedItemPosition doubles as an
            // index into purposeCollection.
            var dataAdapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleSpinnerItem,
                this.purposeCollection.Select(v => v.Name).ToArray());
            dataAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            this.purposeSpinner.Adapter = dataAdapter;

            if (this.purposeCollection != null && this.purposeCollection.Count > 0)
            {
                // The stored id starts at the first entry, matching the spinner's default position
                // 0.
                this.selectedPurposeId = this.purposeCollection[0].AttributeValueId;
            }

            // Subscribed last, after the adapter and the initial id are in place.
            this.purposeSpinner.ItemSelected += this.categorySpinner_ItemSelected;
        }


        private void categorySpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (this.isPurposeSelectionInitialRun)
            {
                this.isPurposeSelectionInitialRun = false;
                return;
            }

            var selectedValue = this.purposeCollection[this.purposeSpinner.SelectedItemPosition];
            // Going through the setter re-applies the same position and stores the id. The event
            // then carries the getter's value, so the placeholder is reported as null.
            this.SelectedPurposeId = selectedValue.AttributeValueId;

            var handler = this.SelectedPurposeChanged;
            if (handler != null)
            {
                handler(this.SelectedPurposeId);
            }
        }

        #endregion Public Methods
    }
}
