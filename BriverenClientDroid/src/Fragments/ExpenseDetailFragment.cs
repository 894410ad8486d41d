/*
 * Shows one saved expense in read-only form. OnCreateView inflates the layout, keeps references to
 * its rows and makes the tags control read-only. Each OnResume then reloads the app settings and
 * the expense for ExpenseId, wraps the expense in an ExpenseViewModel, and copies its display
 * strings into the views. The view model also decides whether the vehicle, tags and note rows are
 * shown. Android creates the view before it resumes the fragment, so the cached references are
 * already set when OnResume uses them.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Speech;
using Android.Views;
using Android.Widget;
using Briveren.Client.Droid.Model;
using Briveren.Client.Droid.UserControls;
using Briveren.Client.Localization;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Data;
using Briveren.Data.General;
using Environment = Android.OS.Environment;

namespace Briveren.Client.Droid.Fragments
{
    public class ExpenseDetailFragment : BriverenFragmentBase
    {
        /// <summary>
        /// The caller must set this before the fragment resumes, because OnResume loads the expense
        /// by this id every time it runs.
        /// </summary>
        public Guid ExpenseId { get; set; }

        private TextView categoryTextView;

        private TextView spentOnTextView;

        private LinearLayout vehicleLayout;

        private TextView vehicleTextView;

        private TextView odometerTextView;

        private TextView distanceTextView;

        private TextView averageConsumptionTextView;

        private TextView pricePerUnitTextView;

        private TextView volumeTextView;

        private TextView totalCostTextView;

        private TextView fullTankTextView;

        private TextView missedPreviousTextView;

        private LinearLayout tagsLayout;

        private TagsControl tagsControl;

        private LinearLayout noteLayout;

        private TextView noteTextView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Passing false leaves attaching to the fragment machinery, which adds the returned
            // view to the container itself.
            var fragmentView = inflater.Inflate(Resource.Layout.ExpenseDetailFragment, container, false);

            // The references are looked up once per created view, so OnResume can refill them
            // without searching the view tree again.
            this.categoryTextView = fragmentView.FindViewById<TextView>(Resource.Id.categoryTextView);
            this.spentOnTextView = fragmentView.FindViewById<TextView>(Resource.Id.spentOnTextView);
            this.vehicleLayout = fragmentView.FindViewById<LinearLayout>(Resource.Id.vehicleLayout);
            this.vehicleTextView = fragmentView.FindViewById<TextView>(Resource.Id.vehicleTextView);
            this.odometerTextView = fragmentView.FindViewById<TextView>(Resource.Id.odometerTextView);
            this.distanceTextView = fragmentView.FindViewById<TextView>(Resource.Id.distanceTextView);
            this.averageConsumptionTextView = fragmentView.FindViewById<TextView>(Resource.Id.averageConsumptionTextView);
            this.pricePerUnitTextView = fragmentView.FindViewById<TextView>(Resource.Id.pricePerUnitTextView);
            this.volumeTextView = fragmentView.FindViewById<TextView>(Resource.Id.volumeTextView);
            this.totalCostTextView = fragmentView.FindViewById<TextView>(Resource.Id.totalCostTextView);
            this.fullTankTextView = fragmentView.FindViewById<TextView>(Resource.Id.fullTankTextView);
            this.missedPreviousTextView = fragmentView.FindViewById<TextView>(Resource.Id.missedPreviousTextView);
            this.tagsLayout = fragmentView.FindViewById<LinearLayout>(Resource.Id.tagsLayout);
            this.tagsControl = fragmentView.FindViewById<TagsControl>(Resource.Id.tagsControl);
            this.noteLayout = fragmentView.FindViewById<LinearLayout>(Resource.Id.noteLayout);
            this.noteTextView = fragmentView.FindViewById<TextView>(Resource.Id.noteTextView);

            // The control only displays the expense's tags here, so editing through it is turned
            // off.
            this.tagsControl.IsReadOnly = true;

            return fragmentView;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnResume()
        {
            base.OnResume();

            // Settings and the expense are read again on every resume, so changes made on another
            // screen show up when the user comes back.
            var appSettings = AppEnvironmentService.Instance.GetAppSettings();
            var distanceUnit = Measurement.GetDistanceUnit(appSettings.RegionalSettings.MeasurementUnit);
            var volumeUnit = Measurement.GetFuelVolumeUnit(appSettings.RegionalSettings.FuelingUnit);
            var currencySymbol = appSettings.CompanySettings.CurrencySettings.CurrencySymbol;

            var expense = BriverenRepositoryService.GetExpense(this.ExpenseId, true);

            // The view model receives the hosting Activity along with the expense and supplies
            // every string and visibility flag used below.
            var expenseViewModel = new ExpenseViewModel(base.Activity, expense);

            this.categoryTextView.Text = expenseViewModel.CategoryString;
            this.spentOnTextView.Text = expenseViewModel.SpentOnString;

            // Both a null and a zero vehicle id count as no vehicle. Invisible, unlike Gone, keeps
            // the row's space so the rows below don't shift. In that case the vehicle and odometer
            // texts are left as they were.
            if (expenseViewModel.VehicleId == null || expenseViewModel.VehicleId.Value == 0)
            {
                vehicleLayout.Visibility = ViewStates.Invisible;
            }
            else
            {
                vehicleLayout.Visibility = ViewStates.Visible;
                vehicleTextView.Text = expenseViewModel.VehicleString;
                odometerTextView.Text = expenseViewModel.OdometerString;
            }

            totalCostTextView.Text = expenseViewModel.TotalCostString;

            // Tags and note use Gone, so a hidden row takes no space. Tag ids are passed to the
            // control only when they are shown.
            if (expenseViewModel.ShowTags)
            {
                tagsControl.AttributeValueIds = expenseViewModel.Tags;
                tagsLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                tagsLayout.Visibility = ViewStates.Gone;
            }

            // The note text is set only when it is shown, and otherwise the row is removed from
            // the layout.
            if (expenseViewModel.ShowNote)
            {
                this.noteTextView.Text = expenseViewModel.Note;
                noteLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                noteLayout.Visibility = ViewStates.Gone;
            }
        }
    }
}
