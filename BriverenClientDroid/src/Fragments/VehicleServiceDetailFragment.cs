/*
 * Displays a stored vehicle service expense read-only, in the same way as the fuel-up detail view.
 * OnCreateView caches the views and locks both attribute controls against editing. On each resume,
 * OnResume reloads the expense by ExpenseId, builds an ExpenseViewModel and fills the views from
 * it. The services control is filled every time, while the tags and note sections collapse when
 * the view model reports nothing to show.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Briveren.Client.Data.Settings;
using Briveren.Client.Droid.Model;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Data.General;
using Briveren.Client.Droid.UserControls;

namespace Briveren.Client.Droid.Fragments
{
	public class VehicleServiceDetailFragment : BriverenFragmentBase
	{
		/// <summary>
		/// The host must set this before OnResume runs, because it is the only link to the expense
		/// that gets loaded.
		/// </summary>
		public Guid ExpenseId { get; set; }

		TextView spentOnTextView;
		TextView totalCostTextView;
		TextView vehicleTextView;
		TextView odometerTextView;

		LinearLayout tagsLayout;
		VehicleServicesControl vehicleServicesControl;
		TagsControl tagsControl;
		LinearLayout noteLayout;
		TextView noteTextView;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.VehicleServiceDetailFragment, container, false);

			spentOnTextView = view.FindViewById<TextView>(Resource.Id.spentOnTextView);
			totalCostTextView = view.FindViewById<TextView>(Resource.Id.totalCostTextView);
			vehicleTextView = view.FindViewById<TextView>(Resource.Id.vehicleTextView);
			odometerTextView = view.FindViewById<TextView>(Resource.Id.odometerTextView);
			tagsLayout = view.FindViewById<LinearLayout>(Resource.Id.tagsLayout);
			tagsControl = view.FindViewById<TagsControl>(Resource.Id.tagsControl);
			vehicleServicesControl = view.FindViewById<VehicleServicesControl>(Resource.Id.vehicleServicesControl);
			noteLayout = view.FindViewById<LinearLayout>(Resource.Id.noteLayout);
			noteTextView = view.FindViewById<TextView>(Resource.Id.noteTextView);

			tagsControl.IsReadOnly = true;
			// On this screen both controls only display attribute values.
			vehicleServicesControl.IsReadOnly = true;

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

			// The expense is fetched again on every resume, so the screen shows the latest stored
			// state each time it returns to the foreground.
			var expense = BriverenRepositoryService.GetExpense(ExpenseId, true);
			var currencySymbol = appSettings.CompanySettings.CurrencySettings.CurrencySymbol;

			var expenseViewModel = new ExpenseViewModel(Activity, expense);

			spentOnTextView.Text = expenseViewModel.SpentOnString;
			totalCostTextView.Text = expenseViewModel.TotalCostString;
			vehicleTextView.Text = expenseViewModel.VehicleString;
			odometerTextView.Text = expenseViewModel.OdometerWithDistanceString;

            // Services are assigned without a visibility check; there is no show or hide toggle
            // for this section here, unlike tags and notes.
            vehicleServicesControl.AttributeValueIds = expenseViewModel.VehicleServicesIds;

            // When the view model reports no tags, Gone removes the tag section from the layout
            // entirely.
            if (expenseViewModel.ShowTags)
			{
				tagsControl.AttributeValueIds = expenseViewModel.Tags;
				tagsLayout.Visibility = ViewStates.Visible;
			}
			else
			{
				tagsLayout.Visibility = ViewStates.Gone;
			}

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
