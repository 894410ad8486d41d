/*
 * Shows a read-only summary of one stored fuel-up expense, identified by ExpenseId. OnCreateView
 * inflates the layout, caches the text views and the tag control, and locks the tags against
 * editing. OnResume reloads the expense from the repository on every resume, wraps it in an
 * ExpenseViewModel and copies that model's preformatted strings into the views. The tag and note
 * sections are filled and shown only when the view model asks for them, and are collapsed
 * otherwise.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Briveren.Client.Data.Model;
using Briveren.Client.Data.Settings;
using Briveren.Client.Droid.Model;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Data.General;
using Briveren.Client.Droid.UserControls;
namespace Briveren.Client.Droid.Fragments
{
	public class FuelUpDetailFragment : BriverenFragmentBase
	{
        /// <summary>
        /// Passed to BriverenRepositoryService.GetExpense on each resume. It is not read from the
        /// fragment arguments, so the host has to assign it before the fragment resumes.
        /// </summary>
        public Guid ExpenseId { get; set; }

        TextView spentOnTextView;
        TextView vehicleTextView;
        TextView odometerTextView;
        TextView costPerMileageHeaderTextView;
        TextView costPerMileageTextView;
        TextView averageConsumptionTextView;
        TextView costPerUnitLabelTextView;
        TextView costPerUnitTextView;
        TextView volumeTextView;
        TextView totalCostTextView;
        TextView fullTankTextView;
        TextView missedPreviousTextView;

        LinearLayout tagsLayout;
        TagsControl tagsControl;
        LinearLayout noteLayout;
        TextView noteTextView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.FuelUpDetailFragment, container, false);

            spentOnTextView = view.FindViewById<TextView> (Resource.Id.spentOnTextView);
            vehicleTextView = view.FindViewById<TextView> (Resource.Id.vehicleTextView);
            odometerTextView = view.FindViewById<TextView> (Resource.Id.odometerTextView);
            costPerMileageHeaderTextView = view.FindViewById<TextView> (Resource.Id.costPerMileageHeaderTextView);
            costPerMileageTextView = view.FindViewById<TextView> (Resource.Id.costPerMileageTextView);
            averageConsumptionTextView = view.FindViewById<TextView> (Resource.Id.averageConsumptionTextView);
            costPerUnitLabelTextView = view.FindViewById<TextView> (Resource.Id.costPerUnitLabelTextView);
            costPerUnitTextView = view.FindViewById<TextView> (Resource.Id.costPerUnitTextView);
            volumeTextView = view.FindViewById<TextView> (Resource.Id.volumeTextView);
            totalCostTextView = view.FindViewById<TextView> (Resource.Id.totalCostTextView);
            fullTankTextView = view.FindViewById<TextView> (Resource.Id.fullTankTextView);
            missedPreviousTextView = view.FindViewById<TextView> (Resource.Id.missedPreviousTextView);

            tagsLayout = view.FindViewById<LinearLayout>(Resource.Id.tagsLayout);
            tagsControl = view.FindViewById<TagsControl>(Resource.Id.tagsControl);
            noteLayout = view.FindViewById<LinearLayout>(Resource.Id.noteLayout);
            noteTextView = view.FindViewById<TextView>(Resource.Id.noteTextView);

            // Tags are only displayed on this screen, so the control is set to read-only.
            tagsControl.IsReadOnly = true;

            return view;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

        public override void OnResume()
        {
            base.OnResume();

            AppSettings appSettings = AppEnvironmentService.Instance.GetAppSettings();

            var distanceUnit = Measurement.GetDistanceUnit(appSettings.RegionalSettings.MeasurementUnit, UnitLevel.Os);
            var fuelVolumeUnit = Measurement.GetFuelVolumeUnit(appSettings.RegionalSettings.FuelingUnit);
            var measurementUnit = appSettings.RegionalSettings.MeasurementUnit;

            // The expense is fetched again on every resume rather than once in OnCreateView, so
            // changes saved while the fragment was in the background appear when it returns.
            var expense = BriverenRepositoryService.GetExpense(ExpenseId, true);
            var currencySymbol = appSettings.CompanySettings.CurrencySettings.CurrencySymbol;

            // Dates, units, costs and flags are all formatted inside ExpenseViewModel; this
            // fragment only assigns the resulting strings.
            var expenseViewModel = new ExpenseViewModel(Activity, expense);

            spentOnTextView.Text = expenseViewModel.SpentOnString;
            vehicleTextView.Text = expenseViewModel.VehicleString;
            odometerTextView.Text = expenseViewModel.OdometerWithDistanceString;
            // Joins the localized label and the distance unit text for the user's measurement
            // setting with one space, for example label, space, unit.
            costPerMileageHeaderTextView.Text = string.Format("{0} {1}", Activity.GetString(Resource.String.fuelUpOverview_CostPerMileage), Measurement.GetDistanceUnitFor(measurementUnit, UnitLevel.Os).GetText(false));
            costPerMileageTextView.Text = expenseViewModel.CostPerMileageString;
            averageConsumptionTextView.Text = expenseViewModel.ConsumptionString;
            // Uses the same "label unit" pattern, here with the text of the fueling volume unit
            // from the regional settings.
            costPerUnitLabelTextView.Text = string.Format("{0} {1}", Activity.GetString(Resource.String.fuelUpOverview_CostPerMileage), fuelVolumeUnit.GetText());
            costPerUnitTextView.Text = expenseViewModel.PricePerUnitString;
            volumeTextView.Text = expenseViewModel.VolumeString;
            totalCostTextView.Text = expenseViewModel.TotalCostString;
            fullTankTextView.Text = expenseViewModel.IsFullTankString;
            missedPreviousTextView.Text = expenseViewModel.MissedPreviousString;

            // Gone, unlike Invisible, also releases the section's space, so an expense without
            // tags leaves no empty gap. The control is given IDs only when the section will be
            // shown.
            if (expenseViewModel.ShowTags)
            {
                tagsControl.AttributeValueIds = expenseViewModel.Tags;
                tagsLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                tagsLayout.Visibility = ViewStates.Gone;
            }

            // The note follows the same rule. Its text is set only when the section is shown, so a
            // hidden note section keeps whatever text it held before.
            if (expenseViewModel.ShowNote)
            {
                noteTextView.Text = expenseViewModel.Note;
                noteLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                noteLayout.Visibility = ViewStates.Gone;
            }
        }
    }
}
