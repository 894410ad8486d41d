/*
 * Screen for entering a fuel purchase: the user picks a vehicle and odometer, a date and time,
 * total cost, price per unit and volume, two fill-up flags, tags and a note, then saves. Until the
 * user touches the vehicle or odometer, both are filled from the repository's odometer reading for
 * the chosen fuel-up time, and refilled whenever the date or time changes. The three pricing
 * fields are linked, so editing any two of them derives the third, using a history of which field
 * was edited last. Saving checks the required fields, writes the fuel-up through the repository
 * service, requests a sync and raises a static navigation event. The time, vehicle, odometer, edit
 * flag and tags are carried across recreation in the instance-state bundle.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.OS;
using Android.Content;
using Android.Widget;
using Briveren.Web;
using Briveren.Cyradex;
using Briveren.Client.Droid.UserControls;
using Briveren.Client.Services;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Client.Data;
using Briveren.Client.Data.General;
using Briveren.Client.Data.Model;
using Briveren.Client.Droid.Services;
using Briveren.Data.General;
using Android.Text;

namespace Briveren.Client.Droid.Fragments
{
    public class AddFuelUpFragment : BriverenFragmentBase
    {
        /// <summary>
        /// Local fuel-up time. It stays null until OnResume sets it to now or OnViewStateRestored
        /// restores it, and the date and time click handlers and SaveExpense read .Value from it
        /// after that.
        /// </summary>
        private DateTime? fuelUpDateTime;
        private VehicleSelectorSimpleControl vehicleSelectorControl;
        private TextView totalCostLabelTextView;
        private EditText totalCostEditText;
        private TextView costPerUnitLabelTextView;
        private TextView volumeLabelTextView;
        private EditText costPerUnitEditText;
        private EditText volumeEditText;
        /// <summary>
        /// Set once the user changes the vehicle or odometer. From then on SetVehicleAndOdometer
        /// leaves both alone, so a later date or time change does not overwrite the user's choice.
        /// </summary>
        private bool vehicleOrOdometerEditedByUser;
        /// <summary>
        /// Pricing fields in the order they were edited, newest first. A field is pushed only when
        /// it differs from the current head and has non-blank text, so entries 0 and 1 are always
        /// two different fields, and index 1 names the field that the derivation pairs with.
        /// </summary>
        private List<EditText> lastEditedPricingEntry = new List<EditText>();
        private EditText fuelUpDateEditText;
        private EditText fuelUpTimeEditText;
        private CheckedTextView fullTankCheckedTextView;
        private CheckedTextView missedPreviousFuelUpCheckedTextView;
        private TagsControl tagsControl;
        private EditText noteEditText;
        private Button saveButton;

        private double totalCostEditTextValue
        {
            get { return totalCostEditText.Text.ToDouble(); }
            set { totalCostEditText.Text = value.ToString("F2").ToDotString(); }
        }

        /// <summary>
        /// Same as the total cost property, but formatted with three decimals.
        /// </summary>
        private double costPerUnitEditTextValue
        {
            get { return costPerUnitEditText.Text.ToDouble(); }
            set { costPerUnitEditText.Text = value.ToString("F3").ToDotString(); }
        }

        private double volumeEditTextValue
        {
            get { return volumeEditText.Text.ToDouble(); }
            set { volumeEditText.Text = value.ToString("F2").ToDotString(); }
        }

        /// <summary>
        /// Static, so it is shared by every instance of this fragment. It is raised at the end of a
        /// successful save, when anything has subscribed.
        /// </summary>
        public static event OnExpensesNavigationHandler OnExpensesNavigation;

        #region Base Class Overriden Methods

        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Enabling the options menu is what makes OnCreateOptionsMenu and
            // OnOptionsItemSelected run for this fragment.
            SetHasOptionsMenu(true);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Initialize the view
            View view = inflater.Inflate(Resource.Layout.AddFuelUpPhone, container, false);
            // Controls are looked up once here, and every later method reads these fields and
            // expects them to be set.
            vehicleSelectorControl = view.FindViewById<VehicleSelectorSimpleControl>(Resource.Id.vehicleSelectorSimpleControl);
            vehicleSelectorControl.Init(null, true);
            totalCostLabelTextView = view.FindViewById<TextView>(Resource.Id.totalCostLabelTextView);
            totalCostEditText = view.FindViewById<EditText>(Resource.Id.totalCostEditText);
            costPerUnitLabelTextView = view.FindViewById<TextView>(Resource.Id.costPerUnitLabelTextView);
            costPerUnitEditText = view.FindViewById<EditText>(Resource.Id.costPerUnitEditText);
            volumeLabelTextView = view.FindViewById<TextView>(Resource.Id.volumeLabelTextView);
            volumeEditText = view.FindViewById<EditText>(Resource.Id.volumeEditText);
            fuelUpDateEditText = view.FindViewById<EditText>(Resource.Id.fuelUpDateEditText);
            fuelUpTimeEditText = view.FindViewById<EditText>(Resource.Id.fuelUpTimeEditText);
            fullTankCheckedTextView = view.FindViewById<CheckedTextView>(Resource.Id.fullTankCheckedTextView);
            missedPreviousFuelUpCheckedTextView = view.FindViewById<CheckedTextView>(Resource.Id.missedPreviousFuelUpCheckedTextView);
            tagsControl = view.FindViewById<TagsControl>(Resource.Id.tagsControl);
            noteEditText = view.FindViewById<EditText>(Resource.Id.noteEditText);
            saveButton = view.FindViewById<Button>(Resource.Id.saveButton);

            vehicleSelectorControl.OdometerValueChanged += vehicleSelectorControl_OdometerValueChanged;
            vehicleSelectorControl.SelectedVehicleChanged += vehicleSelectorControl_SelectedVehicleChanged;
            // Full tank starts checked, so by default a save sends
            // isFirstFillUpAfterMissedFullTank as false.
            fullTankCheckedTextView.Checked = true;

            saveButton.Click += saveButton_Click;
            fuelUpDateEditText.Click += fuelUpDateEditText_Click;
            fuelUpTimeEditText.Click += fuelUpTimeEditText_Click;
            fullTankCheckedTextView.Click += fullTankCheckedTextView_Click;
            missedPreviousFuelUpCheckedTextView.Click += missedPreviousFuelUpCheckedTextView_Click;
            
            return view;
        }

        /// <summary>
        /// Any vehicle choice marks the form as user-edited, which stops the automatic fill. It
        /// then loads that vehicle's stored odometer, converted with ToLocalOdometerValue. A null
        /// id leaves the odometer unchanged.
        /// </summary>
        void vehicleSelectorControl_SelectedVehicleChanged(int? assetId)
        {
            vehicleOrOdometerEditedByUser = true;
            if (assetId != null)
            {
                Asset asset = BriverenRepositoryService.GetAsset(assetId.Value);
                vehicleSelectorControl.OdometerValue = asset.Odometer.ToLocalOdometerValue();
            }
        }

        void vehicleSelectorControl_OdometerValueChanged(double odometerValue)
        {
            vehicleOrOdometerEditedByUser = true;
        }

        /// <summary>
        /// Pairs with UnhookPriceChange. Both are called around every programmatic write to the
        /// pricing fields, so those writes do not re-enter these handlers, reorder the edit history
        /// or recurse.
        /// </summary>
        void HookPriceChange()
        {
            totalCostEditText.AfterTextChanged += totalCostEditText_AfterTextChanged;
            costPerUnitEditText.AfterTextChanged += pricePerUnitEditText_AfterTextChanged;
            volumeEditText.AfterTextChanged += unitsCountEditText_AfterTextChanged;
        }

        void UnhookPriceChange()
        {
            totalCostEditText.AfterTextChanged -= totalCostEditText_AfterTextChanged;
            costPerUnitEditText.AfterTextChanged -= pricePerUnitEditText_AfterTextChanged;
            volumeEditText.AfterTextChanged -= unitsCountEditText_AfterTextChanged;
        }

        /// <summary>
        /// Total changed: keep whichever of price or volume was edited before it, and derive the
        /// other. Example: with price 1.250 entered and then total 50, volume becomes 50 / 1.25 =
        /// 40.00. A zero divisor clears the derived field instead of dividing.
        /// </summary>
        void totalCostEditText_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            updatePriceEntry(sender);

            if (lastEditedPricingEntry.Count > 1)
            {
                UnhookPriceChange();
                if (lastEditedPricingEntry[1] == costPerUnitEditText)
                {
                    if (costPerUnitEditTextValue == 0) { volumeEditText.Text = string.Empty; }
                    else { volumeEditTextValue = totalCostEditTextValue / costPerUnitEditTextValue; }
                }
                else if (lastEditedPricingEntry[1] == volumeEditText)
                {
                    if (volumeEditTextValue == 0) { costPerUnitEditText.Text = string.Empty; }
                    else { costPerUnitEditTextValue = totalCostEditTextValue / volumeEditTextValue; }
                }
                HookPriceChange();
            }
        }

        /// <summary>
        /// Price changed: if the total was the previous edit, volume = total / price, and it is
        /// cleared when the price is zero. If volume was the previous edit, total = price × volume,
        /// for example 1.500 × 30 = 45.00.
        /// </summary>
        void pricePerUnitEditText_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {            
            updatePriceEntry(sender);

            if (lastEditedPricingEntry.Count > 1)
            {
                UnhookPriceChange();                
                if (lastEditedPricingEntry[1] == totalCostEditText)
                {
                    if (costPerUnitEditTextValue == 0) { volumeEditText.Text = string.Empty; }
                    else { volumeEditTextValue = totalCostEditTextValue / costPerUnitEditTextValue; }
                }
                else if (lastEditedPricingEntry[1] == volumeEditText)
                {
                    totalCostEditTextValue = costPerUnitEditTextValue * volumeEditTextValue;
                }
                HookPriceChange();
            }                 
        }

        /// <summary>
        /// Volume changed: if the total was the previous edit, price = total / volume to three
        /// decimals, for example 50 / 40 = 1.250, and it is cleared when the volume is zero. If
        /// price was the previous edit, total = volume × price.
        /// </summary>
        void unitsCountEditText_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            updatePriceEntry(sender);

            if (lastEditedPricingEntry.Count > 1)
            {
                UnhookPriceChange();
                if (lastEditedPricingEntry[1] == totalCostEditText)
                {
                    if (volumeEditTextValue == 0) { costPerUnitEditText.Text = string.Empty; }
                    else { costPerUnitEditTextValue = totalCostEditTextValue / volumeEditTextValue; }
                }
                else if (lastEditedPricingEntry[1] == costPerUnitEditText)
                {
                    totalCostEditTextValue = volumeEditTextValue * costPerUnitEditTextValue;
                }
                HookPriceChange();
            }
        }

        /// <summary>
        /// Nothing is derived until two different fields have been recorded, because every handler
        /// requires more than one entry.
        /// </summary>
        void updatePriceEntry(object sender)
        {
            EditText thisControl = (EditText)sender;
            if ((lastEditedPricingEntry.Count == 0 || lastEditedPricingEntry[0] != thisControl)
                && !string.IsNullOrWhiteSpace(thisControl.Text)) { lastEditedPricingEntry.Insert(0, thisControl); }
        }

        public override void OnResume()
        {
            base.OnResume();
            // Only the first resume after creation sets the time to now. A time restored in
            // OnViewStateRestored, which runs earlier, is kept.
            if (fuelUpDateTime == null)
            {
                fuelUpDateTime = DateTime.Now;
                fuelUpDateEditText.Text = fuelUpDateTime.Value.ToShortDateString();
                fuelUpTimeEditText.Text = fuelUpDateTime.Value.ToShortTimeString();
            }

            // Runs on every resume, after the time is known, because the lookup is made by fuel-up
            // time.
            SetVehicleAndOdometer();

            // Labels are rebuilt on each resume from the current app settings. Each joins the
            // resource text with the currency symbol, the fuel volume unit name, or both.
            var appSettings = AppEnvironmentService.Instance.GetAppSettings();
            string currencySymbol = appSettings.CompanySettings.CurrencySettings.CurrencySymbol;
            totalCostLabelTextView.Text = string.Format("{0} ({1})", GetString(Resource.String.addFuelUp_totalCost), currencySymbol);
            costPerUnitLabelTextView.Text = string.Format("{0} {1} ({2})", GetString(Resource.String.addFuelUp_pricePerUnit), Measurement.ToFuelVolumeUnit(appSettings.RegionalSettings.FuelingUnit).GetText(), currencySymbol);
            volumeLabelTextView.Text = string.Format("{0} ({1})", GetString(Resource.String.addFuelUp_unitsCount), Measurement.ToFuelVolumeUnit(appSettings.RegionalSettings.FuelingUnit).GetText());
            // The price handlers are attached here and detached in OnStop, so they are live only
            // while the screen is shown. OnResume and OnStop do not pair exactly, so any handlers
            // still attached are detached first and none is added twice.
            UnhookPriceChange();
            HookPriceChange();
        }

        public override void OnStop()
        {
            base.OnStop();
            UnhookPriceChange();
        }        

        #endregion Base Class Overriden Methods

        #region Events Handlers

        void saveButton_Click(object sender, EventArgs e)
        {
            SaveExpense();
        }

        void fullTankCheckedTextView_Click(object sender, EventArgs e)
        {
            // CheckedTextView does not toggle itself on click, so the handler flips the state.
            fullTankCheckedTextView.Checked = !fullTankCheckedTextView.Checked;
        }

        void missedPreviousFuelUpCheckedTextView_Click(object sender, EventArgs e)
        {
            missedPreviousFuelUpCheckedTextView.Checked = !missedPreviousFuelUpCheckedTextView.Checked;
        }

        void fuelUpTimeEditText_Click(object sender, EventArgs e)
        {
            // The picker opens at the current hour and minute and hands the chosen values to
            // SetStartTime.
            var fragment = new TimePickerFragment((h, m) => SetStartTime(h, m), fuelUpDateTime.Value.Hour, fuelUpDateTime.Value.Minute);
            fragment.Show(FragmentManager, @"timePicker");
        }

        void fuelUpDateEditText_Click(object sender, EventArgs e)
        {
            // Android's date picker counts months from zero. The current month goes in minus one
            // and the chosen month comes back plus one: March is passed as 2, and a returned 2
            // becomes month 3. Hour and minute are kept and seconds are reset to zero.
            var fragment = new DatePickerFragment((y, m, d) =>
            {
                fuelUpDateTime = new DateTime(y, m + 1, d, fuelUpDateTime.Value.Hour, fuelUpDateTime.Value.Minute, 0, DateTimeKind.Local);
                fuelUpDateEditText.Text = fuelUpDateTime.Value.ToAndroidShortDateString(this.Activity);
                // The odometer lookup depends on the time, so it is rerun after a date change.
                SetVehicleAndOdometer();

            }, fuelUpDateTime.Value.Year, fuelUpDateTime.Value.Month - 1, fuelUpDateTime.Value.Day);

            fragment.Show(this.FragmentManager, "timePicker");
        }

        #endregion Events Handlers

        #region Utilities

        public delegate void OnExpensesNavigationHandler();

        private void SetStartTime(int h, int m)
        {
            // The fixed date 2000-01-01 only serves to format the chosen hour and minute. The
            // display uses the short time pattern when the device is set to 24-hour time, and
            // "h:mm tt" otherwise.
            DateTime time = new DateTime(2000, 1, 1, h, m, 0);

            string amPmPattern = time.ToString("h:mm tt");
            string twentyFourHourPattern = time.ToShortTimeString();
            string startTimeText = Android.Text.Format.DateFormat.Is24HourFormat(this.Activity) ? twentyFourHourPattern : amPmPattern;
            fuelUpTimeEditText.Text = startTimeText;            

            // Keeps the current date, replaces the hour and minute and zeroes the seconds, then
            // reruns the odometer lookup for the new time.
            fuelUpDateTime = new DateTime(
                fuelUpDateTime.Value.Year, 
                fuelUpDateTime.Value.Month,
                fuelUpDateTime.Value.Day,
                h, m, 0, DateTimeKind.Local);
            SetVehicleAndOdometer();            
        }

        /// <summary>
        /// Asks the repository for the odometer and vehicle at the fuel-up time, converted with
        /// Time.ToCyradexTime. When a vehicle comes back it is selected, and the odometer is set
        /// only if one was returned as well.
        /// </summary>
        private void SetVehicleAndOdometer()
        {
            if (!vehicleOrOdometerEditedByUser)
            {
                int? vehicleId;
                long? odometer = BriverenRepositoryService.GetOdometer(Time.ToCyradexTime(fuelUpDateTime.Value), out vehicleId);
                if (vehicleId != null)
                {
                    vehicleSelectorControl.SelectedVehicleId = vehicleId;
                    if (odometer != null) { vehicleSelectorControl.OdometerValue = odometer.Value.ToLocalOdometerValue(); }
                }
            }
        }

        private void SaveExpense()
        {
            // Validation comes first. Each missing item adds a "- message" line ending in a
            // newline. For example, no vehicle and no total give two lines; the last newline is
            // removed, a non-cancelable alert lists them, and nothing is saved.
            string errorMessage = string.Empty;
            if (vehicleSelectorControl.SelectedVehicleId == null) { errorMessage += string.Format("- {0}\n", GetString(Resource.String.addFuelUp_missingVehicle)); }
            if (string.IsNullOrWhiteSpace(totalCostEditText.Text)) { errorMessage += string.Format("- {0}\n", GetString(Resource.String.addFuelUp_missingTotalCost)); }
            if (string.IsNullOrWhiteSpace(costPerUnitEditText.Text)) { errorMessage += string.Format("- {0}\n", GetString(Resource.String.addFuelUp_missingPricePerUnit)); }
            if (string.IsNullOrWhiteSpace(volumeEditText.Text)) { errorMessage += string.Format("- {0}\n", GetString(Resource.String.addFuelUp_missingUnitsCount)); }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                errorMessage = errorMessage.Remove(errorMessage.Length - 1);
                AlertDialog.Builder alert = new AlertDialog.Builder(this.Activity);
                alert.SetTitle(GetString(Resource.String.addFuelUp_missingFields));
                alert.SetMessage(errorMessage);
                alert.SetCancelable(false);
                alert.SetPositiveButton(GetString(Resource.String.common_ok), delegate { });
                alert.Show();
                return;
            }

            var accountId = AppEnvironmentService.Instance.CurrentSession.AccountId;
            // Past validation the vehicle id is known to be non-null, so .Value is read without a
            // check. The amounts are converted with the ToBriveren helpers before the repository
            // call.
            int vehicleId = vehicleSelectorControl.SelectedVehicleId.Value;
            long odometerValue = vehicleSelectorControl.OdometerValue.ToBriverenOdometerValue();
            // The form shows "full tank", while the repository takes the inverse flag.
            bool isFirstFillUpAfterMissedFullTank = !fullTankCheckedTextView.Checked;
            bool missedPreviousFillUp = missedPreviousFuelUpCheckedTextView.Checked;
            var totalNetCost = totalCostEditText.Text.ToDouble().ToBriverenMoney();
            var volume = volumeEditText.Text.ToDouble().ToBriverenFuelVolume();
            var pricePerUnit = costPerUnitEditText.Text.ToDouble().ToBriverenCostPerUnit();
            // The timestamp is converted to UTC before ToCyradexTime, the same conversion
            // OnSaveInstanceState uses.
            var timestamp = fuelUpDateTime.Value.ToUniversalTime().ToCyradexTime();
            var attributeValueIds = tagsControl.AttributeValueIds;
            string notes = noteEditText.Text;

            BriverenRepositoryService.AddFuelUp(accountId, vehicleId, odometerValue, isFirstFillUpAfterMissedFullTank, missedPreviousFillUp, totalNetCost, volume, pricePerUnit, timestamp, notes, attributeValueIds);
            // Sync is requested right after the local write, and navigation is raised last.
            AppEnvironmentService.Instance.ExplicitSync();

            if (OnExpensesNavigation != null) { OnExpensesNavigation(); }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater menuInflater)
        {
            menuInflater.Inflate(Resource.Menu.ExpenseEntry, menu);
            // The save action icon is drawn from a font glyph in the BriverenDarkBlue color rather
            // than loaded as an image.
            menu.FindItem(Resource.Id.action_save).SetIcon(ClientUtil.GetIconFromFont("\uE445", FontType.PhoneNormal, 32, 9f, Android.App.Application.Context.Resources.GetColor(Resource.Color.BriverenDarkBlue)));

            base.OnCreateOptionsMenu(menu, menuInflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;
            // The menu's save action and the save button both go through SaveExpense.
            if (id == Resource.Id.action_save)
            {
                SaveExpense();
                return true;
            }                
            
            return base.OnOptionsItemSelected(item);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // A missing vehicle is stored as 0, which OnViewStateRestored turns back into null.
            // The time is stored as UTC in the same int form that SaveExpense sends.
            outState.PutInt("FuelUpDateTime", fuelUpDateTime.Value.ToUniversalTime().ToCyradexTime());
            outState.PutInt("VehicleId", vehicleSelectorControl.SelectedVehicleId ?? 0);
            outState.PutDouble("OdometerValue", vehicleSelectorControl.OdometerValue);
            outState.PutBoolean("VehicleOrOdometerEditedByUser", vehicleOrOdometerEditedByUser);
            outState.PutIntArray("AttributeValueIds", tagsControl.AttributeValueIds);
        }

        /// <summary>
        /// Runs before OnResume, so the restored time is already non-null there and is not reset to
        /// now. The restored edit flag also keeps the automatic odometer fill from overriding the
        /// restored vehicle and odometer.
        /// </summary>
        public override void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);
            if (savedInstanceState != null)
            {
                fuelUpDateTime = Time.FromCyradexTime(savedInstanceState.GetInt("FuelUpDateTime")).ToLocalTime();
                int vehicleId = savedInstanceState.GetInt("VehicleId", 0);
                vehicleSelectorControl.SelectedVehicleId = vehicleId == 0 ? null : (int?)vehicleId;
                double odometerValue = savedInstanceState.GetDouble("OdometerValue", 0);
                vehicleSelectorControl.OdometerValue = odometerValue;
                vehicleOrOdometerEditedByUser = savedInstanceState.GetBoolean("VehicleOrOdometerEditedByUser", false);
                tagsControl.AttributeValueIds = savedInstanceState.GetIntArray("AttributeValueIds");
            }
        }        

        #endregion Utilities
    }
}
