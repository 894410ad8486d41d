/*
 * Shows a spinner of expense categories from the repository and reports the user's choice as a
 * nullable category id. Init must run first. It loads the values of the general expense category
 * attribute, sorts them by name and puts a selectable no-category entry with id 0 at the front. It
 * then binds the names to the spinner and subscribes to the spinner's selection event. The
 * selection handler maps the chosen row back to the list and raises SelectedCategoryChanged, while
 * the SelectedCategoryId setter moves the spinner to match a given id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using Briveren.Client.Data.Model;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Db;
using Briveren.Client.Services.Services;
using Briveren.Data.Tracking;
using Briveren.Web;
using Briveren.Client.Droid.Activities;
using Briveren.Client.Data;

using Java.Lang;

namespace Briveren.Client.Droid.UserControls
{
    public class ExpenseCategorySelectorControl : LinearLayout
    {
        /// <summary>
        /// Kept in step with the spinner adapter: index N here is row N in the spinner, which both
        /// the setter and the selection handler rely on. It stays null until Init runs.
        /// </summary>
        private List<AttributeValue> categoryCollection = null;

        public event SelectedCategoryChangedHandler SelectedCategoryChanged;

        public int? SelectedCategoryId
        {
            // Id 0 belongs to the placeholder entry inserted by Init, so a stored 0 and a stored
            // null both read as no category.
            get
            {
                // Let's send null if 0 or null
                if (selectedCategoryId == null)
                    return null;

                if (selectedCategoryId == 0)
                    return null;

                return selectedCategoryId;
            }
            set
            {
                // Before Init there is nothing to select, so the assigned value is dropped and
                // nothing changes.
                if (categoryCollection == null)
                    return;

                AttributeValue attributeValue = null;
                // First throws if no loaded value has the id, so only ids from the loaded list, or
                // null, may be assigned. Example: with the list [0 placeholder, 3 Food, 5 Hotel],
                // assigning 5 selects row 2 and assigning null selects row 0.
                if (value != null)
                    attributeValue = categoryCollection.Where(a => a.AttributeValueId == value.Value).First();
                else
                    attributeValue = categoryCollection.Where(a => a.AttributeValueId == 0).First();

                // Next line will fire the categorySpinner_ItemSelected, so some patching is needed
                categorySpinner.SetSelection(categoryCollection.IndexOf(attributeValue), false);

                selectedCategoryId = attributeValue.AttributeValueId;
            }
        }
        private int? selectedCategoryId;
        /// <summary>
        /// Only the first ItemSelected event after subscription is skipped; every later event,
        /// including one caused by the setter, runs the full handler.
        /// </summary>
        private bool isCategorySelectionInitialRun = true; // Use this to ensure that the CategorySelected event 
                                                           // works properly.

        private Spinner categorySpinner;

        public ExpenseCategorySelectorControl(Context context, IAttributeSet attributes)
            : base(context, attributes)
        {
            LayoutInflater inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.ExpenseCategorySelectorControl, this);

            categorySpinner = FindViewById<Spinner>(Resource.Id.categorySpinner);            
        }

        public void Init()
        {
            // Fetch attribute categories
            Briveren.Client.Data.Model.Attribute moneyTravelCategoryAttribute = BriverenRepositoryService.GetGeneralExpenseCategoryAttribute();

            if (moneyTravelCategoryAttribute != null)
            {
                categoryCollection = BriverenRepositoryService.GetAvailableAttributeValues(moneyTravelCategoryAttribute.AttributeId)
                    .OrderBy(a => a.Name)
                    .ToList();
            }
            else
                categoryCollection = new List<AttributeValue>();

            // Insert an initial null value that is selectable
            categoryCollection.Insert(0, 
                new AttributeValue() { AttributeValueId = 0, 
                    Name = Context.GetString(Resource.String.SelectCategoryNoCategory) });

            ArrayAdapter<System.String> spinnerAdapter = new ArrayAdapter<System.String> (this.Context, 
                Android.Resource.Layout.SimpleSpinnerItem, 
                categoryCollection.Select<AttributeValue, System.String>(
                    v => v.Name).ToArray());
            spinnerAdapter.SetDropDownViewResource (Android.Resource.Layout.SimpleSpinnerDropDownItem);
            categorySpinner.Adapter = spinnerAdapter;

            // After the insert above, the list always starts with the placeholder, so this stores
            // 0 and the getter reports null until another row is chosen.
            if (categoryCollection != null && categoryCollection.Count > 0)
                selectedCategoryId = categoryCollection[0].AttributeValueId;

            // hook up spinner to report category changes
            categorySpinner.ItemSelected += categorySpinner_ItemSelected;
        }

        void categorySpinner_ItemSelected (object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (isCategorySelectionInitialRun)
            {
                // Skip the initial run!
                isCategorySelectionInitialRun = false;
                return;
            }

            // The spinner position indexes categoryCollection directly because the adapter rows
            // were built from this list in the same order.
            AttributeValue attributeValue = categoryCollection[categorySpinner.SelectedItemPosition];

            // Going through the setter stores the id, and the getter then turns the placeholder's
            // 0 into null before the value reaches listeners.
            SelectedCategoryId = attributeValue.AttributeValueId;

            // Copying the delegate to a local means a listener removed between the null check and
            // the call cannot cause a null invocation.
            SelectedCategoryChangedHandler selectedCategoryChanged = SelectedCategoryChanged;

            if (selectedCategoryChanged != null)
                selectedCategoryChanged (SelectedCategoryId);
        }

        #region Gen Code
        protected ExpenseCategorySelectorControl(IntPtr javaReference, JniHandleOwnership transfer)
            : base (javaReference, transfer)
        {
        }
        #endregion

        /// <summary>
        /// Receives null when the placeholder row is chosen, otherwise the AttributeValueId of the
        /// chosen row.
        /// </summary>
        public delegate void SelectedCategoryChangedHandler (int? categoryId);
    }
}
