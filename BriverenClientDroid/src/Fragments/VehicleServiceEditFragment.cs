/*
 * Edits an existing vehicle service expense. OnCreateView caches the input controls and wires up
 * the save button and the date and time pickers. OnResume fills the controls from the stored
 * expense only on its first run, and the saved-state handlers carry the chosen date and time
 * across recreation. expenseDateTime is shared by the pickers, the save path and the state
 * handlers; it holds local time, which is converted to UTC for storage. Saving from either the
 * button or the menu item validates the input, writes the expense back, requests a sync and raises
 * a static navigation event.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text.Format;
using Android.Views;
using Android.Widget;

using Briveren.Client.Data.Model;
using Briveren.Client.Data.Settings;
using Briveren.Client.Droid.Model;
using Briveren.Client.Droid.Services;
using Briveren.Client.Services;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Data.General;
using Briveren.Client.Data.General;
using Briveren.Client.Droid.UserControls;
using Briveren.Web;
using Briveren.Cyradex;

namespace Briveren.Client.Droid.Fragments
{
	public class VehicleServiceEditFragment : BriverenFragmentBase
	{
		/// <summary>
		/// Identifies both the expense that is loaded and the record that is overwritten on save,
		/// because the same ID is placed on the Expense built in SaveExpense.
		/// </summary>
		public Guid ExpenseId { get; set; }

        VehicleServicesControl vehicleServicesControl;
        /// <summary>
        /// Stays null until OnViewStateRestored or OnResume sets it. The picker handlers,
        /// SaveExpense and OnSaveInstanceState all read .Value, so they depend on one of those
        /// having run first.
        /// </summary>
        DateTime? expenseDateTime;
        /// <summary>
        /// Guards the one-time load in OnResume.
        /// </summary>
        bool expenseLoaded;
        /// <summary>
        /// Set once a saved date and time have been restored, so that the first load does not
        /// replace them with the stored expense date.
        /// </summary>
        bool expenseDateTimeRestored;
		VehicleSelectorSimpleControl vehicleSelectorControl;
        TextView costLabelTextView;
        EditText totalCostEditText;
        EditText dateEditText;
        EditText timeEditText;
		TagsControl tagsControl;
		EditText noteEditText;
		Button saveButton;
		public delegate void OnVehicleServiceDetailNavigationHandler();
		/// <summary>
		/// The event is static, so its subscribers are shared by every instance and stay attached
		/// until they unsubscribe. It is raised after each successful save.
		/// </summary>
		public static event OnVehicleServiceDetailNavigationHandler OnVehicleServiceDetailNavigation;
		List<EditText> lastEditedPricingEntry = new List<EditText> ();

        double totalCostEditTextValue
        {
            get
            {
                return totalCostEditText.Text.ToDouble();
            }
            set
            {
                totalCostEditText.Text = value.ToString("F2").ToDotString();
            }
        }
        
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// A fragment must make this call for OnCreateOptionsMenu to run, and that method adds
			// the save menu item.
			SetHasOptionsMenu(true);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.VehicleServiceEditFragment, container, false);

            vehicleServicesControl = view.FindViewById<VehicleServicesControl>(Resource.Id.vehicleServicesControl);
			vehicleSelectorControl = view.FindViewById<VehicleSelectorSimpleControl>(Resource.Id.vehicleSelectorControl);
			vehicleSelectorControl.Init(GetString(Resource.String.FuelUpAdd_VehicleSelector_DefaultString), true);
            costLabelTextView = view.FindViewById<TextView>(Resource.Id.costLabelTextView);
            totalCostEditText = view.FindViewById<EditText>(Resource.Id.totalCostEditText);
            dateEditText = view.FindViewById<EditText>(Resource.Id.dateEditText);
            timeEditText = view.FindViewById<EditText>(Resource.Id.timeEditText);
			tagsControl = view.FindViewById<TagsControl>(Resource.Id.tagsControl);
			noteEditText = view.FindViewById<EditText>(Resource.Id.noteEditText);
			saveButton = view.FindViewById<Button>(Resource.Id.saveButton);
            saveButton.Click += saveButton_Click;
            // Each picker writes the chosen value back into expenseDateTime and into its own text
            // field.
            dateEditText.Click += fuelUpDateEditText_Click;
            timeEditText.Click += fuelUpTimeEditText_Click;
            return view;
		}

		public override void OnResume()
		{
			base.OnResume();

            // Sets a fallback of the current time, but the stored expense's values below overwrite
            // it on the first load.
            if (!expenseDateTime.HasValue)
            {
                expenseDateTime = DateTime.Now;

                dateEditText.Text = expenseDateTime.Value.ToShortDateString();
                timeEditText.Text = expenseDateTime.Value.ToShortTimeString();
            }

            AppSettings appSettings = AppEnvironmentService.Instance.GetAppSettings();
			var distanceUnit = Measurement.GetDistanceUnit(appSettings.RegionalSettings.MeasurementUnit, UnitLevel.Os);
			var fuelVolumeUnit = Measurement.GetFuelVolumeUnit(appSettings.RegionalSettings.FuelingUnit);

			// The expense is fetched on every resume even though its values are applied only on
			// the first one; the cost label's currency symbol is refreshed each time.
			var expense = BriverenRepositoryService.GetExpense(ExpenseId, true);
			var currencySymbol = appSettings.CompanySettings.CurrencySettings.CurrencySymbol;
            costLabelTextView.Text = string.Format("{0} ({1})", GetString(Resource.String.vehicleServiceAdd_Cost), currencySymbol);

			// The stored values are loaded only once, so unsaved edits survive a later resume.
			if (expenseLoaded)
			{
				return;
			}
			expenseLoaded = true;

			var expenseViewModel = new ExpenseViewModel(Activity, expense);

			vehicleServicesControl.AttributeValueIds = expenseViewModel.VehicleServicesIds;
			// A date and time restored from the saved state are kept.
			if (!expenseDateTimeRestored)
			{
				expenseDateTime = expenseViewModel.SpentOn;
				dateEditText.Text = expenseViewModel.DateString;
				timeEditText.Text = expenseViewModel.TimeString;
			}

            vehicleSelectorControl.SelectedVehicleId = expenseViewModel.VehicleId;

            // The odometer is set only when the expense has both a vehicle and a reading;
            // otherwise the selector keeps its own value.
            if (expenseViewModel.VehicleId.HasValue)
            {
                if (expenseViewModel.Odometer.HasValue)
                {
                    vehicleSelectorControl.OdometerValue = expenseViewModel.Odometer.Value;
                }
            }

			totalCostEditText.Text = expenseViewModel.TotalCostStringWithoutUnit;
			tagsControl.AttributeValueIds = expenseViewModel.Tags;
			noteEditText.Text = expenseViewModel.Note;
		}

		public override void OnStop()
		{
			base.OnStop();
		}

        void saveButton_Click(object sender, EventArgs e)
        {
			SaveExpense();
        }

		void fuelUpTimeEditText_Click(object sender, EventArgs e)
		{
            // The picker opens on the hour and minute currently held, and its callback passes the
            // choice to SetStartTime.
            new TimePickerFragment(delegate (int h, int m) { SetStartTime(h, m); }, expenseDateTime.Value.Hour, expenseDateTime.Value.Minute).Show(FragmentManager, "timePicker");
		}

        void fuelUpDateEditText_Click(object sender, EventArgs e)
        {
            // Android date picker months are zero-based, so m + 1 is used here and Month - 1 when
            // the picker opens; a picked month index of 2 gives March. The time of day already
            // held is kept.
            new DatePickerFragment(delegate (int y, int m, int d) { 
                expenseDateTime = new DateTime(y, m + 1, d, expenseDateTime.Value.Hour, expenseDateTime.Value.Minute, 0, DateTimeKind.Local);
                dateEditText.Text = expenseDateTime.Value.ToAndroidShortDateString(Activity);
            }, 
                                        expenseDateTime.Value.Year, expenseDateTime.Value.Month - 1, expenseDateTime.Value.Day).Show(FragmentManager, "timePicker");
        }
        
        void SetStartTime(int h, int m)
        {
            // The fixed date exists only so the chosen time can be formatted. With a 24-hour
            // setting the culture's short time pattern is used; otherwise "h:mm tt" turns 14:05
            // into "2:05" followed by the culture's PM designator.
            DateTime time = new DateTime(2000, 1, 1, h, m, 0);
            string formattedTime;
            if (DateFormat.Is24HourFormat(Activity))
            {
                formattedTime = time.ToShortTimeString();
            }
            else
            {
                formattedTime = time.ToString("h:mm tt");
            }

            timeEditText.Text = formattedTime;

            // Keeps the date already held and replaces only the hour and minute, with seconds set
            // to zero.
            expenseDateTime = new DateTime(expenseDateTime.Value.Year, expenseDateTime.Value.Month, expenseDateTime.Value.Day, h, m, 0, DateTimeKind.Local);
        }

		void SaveExpense()
		{
			// Each failed check appends a "- message\n" line, and the final newline is trimmed
			// before display, so two failures give "- A\n- B".
			var warningMessage = string.Empty;

			if (!vehicleSelectorControl.SelectedVehicleId.HasValue)
			{
				warningMessage += string.Format("- {0}\n", GetString(Resource.String.FuelUpAdd_Warning_PleaseSelectVehicle));
			}

			if (string.IsNullOrWhiteSpace(totalCostEditText.Text))
			{
				warningMessage += string.Format("- {0}\n", GetString(Resource.String.ExpenseAdd_Warning_Cost));
			}

			if (!string.IsNullOrEmpty(warningMessage))
			{
				warningMessage = warningMessage.Remove(warningMessage.Length - 1);

				var dialog = new AlertDialog.Builder (Activity);
				dialog.SetTitle (GetString (Resource.String.common_warning));
				dialog.SetMessage (warningMessage);
				dialog.SetCancelable (false);
				// The dialog only informs the user. Its OK handler does nothing, so the form stays
				// open with all entries untouched.
				dialog.SetPositiveButton(GetString(Resource.String.common_ok), delegate { return; });
				dialog.Show ();
			}
			else
			{
                var expenseFromControls = new Expense
                {
                    ExpenseId = ExpenseId,
                    AssetId = vehicleSelectorControl.SelectedVehicleId,
                    Odometer = vehicleSelectorControl.OdometerValue.ToBriverenOdometerValue(),
                    TotalCostBm = totalCostEditText.Text.ToDouble().ToBriverenMoney(),
                    SpentOnSutc = expenseDateTime.Value.ToUniversalTime().ToCyradexTime(),
                    Note = noteEditText.Text
                };

                // Tags and selected vehicle services are stored together in one AttributeValueIds
                // array, tags first. A null tag list, or a null or empty service list, adds
                // nothing.
                var allAttribuesViMs = new List<int>();

                if (tagsControl.AttributeValueIds != null)
                {
                    allAttribuesViMs.AddRange(tagsControl.AttributeValueIds);
                }

                if (vehicleServicesControl.AttributeValueIds != null && vehicleServicesControl.AttributeValueIds.Any())
                {
                    allAttribuesViMs.AddRange(vehicleServicesControl.AttributeValueIds);
                }

                expenseFromControls.AttributeValueIds = allAttribuesViMs.ToArray();

				BriverenRepositoryService.UpdateExpense(expenseFromControls);

				// The sync is requested right after the local update and before the navigation
				// event is raised.
				AppEnvironmentService.Instance.ExplicitSync();

                // The event is null when nobody has subscribed, which is why it is checked before
                // being raised.
                if (OnVehicleServiceDetailNavigation != null)
                {
                    OnVehicleServiceDetailNavigation();
                }
			}
		}

		public override void OnCreateOptionsMenu (IMenu menu, MenuInflater menuInflater)
		{
			menuInflater.Inflate (Resource.Menu.MenuItemCheck, menu);
			var item = menu.FindItem(Resource.Id.save_button_menu_item);
			// The icon is drawn from a font glyph in the header font color.
			item.SetIcon(ClientUtil.GetIconFromFont("\uE445", FontType.AwesomeSolid, 32, 9, Application.Context.Resources.GetColor(Resource.Color.HeaderFontColor)));
			base.OnCreateOptionsMenu (menu, menuInflater);
		}
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId) 
			{
				// This menu item takes the same path as the save button and returns true to mark
				// the selection as handled; any other item goes to the base class.
				case Resource.Id.save_button_menu_item:
					
					SaveExpense();
					
					return true;

			}
			return base.OnOptionsItemSelected (item);
		}

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // The held local time is stored as UTC through ToCyradexTime, and OnViewStateRestored
            // converts it back to local time. This line reads .Value directly.
            outState.PutInt("ExpenseOnSutc", expenseDateTime.Value.ToUniversalTime().ToCyradexTime());
        }

        public override void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);

            // On recreation this runs before OnResume, so the restored time and the flag are
            // already set when the first load decides whether to keep the stored date.
            if (savedInstanceState != null)
            {
                expenseDateTime = savedInstanceState.GetInt("ExpenseOnSutc").FromCyradexTime().ToLocalTime();
                expenseDateTimeRestored = true;
            }
        }
    }
}
