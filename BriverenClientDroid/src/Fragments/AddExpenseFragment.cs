/*
 * Android fragment with a form for recording an expense: category, an optional vehicle and
 * odometer, total cost, date and time, tags and a note. On resume it sets the timestamp to now,
 * unless one is already held. Unless the user has changed the vehicle or odometer, it also asks
 * the repository for the vehicle and odometer at that time; the date and time pickers repeat that
 * lookup. Saving, from the button or the menu item, checks that a cost was entered, converts the
 * values to Briveren units, stores the expense, requests a sync and raises a static navigation
 * event. Instance state carries the timestamp, vehicle, odometer, edit flag and tags through a
 * Bundle.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briveren.Client.Services;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Client.Droid.Services;
using Briveren.Client.Droid.UserControls;
using Briveren.Client.Data.General;
using Briveren.Client.Data.Model;
using Briveren.Cyradex;
using Briveren.Web;
using Android.Graphics;
using Android.Content;

namespace Briveren.Client.Droid.Fragments
{
	public class AddExpenseFragment : BriverenFragmentBase
	{
		private ExpenseCategorySelectorControl categorySelectorControl;
		/// <summary>
		/// Null until OnResume or OnViewStateRestored fills it; the pickers, save and state saving
		/// all read .Value, so they rely on one of those having run first.
		/// </summary>
		private DateTime? fuelUpDateTime;
		private VehicleSelectorSimpleControl vehicleSelectorControl;
		private TextView totalCostLabelTextView;
		private EditText totalCostEditText;
		private EditText dateEditText;
		private EditText timeEditText;
		private TagsControl tagsControl;
		private EditText noteEditText;
		private Button saveButton;

		/// <summary>
		/// Once true, SetVehicleAndOdometer stops overwriting the vehicle and odometer the user
		/// chose; it is saved and restored with instance state.
		/// </summary>
		private bool vehicleOrOdometerEditedByUser = false;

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

		List<EditText> lastEditedPricingEntry = new List<EditText>();

		public delegate void OnExpensesNavigationHandler();
		/// <summary>
		/// Static, so subscribers are shared across all instances of the fragment; it is raised
		/// only after a successful save.
		/// </summary>
		static public event OnExpensesNavigationHandler OnExpensesNavigation;

		public override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetHasOptionsMenu(true);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View rootView = inflater.Inflate(Resource.Layout.AddExpenseFragment, container, false);

			categorySelectorControl = rootView.FindViewById<ExpenseCategorySelectorControl>(Resource.Id.CategorySelectorControl);
			categorySelectorControl.Init();

			vehicleSelectorControl = rootView.FindViewById<VehicleSelectorSimpleControl>(Resource.Id.VehicleSelectorControl);
			vehicleSelectorControl.Init(GetString(Resource.String.EditFuelUpVehicleSelectorFootNote), true);

			totalCostLabelTextView = rootView.FindViewById<TextView>(Resource.Id.TotalCostLabelTextView);
			totalCostEditText = rootView.FindViewById<EditText>(Resource.Id.TotalCostMoneyEditText);
			dateEditText = rootView.FindViewById<EditText>(Resource.Id.DateEditText);
			timeEditText = rootView.FindViewById<EditText>(Resource.Id.TimeEditText);
			tagsControl = rootView.FindViewById<TagsControl>(Resource.Id.TagsControl);
			noteEditText = rootView.FindViewById<EditText>(Resource.Id.NoteEditText);

			saveButton = rootView.FindViewById<Button>(Resource.Id.SaveButton);

			vehicleSelectorControl.OdometerValueChanged += vehicleSelectorControl_OdometerValueChanged;
			vehicleSelectorControl.SelectedVehicleChanged += vehicleSelectorControl_SelectedVehicleChanged;

			saveButton.Click += saveButton_Click;

			dateEditText.Click += fuelUpDateEditText_Click;
			timeEditText.Click += fuelUpTimeEditText_Click;

			return rootView;
		}

		/// <summary>
		/// Any vehicle change counts as a user edit. When a vehicle is chosen, the odometer field
		/// is refilled from that asset's stored odometer in local units; clearing the vehicle
		/// leaves the odometer as it was.
		/// </summary>
		void vehicleSelectorControl_SelectedVehicleChanged(int? assetId)
		{
			vehicleOrOdometerEditedByUser = true;

			if (assetId.HasValue)
			{
				Asset asset = BriverenRepositoryService.GetAsset(assetId.Value);

				vehicleSelectorControl.OdometerValue = asset.Odometer.ToLocalOdometerValue();
			}
		}

		void vehicleSelectorControl_OdometerValueChanged(double odometerValue)
		{
			vehicleOrOdometerEditedByUser = true;
		}

		public override void OnStart()
		{
			base.OnStart();
		}

		public override void OnResume()
		{
			base.OnResume();

			// Only fills the time when none is held, so a restored or picked time survives later
			// resumes.
			if (!fuelUpDateTime.HasValue)
			{
				fuelUpDateTime = DateTime.Now;
				dateEditText.Text = fuelUpDateTime.Value.ToShortDateString();
				timeEditText.Text = fuelUpDateTime.Value.ToShortTimeString();
			}

			// Runs on every resume, but does nothing once the user has edited the vehicle or
			// odometer.
			SetVehicleAndOdometer();

			var currencySymbol = AppEnvironmentService.Instance.GetAppSettings().CompanySettings.CurrencySettings.CurrencySymbol;

			totalCostLabelTextView.Text = String.Format("{0} ({1})", GetString(Resource.String.ExpensePurchase), currencySymbol);
		}

		public override void OnStop()
		{
			base.OnStop();
		}

		void saveButton_Click(object sender, EventArgs e)
		{
			SaveExpense();
		}

		private void fuelUpTimeEditText_Click(object sender, EventArgs e)
		{
			// The picker opens at the current hour and minute, and its callback goes through
			// SetStartTime.
			TimePickerFragment frag = new TimePickerFragment(
			(h, m) =>
			{
				SetStartTime(h, m);
			},
				fuelUpDateTime.Value.Hour,
				fuelUpDateTime.Value.Minute);
			frag.Show(FragmentManager, "timePicker");
		}

		private void fuelUpDateEditText_Click(object sender, EventArgs e)
		{
			DatePickerFragment frag = new DatePickerFragment(
			(y, m, d) =>
			{
				// The picker's month is zero-based, hence m + 1 here and Month - 1 below; picker
				// month 0 becomes January. The hour and minute are kept and the seconds are reset
				// to 0.
				fuelUpDateTime = new DateTime(y, m + 1, d, fuelUpDateTime.Value.Hour, fuelUpDateTime.Value.Minute, 0, DateTimeKind.Local);
				dateEditText.Text = fuelUpDateTime.Value.ToAndroidShortDateString(Activity);
				SetVehicleAndOdometer();
			},
				fuelUpDateTime.Value.Year,
				fuelUpDateTime.Value.Month - 1,
				fuelUpDateTime.Value.Day);
			frag.Show(FragmentManager, "timePicker");
		}

		private void SetStartTime(int h, int m)
		{
			// The fixed date only serves to format the hour and minute; in 12-hour mode 14:05
			// shows as 2:05 followed by the culture's PM designator.
			var time = new DateTime(2000, 1, 1, h, m, 0);

			string timeString;
			if (Android.Text.Format.DateFormat.Is24HourFormat(Activity))
			{
				timeString = time.ToShortTimeString();
			}
			else
			{
				timeString = time.ToString("h:mm tt");
			}

			timeEditText.Text = timeString;
			// Keeps the selected date, replaces the hour and minute, and zeroes the seconds.
			fuelUpDateTime = new DateTime(fuelUpDateTime.Value.Year, fuelUpDateTime.Value.Month, fuelUpDateTime.Value.Day, h, m, 0, DateTimeKind.Local);
			SetVehicleAndOdometer();
		}

		private void SetVehicleAndOdometer()
		{
			if (!vehicleOrOdometerEditedByUser)
			{
				int? assetId = null;
				// Looks up the odometer and vehicle for the chosen local timestamp; assetId comes
				// back through the out parameter.
				long? odometer = BriverenRepositoryService.GetOdometer(Time.ToCyradexTime(fuelUpDateTime.Value), out assetId);

				// A null assetId clears the selection, while the odometer is overwritten only when
				// a value was found.
				vehicleSelectorControl.SelectedVehicleId = assetId;
				if (odometer.HasValue)
				{
					vehicleSelectorControl.OdometerValue = odometer.Value.ToLocalOdometerValue();
				}
			}
		}

		private void SaveExpense()
		{
			string validationText = string.Empty;

			// Total cost is the only required field; empty or whitespace-only text fails.
			if (string.IsNullOrWhiteSpace(totalCostEditText.Text))
			{
				validationText += string.Format("- {0}\n", GetString(Resource.String.ExpenseEnterTotalCost));
			}

			if (!String.IsNullOrEmpty(validationText))
			{
				// Drops the trailing newline of the last "- item" line before showing the dialog.
				validationText = validationText.Remove(validationText.Length - 1);
				var builder = new AlertDialog.Builder(Activity);
				builder.SetTitle(GetString(Resource.String.ErrorMessage));
				builder.SetMessage(validationText);
				builder.SetCancelable(false);
				builder.SetPositiveButton(GetString(Resource.String.OK), delegate { return; });
				builder.Show();
				return;
			}

			Guid accountId = AppEnvironmentService.Instance.CurrentSession.AccountId;

			int? assetId = null;
			long? odometerMeters = null;
			// The odometer is stored only together with a vehicle; with no vehicle both stay null.
			if (vehicleSelectorControl.SelectedVehicleId.HasValue)
			{
				assetId = vehicleSelectorControl.SelectedVehicleId.Value;
				odometerMeters = vehicleSelectorControl.OdometerValue.ToBriverenOdometerValue();
			}
			// Parses the text again and converts it to the long money unit used by the repository.
			long totalCost = totalCostEditText.Text.ToDouble().ToBriverenMoney();
			// The expense time is stored as UTC in Cyradex time. OnViewStateRestored reverses this
			// with FromCyradexTime(...).ToLocalTime().
			int expenseDateTime = fuelUpDateTime.Value.ToUniversalTime().ToCyradexTime();
			// The tag ids and the category id are merged into one attribute array; a null tag list
			// or no category just contributes nothing.
			var attributeValueIds = new List<int>();
			if (tagsControl.AttributeValueIds != null)
			{
				attributeValueIds.AddRange(tagsControl.AttributeValueIds);
			}
			if (categorySelectorControl.SelectedCategoryId.HasValue)
			{
				attributeValueIds.Add(categorySelectorControl.SelectedCategoryId.Value);
			}
			string note = noteEditText.Text;

			BriverenRepositoryService.AddExpense(accountId, assetId, odometerMeters, totalCost, expenseDateTime, note, attributeValueIds.ToArray());

			// Asks for a sync right after the local insert so the new expense is pushed without
			// waiting.
			AppEnvironmentService.Instance.ExplicitSync();

			// Subscribers handle leaving this screen; with none attached, the form simply stays
			// open.
			if (OnExpensesNavigation != null) OnExpensesNavigation();
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater menuInflater)
		{
			menuInflater.Inflate(Resource.Menu.save, menu);
			var item = menu.FindItem(Resource.Id.save);
			// The save menu icon is drawn from a font glyph, tinted with the app's slate-gray
			// color.
			item.SetIcon(ClientUtil.GetIconFromFont("\uE445", FontType.UltralightMed, 32, 9, Application.Context.Resources.GetColor(Resource.Color.tsipen_slategray)));
			base.OnCreateOptionsMenu(menu, menuInflater);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.save:
					SaveExpense();
					return true;
				default:
					return base.OnOptionsItemSelected(item);
			}
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);

			// Stored as UTC Cyradex time, matching how OnViewStateRestored converts it back to
			// local time.
			outState.PutInt("FuelUpDateTime", fuelUpDateTime.Value.ToUniversalTime().ToCyradexTime());
			// 0 stands for no vehicle, and the restore step maps 0 back to null.
			outState.PutInt("VehicleId", vehicleSelectorControl.SelectedVehicleId.HasValue ? vehicleSelectorControl.SelectedVehicleId.Value : 0);
			outState.PutDouble("OdometerValue", vehicleSelectorControl.OdometerValue);
			outState.PutBoolean("VehicleOrOdometerEditedByUser", vehicleOrOdometerEditedByUser);
			outState.PutIntArray("AttributeValueIds", tagsControl.AttributeValueIds);
		}

		/// <summary>
		/// Android calls this after OnCreateView and before OnStart, so a restored timestamp is
		/// already set when OnResume checks HasValue and is not replaced by now.
		/// </summary>
		public override void OnViewStateRestored(Bundle savedInstanceState)
		{
			base.OnViewStateRestored(savedInstanceState);

			if (savedInstanceState != null)
			{
				fuelUpDateTime = Time.FromCyradexTime(savedInstanceState.GetInt("FuelUpDateTime")).ToLocalTime();
				int vehicleId = savedInstanceState.GetInt("VehicleId", 0);
				vehicleSelectorControl.SelectedVehicleId = vehicleId == 0 ? (int?)null : vehicleId;
				double odometerValue = savedInstanceState.GetDouble("OdometerValue", 0);
				vehicleSelectorControl.OdometerValue = odometerValue;
				vehicleOrOdometerEditedByUser = savedInstanceState.GetBoolean("VehicleOrOdometerEditedByUser", false);
				// GetIntArray can return null here; SaveExpense null-checks the tag ids before
				// using them.
				tagsControl.AttributeValueIds = savedInstanceState.GetIntArray("AttributeValueIds");
			}
		}
	}
}
