/*
 * Supplies a two-line spinner adapter and a spinner control for choosing whether the location is
 * Invisible or Visible. The control fills the spinner with two items in a fixed order, Invisible
 * at position 0 and Visible at position 1. The adapter draws each drop-down row from the item's
 * ToString and Subtitle. Setting VisibilityPermission moves the spinner to the matching position,
 * and each ItemSelected callback writes the selected item's permission back into the backing
 * field.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Briveren.Client.Droid.Services;
using Briveren.Client.Services.Core;
using Briveren.Data.General;

namespace Briveren.Client.Droid.UserControls
{
    /// <summary>
    /// ArrayAdapter whose drop-down rows show two text lines taken from TwoRowSpinnerItemBase
    /// items; the closed spinner still uses the base layout passed to the constructor.
    /// </summary>
    public class TwoRowSpinnerAdapter : ArrayAdapter
    {
        #region Fields

        private List<TwoRowSpinnerItemBase> items;

        private Activity context;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TwoRowSpinnerAdapter"/> class.
        /// </summary>
        public TwoRowSpinnerAdapter(Context context, int layoutResourceId,
            List<TwoRowSpinnerItemBase> spinnerItems)
            : base(context, layoutResourceId, spinnerItems)
        {
            // The context is cast to Activity to reach its LayoutInflater, so passing any other
            // Context throws InvalidCastException here.
            this.context = (Activity)context;
            this.items = spinnerItems;
        }

        #endregion Constructors

        #region Public Methods

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            // Each call inflates a new row and does not reuse convertView; the row is laid out
            // against parent without being attached to it.
            var rowView = context.LayoutInflater.Inflate(Resource.Layout.TwoRowSpinnerDropdownItem, parent, false);

            var name = rowView.FindViewById<TextView>(Resource.Id.TextView_item_name);
            var subtitle = rowView.FindViewById<TextView>(Resource.Id.TextView_item_addition);

            name.Text = items[position].ToString();
            subtitle.Text = items[position].Subtitle;

            return rowView;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Items shown by TwoRowSpinnerAdapter supply the first line through ToString and the second
    /// through Subtitle.
    /// </summary>
    public abstract class TwoRowSpinnerItemBase
    {
        #region Public Properties

        /// <summary>
        /// Gets the subtitle.
        /// </summary>
        /// <value>
        /// The subtitle.
        /// </value>
        public abstract string Subtitle { get; }

        #endregion Public Properties
    }
    public class LocationVisibilityControl : LinearLayout
    {
        #region Fields

        private Permission visibilityPermission;

        #endregion Fields

        #region Properties

        private Spinner purposeSpinner
        {
            get { return this.FindViewById<Spinner>(Resource.Id.TripVisibilitySpinner); }
        }

        /// <summary>
        /// Gets or sets the trip visibility permission.
        /// </summary>
        /// <value>
        /// The trip visibility permission.
        /// </value>
        public Permission VisibilityPermission
        {
            get { return this.visibilityPermission; }
            // Assigning moves the spinner through Refresh. The selection handler writes the field
            // directly instead, so a user pick does not loop back into Refresh.
            set
            {
                this.visibilityPermission = value;
                Refresh();
            }
        }

        #endregion Properties

        public LocationVisibilityControl(Context context, IAttributeSet attributes)
            : base(context, attributes)
        {
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.LocationVisibilityUserControl, this);

            // The field initializer for items has already run, even though the field is declared
            // below, so the list exists here. The add order fixes the positions that Refresh and
            // SaveToStorage rely on.
            this.items.Add(
                new LocationVisibilitySpinnerItem { Permission = Permission.Invisible });

            this.items.Add(
                new LocationVisibilitySpinnerItem { Permission = Permission.Visible });
            var dataAdapter = new TwoRowSpinnerAdapter(context, Android.Resource.Layout.SimpleSpinnerItem,
                this.items);
            this.purposeSpinner.Adapter = dataAdapter;
            this.purposeSpinner.ItemSelected += this.purposeSpinner_ItemSelected;
        }

        protected LocationVisibilityControl(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        private List<TwoRowSpinnerItemBase> items = new List<TwoRowSpinnerItemBase>();

        #region Handlers

        private void tripVisibilityHelp_Click(object sender, EventArgs e)
        {
            var alert = new AlertDialog.Builder(this.Context).Create();
            alert.SetTitle("Track visibility");
            alert.SetMessage("Invisible - location invisible to others\n\nVisible - location visible to you and your Admin");
            alert.SetButton("OK", (sendere, ev) =>
            {

            });
            alert.Show();
        }


        #endregion Handlers

        #region Methods

        /// <summary>
        /// Maps Visible to position 1 and Invisible to 0, matching the add order in the
        /// constructor; any other Permission value leaves the selection unchanged.
        /// </summary>
        private void Refresh()
        {
            switch (this.VisibilityPermission)
            {
                case Permission.Visible:
                    this.purposeSpinner.SetSelection(1);
                    break;
                case Permission.Invisible:
                    this.purposeSpinner.SetSelection(0);
                    break;
            }
        }

        private void SaveToStorage()
        {
            // The spinner position indexes items directly because the adapter was built from this
            // same list in the same order.
            var selectedItem = ((LocationVisibilitySpinnerItem)items[this.purposeSpinner.SelectedItemPosition]);

            this.visibilityPermission = selectedItem.Permission;
        }

        #endregion Methods

        private void purposeSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            SaveToStorage();
        }
    }
}
