/*
 * Edits a stored fuel-up expense: the vehicle, odometer, three linked price fields, the full-tank
 * and missed-previous flags, date and time, tags and note. Total cost, cost per unit and volume
 * are kept consistent. When one is edited, the handler derives the field that is neither the one
 * just edited nor the one edited before it, using lastEditedPricingEntry as a newest-first
 * history. While a derived value is written, all three AfterTextChanged handlers are detached so
 * the write cannot start another recalculation. As with general expenses, values load on the first
 * OnResume, a restored date wins over the stored one, and SaveExpense validates, updates, syncs
 * and raises a static navigation event.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

using Briveren.Client.Data.General;
using Briveren.Client.Data.Model;
using Briveren.Client.Data.Settings;
using Briveren.Client.Droid.Model;
using Briveren.Client.Droid.Services;
using Briveren.Client.Droid.UserControls;
using Briveren.Client.Localization;
using Briveren.Client.Services;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Data.General;
using Briveren.Cyradex;
using Briveren.Web;

namespace Briveren.Client.Droid.Fragments
{
    /// <summary>
    /// Form fragment for fuel-up expenses, with automatic recalculation between the price fields.
    /// </summary>
    public class EditFuelUpFragment : BriverenFragmentBase
    {
        /// <summary>
        /// Read on the first OnResume to load the expense, and reused as the id of the saved
        /// Expense.
        /// </summary>
        public Guid ExpenseId { get; set; }

        /// <summary>
        /// Null until the first OnResume or a restore. The pickers, the save path and
        /// OnSaveInstanceState read .Value.
        /// </summary>
        private DateTime? fuelUpDateTime = null;

        private bool expenseLoaded = false;

        private bool fuelUpDateTimeRestored = false;

        private VehicleSelectorSimpleControl vehicleSelectorControl = null;

        private TextView totalCostLabelTextView = null;
        private EditText totalCostEditText = null;
        double totalCostEditTextValue
        {
            get => totalCostEditText.Text.ToDouble();
            set => totalCostEditText.Text = value.ToString("F2").ToDotString();
        }
        private TextView costPerUnitLabelTextView = null;
        private TextView volumeLabelTextView = null;
        private EditText costPerUnitEditText = null;
        /// <summary>
        /// Cost per unit keeps three decimals, one more than the total and the volume, so unit
        /// prices such as 1.259 are not rounded away.
        /// </summary>
        double costPerUnitEditTextValue
        {
            get => costPerUnitEditText.Text.ToDouble();
            set => costPerUnitEditText.Text = value.ToString("F3").ToDotString();
        }
        private EditText volumeEditText = null;
        double unitsCountEditTextValue 
        {
            get => volumeEditText.Text.ToDouble();
            set => volumeEditText.Text = value.ToString("F2").ToDotString();
        }
        private EditText fuelUpDateEditText = null;
        private EditText fuelUpTimeEditText = null;
        private CheckedTextView fullTankCheckedTextView = null;
        private CheckedTextView missedPreviousFuelUpCheckedTextView = null;

        private TagsControl tagsControl = null;

        private EditText noteEditText = null;

        private Button saveButton = null;

        /// <summary>
        /// History of price fields, newest first. Only index 0 and index 1 are ever read, and a
        /// field is added only when it differs from the current head.
        /// </summary>
        private List<EditText> lastEditedPricingEntry = new List<EditText>();

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetHasOptionsMenu(true);
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Android.Views.View rootView = inflater.Inflate(Resource.Layout.editfuelup_fragment, container, false);

            vehicleSelectorControl = rootView.FindViewById<VehicleSelectorSimpleControl>(Resource.Id.vehicleSelectorControl);
            // Passes null where the expense form passes a label text.
            vehicleSelectorControl.Init(null, true);

            totalCostLabelTextView = rootView.FindViewById<TextView>(Resource.Id.totalCostLabelTextView);

            totalCostEditText = rootView.FindViewById<EditText>(Resource.Id.totalCostEditText);

            costPerUnitLabelTextView = rootView.FindViewById<TextView>(Resource.Id.costPerUnitLabelTextView);

            costPerUnitEditText = rootView.FindViewById<EditText>(Resource.Id.costPerUnitEditText);

            volumeLabelTextView = rootView.FindViewById<TextView>(Resource.Id.volumeLabelTextView);

            volumeEditText = rootView.FindViewById<EditText>(Resource.Id.volumeEditText);

            fuelUpDateEditText = rootView.FindViewById<EditText>(Resource.Id.fuelUpDateEditText);
            fuelUpDateEditText.Click += fuelUpDateEditText_Click;

            fuelUpTimeEditText = rootView.FindViewById<EditText>(Resource.Id.fuelUpTimeEditText);
            fuelUpTimeEditText.Click += fuelUpTimeEditText_Click;

            fullTankCheckedTextView = rootView.FindViewById<CheckedTextView>(Resource.Id.fullTankCheckedTextView);
            fullTankCheckedTextView.Click += fullTankCheckedTextView_Click;

            missedPreviousFuelUpCheckedTextView = rootView.FindViewById<CheckedTextView>(Resource.Id.missedPreviousFuelUpCheckedTextView);
            missedPreviousFuelUpCheckedTextView.Click += missedPreviousFuelUpCheckedTextView_Click;

            tagsControl = rootView.FindViewById<TagsControl>(Resource.Id.tagsControl);

            noteEditText = rootView.FindViewById<EditText>(Resource.Id.noteEditText);

            saveButton = rootView.FindViewById<Button>(Resource.Id.saveButton);
            saveButton.Click += saveButton_Click;

            return rootView;
        }

        /// <summary>
        /// Attaches the three recalculation handlers. It is paired with UnhookPriceChange so no
        /// handler is attached twice.
        /// </summary>
        private void HookPriceChange()
        {
            totalCostEditText.AfterTextChanged += totalCostEditText_AfterTextChanged;
            costPerUnitEditText.AfterTextChanged += pricePerUnitEditText_AfterTextChanged;
            volumeEditText.AfterTextChanged += unitsCountEditText_AfterTextChanged;
        }

        private void UnhookPriceChange()
        {
            totalCostEditText.AfterTextChanged -= totalCostEditText_AfterTextChanged;
            costPerUnitEditText.AfterTextChanged -= pricePerUnitEditText_AfterTextChanged;
            volumeEditText.AfterTextChanged -= unitsCountEditText_AfterTextChanged;
        }

        /// <summary>
        /// After a total change, the third field is derived from whichever field was edited before
        /// the total. The history is updated first, so index 1 is that earlier field.
        /// </summary>
        private void totalCostEditText_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            updatePriceEntry(sender);

            if (lastEditedPricingEntry.Count > 1)
            {
                UnhookPriceChange();

                // Total and cost per unit are known, so the volume is derived. For example, a
                // total of 50 at 1.25 per unit gives a volume of 40.00.
                if (lastEditedPricingEntry[1] == costPerUnitEditText)
                {
                    // A cost per unit that reads as 0 clears the volume instead of dividing by
                    // zero.
                    if (costPerUnitEditTextValue == 0)
                    {
                        volumeEditText.Text = string.Empty;
                    }
                    else
                    {
                        unitsCountEditTextValue = totalCostEditTextValue / costPerUnitEditTextValue;
                    }
                }
                else if (lastEditedPricingEntry[1] == volumeEditText)
                {
                    // Total and volume are known, so the cost per unit is derived: 50 for 40 units
                    // gives 1.250. A zero volume clears it instead.
                    if (unitsCountEditTextValue == 0)
                    {
                        costPerUnitEditText.Text = string.Empty;
                    }
                    else
                    {
                        costPerUnitEditTextValue = totalCostEditTextValue / unitsCountEditTextValue;
                    }
                }

                // Reattached only after the derived field has been written, so that write is not
                // recorded in the history and does not recalculate.
                HookPriceChange();
            }
        }
        /// <summary>
        /// After a cost-per-unit change, the third field is derived in the same way, based on which
        /// field was edited before it.
        /// </summary>
        private void pricePerUnitEditText_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            updatePriceEntry(sender);

            if (lastEditedPricingEntry.Count > 1)
            {
                UnhookPriceChange();

                // With the total as the earlier field, the volume is total divided by cost per
                // unit. A cost per unit of 0 clears the volume.
                if (lastEditedPricingEntry[1] == totalCostEditText)
                {
                    if (costPerUnitEditTextValue == 0)
                    {
                        volumeEditText.Text = string.Empty;
                    }
                    else
                    {
                        unitsCountEditTextValue = totalCostEditTextValue / costPerUnitEditTextValue;
                    }
                }
                else if (lastEditedPricingEntry[1] == volumeEditText)
                {
                    // With the volume as the earlier field, the total is their product: 1.25 × 40
                    // gives 50.00.
                    totalCostEditTextValue = costPerUnitEditTextValue * unitsCountEditTextValue;
                }

                HookPriceChange();
            }
        }

        /// <summary>
        /// After a volume change, either the cost per unit (total divided by volume) or the total
        /// (volume times cost per unit) is derived.
        /// </summary>
        private void unitsCountEditText_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            updatePriceEntry(sender);

            if (lastEditedPricingEntry.Count > 1)
            {
                UnhookPriceChange();

                if (lastEditedPricingEntry[1] == totalCostEditText)
                {
                    // A volume that reads as 0 clears the cost per unit instead of dividing.
                    if (unitsCountEditTextValue == 0)
                    {
                        costPerUnitEditText.Text = string.Empty;
                    }
                    else
                    {
                        costPerUnitEditTextValue = totalCostEditTextValue / unitsCountEditTextValue;
                    }
                }
                else if (lastEditedPricingEntry[1] == costPerUnitEditText)
                {
                    totalCostEditTextValue = unitsCountEditTextValue * costPerUnitEditTextValue;
                }

                HookPriceChange();
            }
        }

        /// <summary>
        /// Records the sender as the newest edited field unless it is already at the head, so
        /// repeated typing in one field adds one entry. Editing total, then cost, then total gives
        /// [total, cost, total].
        /// </summary>
        private void updatePriceEntry(object sender)
        {
            EditText currentControl = (EditText)sender;

            if (lastEditedPricingEntry.Count == 0 ||
                lastEditedPricingEntry[0] != currentControl)
            {
                // A field whose text is blank is not recorded, so clearing a field does not make
                // it count as a source for recalculation.
                if (!string.IsNullOrWhiteSpace(currentControl.Text))
                {
                    lastEditedPricingEntry.Insert(0, currentControl);
                }
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // pokud datum neni zadano, tak nastavit aktualni datum a čas
            if (!fuelUpDateTime.HasValue)
            {
                fuelUpDateTime = DateTime.Now;
                fuelUpDateEditText.Text = fuelUpDateTime.Value.ToShortDateString();
                fuelUpTimeEditText.Text = fuelUpDateTime.Value.ToShortTimeString();
            }

            AppSettings appSettings = AppEnvironmentService.Instance.GetAppSettings();

            string currencySymbol = appSettings.CompanySettings.CurrencySettings.CurrencySymbol;
            totalCostLabelTextView.Text = $"{GetString(Resource.String.fuelUpTotalCost)} ({currencySymbol})";
            costPerUnitLabelTextView.Text = $"{GetString(Resource.String.fuelUpCostPerUnit)} {appSettings.RegionalSettings.FuelingUnit.ToFuelVolumeUnit().GetText()} ({currencySymbol})";
            volumeLabelTextView.Text = $"{GetString(Resource.String.fuelUpUnitsCount)} ({appSettings.RegionalSettings.FuelingUnit.ToFuelVolumeUnit().GetText()})";

            // Reads the settings a second time, separately from appSettings above.
            AppSettings settings = AppEnvironmentService.Instance.GetAppSettings();

            DistanceUnit preferedMeasurementSystemUnit = Measurement.GetDistanceUnit(settings.RegionalSettings.MeasurementUnit);
            FuelVolumeUnit preferedFuelVolumeUnit = Measurement.GetFuelVolumeUnit(settings.RegionalSettings.FuelingUnit);

            // The fields are filled only on the first resume, so later resumes keep the user's
            // edits.
            if (!expenseLoaded)
            {
                expenseLoaded = true;

                Expense fuelUp = BriverenRepositoryService.GetExpense(ExpenseId, true);

                ExpenseViewModel fuelUpViewModel = new ExpenseViewModel(Activity, fuelUp);

                // A date restored from the saved instance state is kept in place of the stored
                // one.
                if (!fuelUpDateTimeRestored)
                {
                    fuelUpDateTime = fuelUpViewModel.SpentOn;
                    fuelUpDateEditText.Text = fuelUpViewModel.DateString;
                    fuelUpTimeEditText.Text = fuelUpViewModel.TimeString;
                }
                vehicleSelectorControl.SelectedVehicleId = fuelUpViewModel.VehicleId;
                if (fuelUpViewModel.VehicleId != null)
                {
                    vehicleSelectorControl.OdometerValue = fuelUpViewModel.Odometer.Value;
                }

                // These writes happen while the recalculation handlers are still detached, so
                // loading does not derive any values.
                costPerUnitEditText.Text = fuelUpViewModel.PricePerUnitStringWithoutUnit;
                volumeEditText.Text = fuelUpViewModel.VolumeStringWithoutUnit;
                totalCostEditText.Text = fuelUpViewModel.TotalCostStringWithoutUnit;

                fullTankCheckedTextView.Checked = fuelUpViewModel.IsFullTank;
                missedPreviousFuelUpCheckedTextView.Checked = fuelUpViewModel.MissedPrevious;

                tagsControl.AttributeValueIds = fuelUpViewModel.Tags;

                noteEditText.Text = fuelUpViewModel.Note;

                // Seeds the history as [cost per unit, total] (blank fields are skipped). A first
                // edit of the total therefore derives the volume, and a first edit of the volume
                // derives the cost per unit.
                updatePriceEntry(totalCostEditText);
                updatePriceEntry(costPerUnitEditText);
            }

            // Hooked only after the fields are filled. OnResume and OnStop do not pair exactly, so
            // any handlers still attached are detached first and none is added twice.
            UnhookPriceChange();
            HookPriceChange();
        }        

        /// <summary>
        /// Detaches the price handlers while the fragment is stopped; OnResume attaches them again.
        /// </summary>
        public override void OnStop()
        {
            base.OnStop();
            UnhookPriceChange();
        }

        public delegate void OnFuelUpDetailNavigationHandler();
        /// <summary>
        /// Static; raised only after a successful save.
        /// </summary>
        public static event OnFuelUpDetailNavigationHandler OnFuelUpDetailNavigation;

        private void saveButton_Click(object sender, EventArgs e)
        {
            SaveExpense();
        }

        /// <summary>
        /// The click handler flips the check state itself, since the control does not toggle on its
        /// own here.
        /// </summary>
        private void fullTankCheckedTextView_Click(object sender, EventArgs e)
        {
            fullTankCheckedTextView.Checked = !fullTankCheckedTextView.Checked;
        }

        private void missedPreviousFuelUpCheckedTextView_Click(object sender, EventArgs e)
        {
            missedPreviousFuelUpCheckedTextView.Checked = !missedPreviousFuelUpCheckedTextView.Checked;
        }

        private void fuelUpTimeEditText_Click(object sender, EventArgs e)
        {
            TimePickerFragment ft = new TimePickerFragment((h, m) =>
            {
                SetStartTime(h, m);
            }, fuelUpDateTime.Value.Hour, fuelUpDateTime.Value.Minute);
            ft.Show(FragmentManager, "timePicker");
        }

        private void fuelUpDateEditText_Click(object sender, EventArgs e)
        {
            DatePickerFragment ft = new DatePickerFragment((y, m, d) =>
            {
                // Android date pickers count months from 0, so m + 1 turns 0 into January. The
                // hour and minute are kept and the seconds are reset to 0.
                this.fuelUpDateTime = new DateTime(y, m + 1, d, this.fuelUpDateTime.Value.Hour, this.fuelUpDateTime.Value.Minute, 0, DateTimeKind.Local);

                fuelUpDateEditText.Text = fuelUpDateTime.Value.ToAndroidShortDateString(Activity);
            }, 
            fuelUpDateTime.Value.Year, 
            fuelUpDateTime.Value.Month - 1, 
            fuelUpDateTime.Value.Day);
            ft.Show(FragmentManager, "timePicker");
        }

        private void SetStartTime(int h, int m)
        {
            // The placeholder date is used only to format the time; in 12-hour mode, 14:05 shows
            // as "2:05 PM".
            var selectedTime = new DateTime(2000, 1, 1, h, m, 0);
            var formattedTime = "";
            if (Android.Text.Format.DateFormat.Is24HourFormat(Activity))
                formattedTime = selectedTime.ToShortTimeString();
            else
                formattedTime = selectedTime.ToString("h:mm tt");

            fuelUpTimeEditText.Text = formattedTime;

            // Replaces only the time of day and keeps the chosen date.
            fuelUpDateTime = new DateTime(fuelUpDateTime.Value.Year, fuelUpDateTime.Value.Month, fuelUpDateTime.Value.Day, h, m, 0, DateTimeKind.Local);
        }

        private void SaveExpense()
        {
            string message = string.Empty;

            // A fuel-up needs a vehicle and all three price fields. Each missing item adds a "- "
            // line, and they are shown together in one dialog.
            if (!vehicleSelectorControl.SelectedVehicleId.HasValue)
            {
                message += $"- {GetString(Resource.String.formMessageAssetSelect)}\n";
            }

            if (string.IsNullOrWhiteSpace(totalCostEditText.Text))
            {
                message += $"- {GetString(Resource.String.formMessageFuelUpTotalCost)}\n";
            }

            if (string.IsNullOrWhiteSpace(costPerUnitEditText.Text))
            {
                message += $"- {GetString(Resource.String.formMessageFuelUpCostPerUnit)}\n";
            }

            if (string.IsNullOrWhiteSpace(volumeEditText.Text))
            {
                message += $"- {GetString(Resource.String.formMessageFuelUpUnitsCount)}\n";
            }

            if (!string.IsNullOrEmpty(message))
            {
                // Removes the trailing newline after the last item.
                message = message.Remove(message.Length - 1);

                AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

                builder.SetTitle(GetString(Resource.String.toastUnableToSave));
                builder.SetMessage(message);
                builder.SetCancelable(false);
                // The button only closes the dialog, and nothing is saved.
                builder.SetPositiveButton(GetString(Resource.String.ok), (EventHandler<DialogClickEventArgs>)((a, b) => { }));

                builder.Show();

                return;
            }

            // save
            Expense expense = new Expense()
            {
                ExpenseId = ExpenseId,
                AssetId = vehicleSelectorControl.SelectedVehicleId.Value,
                Odometer = vehicleSelectorControl.OdometerValue.ToBriverenOdometerValue(),
                IsPartialFillUp = !fullTankCheckedTextView.Checked,
                MissedPreviousFillUp = missedPreviousFuelUpCheckedTextView.Checked,
                TotalCostBm = totalCostEditText.Text.ToDouble().ToBriverenMoney(),
                UnitCount = volumeEditText.Text.ToDouble().ToBriverenFuelVolume(),
                CostPerUnitDm = costPerUnitEditText.Text.ToDouble().ToBriverenCostPerUnit(),
                SpentOnSutc = fuelUpDateTime.Value.ToUniversalTime().ToCyradexTime(),
                AttributeValueIds = tagsControl.AttributeValueIds,
                Note = noteEditText.Text
            };

            // Replaces the stored record that has this ExpenseId.
            BriverenRepositoryService.UpdateExpense(expense);

            // Requests a sync right after the local update.
            AppEnvironmentService.Instance.ExplicitSync();

            // navigation            
            var handler = OnFuelUpDetailNavigation;
            if (handler != null)
                handler();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater menuInflater)
        {
            menuInflater.Inflate(Resource.Menu.save_menu, menu);
            menu.FindItem(Resource.Id.saveMenuItem).SetIcon(ClientUtil.GetIconFromFont(ClientUtil.Font.ButtonDefaultSafe.GetText(), FontType.Silk, 32, 9, Android.App.Application.Context.Resources.GetColor(Resource.Color.purple_primary_orange_secondary_theme)));
            
            base.OnCreateOptionsMenu(menu, menuInflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The menu save item runs the same validation and save path as the button.
                case Resource.Id.saveMenuItem:
                    SaveExpense();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Uses the same key as the general expense form. It requires fuelUpDateTime to be set,
            // which the first OnResume ensures.
            outState.PutInt("FuelUpDateTime", fuelUpDateTime.Value.ToUniversalTime().ToCyradexTime());
        }

        public override void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);

            if (savedInstanceState != null)
            {
                // Converted back to local time and flagged, so the first OnResume keeps this date
                // rather than loading the stored one.
                fuelUpDateTime = Time.FromCyradexTime(savedInstanceState.GetInt("FuelUpDateTime")).ToLocalTime();
                fuelUpDateTimeRestored = true;
            }
        }
    }
}
