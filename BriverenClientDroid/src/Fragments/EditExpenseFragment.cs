/*
 * Edits an existing general expense. OnCreateView inflates the form and binds its controls. The
 * first OnResume fills them from the stored expense through ExpenseViewModel. SaveExpense checks
 * the cost, builds an Expense with the same id, updates the repository, requests a sync and raises
 * a static navigation event. The expense date and time are kept in expenseDateTime, which the
 * pickers change and which survives recreation in the saved instance state as a UTC Cyradex time
 * integer. OnViewStateRestored runs before OnResume, so a restored date is kept and the stored one
 * does not overwrite it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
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
    /// Form fragment whose fields are filled once from the repository and written back as a whole
    /// Expense on save.
    /// </summary>
    public class EditExpenseFragment : BriverenFragmentBase
    {
        /// <summary>
        /// Read on the first OnResume to load the expense, and reused as the id of the saved
        /// Expense, so the save updates that same record.
        /// </summary>
        public Guid ExpenseId { get; set; }

        private ExpenseCategorySelectorControl categorySelectorControl = null;

        /// <summary>
        /// Null until the first OnResume or a state restore sets it. The picker handlers and
        /// OnSaveInstanceState read .Value, so they depend on one of those having run.
        /// </summary>
        private DateTime? expenseDateTime = null;

        /// <summary>
        /// Set on the first OnResume so the stored values are copied into the controls only once.
        /// </summary>
        private bool expenseLoaded = false;

        /// <summary>
        /// True when OnViewStateRestored supplied a date, which then takes precedence over the date
        /// of the stored expense.
        /// </summary>
        private bool expenseDateTimeRestored = false;

        private VehicleSelectorSimpleControl vehicleSelectorControl = null;

        private TextView costLabelTextView = null;
        private EditText totalCostEditText = null;

        double totalCostEditTextValue
        {
            get => ((TextView)totalCostEditText).Text.ToDouble();
            set => ((TextView)totalCostEditText).Text = (value).ToString("F2").ToDotString();
        }

        private EditText dateEditText = null;
        private EditText timeEditText = null;

        private TagsControl tagsControl = null;

        private EditText noteEditText = null;

        private Button saveButton = null;

        private List<EditText> lastEditedPricingEntry = new List<EditText>();

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetHasOptionsMenu(true);
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Android.Views.View rootView = inflater.Inflate(Resource.Layout.editexpense_fragment, container, false);

            categorySelectorControl = rootView.FindViewById<ExpenseCategorySelectorControl>(Resource.Id.categorySelectorControl);
            categorySelectorControl.Init();

            vehicleSelectorControl = rootView.FindViewById<VehicleSelectorSimpleControl>(Resource.Id.vehicleSelectorControl);
            vehicleSelectorControl.Init(GetString(Resource.String.serviceOdometer), true);

            costLabelTextView = rootView.FindViewById<TextView>(Resource.Id.costLabelTextView);

            totalCostEditText = rootView.FindViewById<EditText>(Resource.Id.totalCostEditText);

            dateEditText = rootView.FindViewById<EditText>(Resource.Id.dateEditText);
            // Both date and time open pickers on click instead of being typed; each picker is
            // seeded from expenseDateTime.
            dateEditText.Click += fuelUpDateEditText_Click;

            timeEditText = rootView.FindViewById<EditText>(Resource.Id.timeEditText);
            timeEditText.Click += fuelUpTimeEditText_Click;

            tagsControl = rootView.FindViewById<TagsControl>(Resource.Id.tagsControl);

            noteEditText = rootView.FindViewById<EditText>(Resource.Id.noteEditText);

            saveButton = rootView.FindViewById<Button>(Resource.Id.saveButton);
            saveButton.Click += saveButton_Click;

            return rootView;
        }

        public override void OnResume()
        {
            base.OnResume();

            // pokud datum neni zadano, tak nastavit aktualni datum a čas
            if (!expenseDateTime.HasValue)
            {
                expenseDateTime = DateTime.Now;
                dateEditText.Text = expenseDateTime.Value.ToShortDateString();
                timeEditText.Text = expenseDateTime.Value.ToShortTimeString();
            }

            AppSettings appSettings = AppEnvironmentService.Instance.GetAppSettings();

            DistanceUnit preferedMeasurementSystemUnit = Measurement.GetDistanceUnit(appSettings.RegionalSettings.MeasurementUnit);
            FuelVolumeUnit preferedFuelVolumeUnit = Measurement.GetFuelVolumeUnit(appSettings.RegionalSettings.FuelingUnit);
                                         
            // The stored expense is loaded only once, so unsaved edits survive a later resume; a
            // date restored from the saved instance state is kept.
            if (expenseLoaded)
            {
                return;
            }
            expenseLoaded = true;
            // Runs only on the first resume; later resumes return early, so text the user has
            // already typed is not reloaded over.
            Expense fuelUp = BriverenRepositoryService.GetExpense(ExpenseId, true);

            string currencySymbol = appSettings.CompanySettings.CurrencySettings.CurrencySymbol;
                      
            ExpenseViewModel fuelUpViewModel = new ExpenseViewModel(Activity, fuelUp);

            categorySelectorControl.SelectedCategoryId = fuelUpViewModel.CategoryId;

            // Otherwise the date shown is the restored one, or the current time set above.
            if (!expenseDateTimeRestored)
            {
                expenseDateTime = fuelUpViewModel.SpentOn;
                dateEditText.Text = fuelUpViewModel.DateString;
                timeEditText.Text = fuelUpViewModel.TimeString;
            }
            vehicleSelectorControl.SelectedVehicleId = fuelUpViewModel.VehicleId;
            // The odometer is set only when the expense has both a vehicle and a reading, so an
            // empty reading leaves the control's own value.
            if (fuelUpViewModel.VehicleId != null)
            {
                if (fuelUpViewModel.Odometer.HasValue)
                {
                    vehicleSelectorControl.OdometerValue = fuelUpViewModel.Odometer.Value;
                }
            }
        
            // The cost label shows the company currency symbol, for example "Cost (€)".
            costLabelTextView.Text = $"{GetString(Resource.String.serviceCost)} ({currencySymbol})";
            totalCostEditText.Text = fuelUpViewModel.TotalCostStringWithoutUnit;

            tagsControl.AttributeValueIds = fuelUpViewModel.Tags;

            noteEditText.Text = fuelUpViewModel.Note;
        }

        public override void OnStop()
        {
            base.OnStop();
        }

        public delegate void OnExpenseDetailNavigationHandler();
        /// <summary>
        /// Static, so subscribers are tied to the class rather than to one instance. It is raised
        /// only after a successful save.
        /// </summary>
        public static event OnExpenseDetailNavigationHandler OnExpenseDetailNavigation;

        private void saveButton_Click(object sender, EventArgs e)
        {
            SaveExpense();
        }

        private void fuelUpTimeEditText_Click(object sender, EventArgs e)
        {
            TimePickerFragment ft = new TimePickerFragment((h, m) =>
            {
                SetStartTime(h, m);
            }, expenseDateTime.Value.Hour, expenseDateTime.Value.Minute);
            ft.Show(FragmentManager, "timePicker");
        }

        private void fuelUpDateEditText_Click(object sender, EventArgs e)
        {
            DatePickerFragment ft = new DatePickerFragment((y, m, d) =>
            {
                // Android date pickers count months from 0, hence m + 1 here and Month - 1 below;
                // picker month 0 gives January. The hour and minute are kept and the seconds are
                // reset to 0.
                this.expenseDateTime = new DateTime(y, m + 1, d, this.expenseDateTime.Value.Hour, this.expenseDateTime.Value.Minute, 0, DateTimeKind.Local);

                dateEditText.Text = expenseDateTime.Value.ToAndroidShortDateString(Activity);
            }, 
            expenseDateTime.Value.Year, 
            expenseDateTime.Value.Month - 1, 
            expenseDateTime.Value.Day);
            ft.Show(FragmentManager, "timePicker");
        }

        private void SetStartTime(int h, int m)
        {
            // The date part is a placeholder used only to format the time. In 12-hour mode, 14:05
            // is shown as "2:05 PM".
            var selectedTime = new DateTime(2000, 1, 1, h, m, 0);
            var formattedTime = "";
            if (Android.Text.Format.DateFormat.Is24HourFormat(Activity))
                formattedTime = selectedTime.ToShortTimeString();
            else
                formattedTime = selectedTime.ToString("h:mm tt");

            timeEditText.Text = formattedTime;

            // Replaces only the time of day and keeps the chosen date.
            expenseDateTime = new DateTime(expenseDateTime.Value.Year, expenseDateTime.Value.Month, expenseDateTime.Value.Day, h, m, 0, DateTimeKind.Local);
        }

        private void SaveExpense()
        {
            string message = string.Empty;

            // The cost is the only required field; whitespace-only text counts as empty. Each
            // problem adds a "- " line ending in a newline.
            if (string.IsNullOrWhiteSpace(totalCostEditText.Text))
            {
                message += $"- {GetString(Resource.String.formMessageExpenseCost)}\n";
            }

            if (!string.IsNullOrEmpty(message))
            {
                // Drops the trailing newline of the last message line before it is shown.
                message = message.Remove(message.Length - 1);

                AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

                builder.SetTitle(GetString(Resource.String.toastUnableToSave));
                builder.SetMessage(message);
                builder.SetCancelable(false);
                // The button only closes the dialog; the form stays open with its input unchanged.
                builder.SetPositiveButton(GetString(Resource.String.ok), (EventHandler<DialogClickEventArgs>)((a, b) => { }));

                builder.Show();

                return;
            }
          
            // AssetId takes the selector value as is, so an expense can be saved without a
            // vehicle. The local date and time are converted to UTC before being encoded as
            // Cyradex time.
            Expense expense = new Expense()
            {
                ExpenseId = ExpenseId,
                AssetId = vehicleSelectorControl.SelectedVehicleId,
                Odometer = vehicleSelectorControl.OdometerValue.ToBriverenOdometerValue(),
                TotalCostBm = totalCostEditText.Text.ToDouble().ToBriverenMoney(),
                SpentOnSutc = expenseDateTime.Value.ToUniversalTime().ToCyradexTime(),                
                Note = noteEditText.Text
            };

            // Tags and category go into one id array, with the category last; tags [3, 7] and
            // category 12 give [3, 7, 12]. Either part may be absent.
            List<int> attributeValues = new List<int>();
            if (tagsControl.AttributeValueIds != null)
            {
                attributeValues.AddRange(tagsControl.AttributeValueIds);
            }
            if (categorySelectorControl.SelectedCategoryId.HasValue)
            {
                attributeValues.Add(categorySelectorControl.SelectedCategoryId.Value);
            }

            expense.AttributeValueIds = attributeValues.ToArray();

            // update
            BriverenRepositoryService.UpdateExpense(expense);

            // Requests a sync right after the local update so the change is sent out.
            AppEnvironmentService.Instance.ExplicitSync();

            // navigation            
            var handler = OnExpenseDetailNavigation;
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
                // The menu save item runs the same validation and save as the button.
                case Resource.Id.saveMenuItem:
                    SaveExpense();
                    return true;
            }
            
            return base.OnOptionsItemSelected(item);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Stored under the same key that OnViewStateRestored reads. It requires
            // expenseDateTime to be set already, which the first OnResume ensures.
            outState.PutInt("FuelUpDateTime", expenseDateTime.Value.ToUniversalTime().ToCyradexTime());
        }

        public override void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);

            if (savedInstanceState != null)
            {
                // Converted back to local time, so the pickers and the save path work with the
                // same local value as before recreation.
                expenseDateTime = Time.FromCyradexTime(savedInstanceState.GetInt("FuelUpDateTime")).ToLocalTime();
                expenseDateTimeRestored = true;
            }
        }
    }
}
