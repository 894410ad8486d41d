/*
 * Shows one checkbox per available value of the vehicle service attribute and converts between
 * checkbox states and an array of attribute value ids. RefreshItems rebuilds the checkboxes and
 * two dictionaries that map each checkbox to its value and back. The SelectedAttributeValuIds
 * setter ticks the boxes for the given ids. The getter rebuilds the array from whichever boxes are
 * ticked at that moment, so it reflects the user's changes.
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
using Briveren.Client.Services;

namespace Briveren.Client.Droid.UserControls
{
    class VehicleServicesDialogContentControl : LinearLayout
    {
        int[] selectedAttributeValuIds;

        readonly object locker = new object();

        /// <summary>
        /// The two dictionaries hold the same pairs in both directions and are always cleared and
        /// filled together in RefreshItems.
        /// </summary>
        Dictionary<CheckBox, AttributeValue> dictControlAttributeValue = new Dictionary<CheckBox, AttributeValue>();
        Dictionary<AttributeValue, CheckBox> dictAttributeValueControl = new Dictionary<AttributeValue, CheckBox>();

        public VehicleServicesDialogContentControl(Android.Content.Context context, IAttributeSet attributes)
            : base(context, attributes)
        {
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.vehicleserviceschoiceitem, this);

            this.RefreshItems();
        }

        protected VehicleServicesDialogContentControl(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Each call replaces the checkboxes with new unticked ones, so any earlier selection has
        /// to be set again afterwards.
        /// </summary>
        public void RefreshItems()
        {
            this.dictControlAttributeValue.Clear();
            this.dictAttributeValueControl.Clear();

            var serviceAttribute = BriverenRepositoryService.GetVehicleServiceAttribute();
            LinearLayout linearLayoutServiceTags = FindViewById<LinearLayout>(Resource.Id.vehicleserviceschoiceitem_layoutvehicleservices_linearlayout);
            linearLayoutServiceTags.RemoveAllViewsInLayout();

            var categoryTextView = new TextView(base.Context, null, Resource.Attribute.textStyleBoldTitleOneHalf);
            categoryTextView.Text = serviceAttribute.Name;
            categoryTextView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            foreach (AttributeValue value in serviceAttribute.AvailableAttributeValues)
            {
                CheckBox chkBox = new CheckBox(this.Context);
                chkBox.Text = value.Name;

                chkBox.CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(chkBox_CheckedChange);

                chkBox.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                linearLayoutServiceTags.AddView(chkBox);
                dictControlAttributeValue.Add(chkBox, value);
                dictAttributeValueControl.Add(value, chkBox);
            }
        }

        void chkBox_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (!((CheckBox)sender).Checked)
            {
                return;
            }

            // Get clicked item's attribute value
            var attValue = dictControlAttributeValue[(CheckBox)sender];

            foreach (var value in attValue.Attribute.AvailableAttributeValues)
            {
            }

        }

        /// <summary>
        /// Reading rebuilds the stored array from the checkboxes before returning it, so a null set
        /// earlier comes back as an empty array.
        /// </summary>
        public int[] SelectedAttributeValuIds
        {
            get
            {
                lock (locker)
                {
                    UpdateSelectionFromControl();
                    return this.selectedAttributeValuIds;
                }
            }
            set
            {
                this.selectedAttributeValuIds = value;
                UpdateSelectionToControl();
            }
        }

        /// <summary>
        /// Only ticks boxes and never unticks them: ids with no matching value are ignored, and
        /// null leaves every box as it is. Each id is compared with every value, so the work grows
        /// with the number of ids times the number of values.
        /// </summary>
        public void UpdateSelectionToControl()
        {
            if (this.selectedAttributeValuIds == null)
            {
                return;
            }
            foreach (int id in this.selectedAttributeValuIds)
            {
                foreach (var keyValue in dictAttributeValueControl)
                {
                    if (keyValue.Key.AttributeValueId == id)
                    {
                        keyValue.Value.Checked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Collects the ids of the ticked boxes, giving an empty array rather than null when
        /// nothing is ticked. For example, values 3, 7 and 9 with 7 and 9 ticked give an array
        /// holding 7 and 9.
        /// </summary>
        void UpdateSelectionFromControl()
        {
            List<int> ids = new List<int>();
            foreach (var keyValue in dictControlAttributeValue)
            {
                if (keyValue.Key.Checked)
                {
                    ids.Add(keyValue.Value.AttributeValueId);
                }
            }
            this.selectedAttributeValuIds = ids.ToArray();
        }
    }
}
