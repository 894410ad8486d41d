/*
 * Collects one vehicle service expense (vehicle, odometer, total cost, date and time, tags,
 * service types and a note), writes it through the repository service, requests a sync and then
 * raises the static navigation event. OnResume sets the date and time to now on first display and
 * asks the repository which vehicle and odometer reading belong to that moment; the date and time
 * pickers change fuelUpDateTime and repeat that lookup. The lookup stops replacing values once the
 * user has touched the vehicle or odometer, tracked by vehicleOrOdometerEditedByUser. Saving is
 * reached from both the button and the options menu item, and validation runs first.
 */
using System;
using Android.Graphics;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Text.Format;
using Android.Views;
using Android.Widget;
using Briveren.Client.Data.General;
using Briveren.Client.Droid.Services;
using Briveren.Client.Droid.UserControls;
using Briveren.Client.Services;
using Briveren.Client.Services.Core;
using Briveren.Client.Droid.Services;
using Briveren.Cyradex;
using Briveren.Web;
using Android.App;


namespace Briveren.Client.Droid.Fragments
{    
 class AddVehicleServiceFragment
  : BriverenFragmentBase
 {
  private VehicleServicesControl vehicleServicesControl;
  /// <summary>
  /// Null until the first OnResume or a state restore; the pickers, SaveExpense and
  /// OnSaveInstanceState all read .Value, so they rely on it having been set by then.
  /// </summary>
  private DateTime? fuelUpDateTime;
  private VehicleSelectorSimpleControl vehicleSelectorControl;

  private TextView totalCostLabelTextView;
  private EditText totalCostEditText;
  private double totalCostEditTextValue
  {
   get { return totalCostEditText.Text.ToDouble(); }
   set { totalCostEditText.Text = value.ToString("F2").ToDotString(); }
  }

  private EditText dateEditText;
  private EditText timeEditText;
  private TagsControl tagsControl;
  private EditText noteEditText;

  private Button saveButton;

  /// <summary>
  /// Once true, SetVehicleAndOdometer leaves the vehicle and odometer alone, so later date or time
  /// changes no longer overwrite what the user chose.
  /// </summary>
  private bool vehicleOrOdometerEditedByUser;

  public delegate void OnExpensesNavigationHandler();
  /// <summary>
  /// Static, so subscribers are shared by every instance of this fragment; it is raised only after
  /// a successful save.
  /// </summary>
  public static event OnExpensesNavigationHandler OnExpensesNavigation;

  public override void OnCreate(Bundle bundle)
  {
   base.OnCreate(bundle);

   // Without this, OnCreateOptionsMenu is not called and the save menu item never appears.
   this.SetHasOptionsMenu(true);
  }

  public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
  {
   var view = inflater.Inflate(Resource.Layout.AddVehicleServiceFragment, container, false);


   #region Vehicle Services

   vehicleServicesControl = view.FindViewById<VehicleServicesControl>(Resource.Id.addServiceFragmentVehicleServicesControl);

   #endregion

   vehicleSelectorControl = view.FindViewById<VehicleSelectorSimpleControl>(Resource.Id.addServiceFragmentVehicleSelectorControl);
   vehicleSelectorControl.Init(GetString(Resource.String.Vehicle), true);
   totalCostLabelTextView = view.FindViewById<TextView>(Resource.Id.addServiceFragmentTotalCostLabel);
   totalCostEditText = view.FindViewById<EditText>(Resource.Id.addServiceFragmentTotalCost);

   dateEditText = view.FindViewById<EditText>(Resource.Id.addServiceFragmentDateEditText);
   timeEditText = view.FindViewById<EditText>(Resource.Id.addServiceFragmentTimeEditText);

   tagsControl = view.FindViewById<TagsControl>(Resource.Id.addServiceFragmentTagsControl);
   
   noteEditText = view.FindViewById<EditText>(Resource.Id.addServiceFragmentNoteEditText);

   saveButton = view.FindViewById<Button>(Resource.Id.addServiceFragmentsaveButton);


   //subscribe odometer changed
   vehicleSelectorControl.OdometerValueChanged += vehicleSelectorControl_OdometerValueChanged;
   //subscribe selected vehicle changed
   vehicleSelectorControl.SelectedVehicleChanged += vehicleSelectorControl_SelectedVehicleChanged;
    

   saveButton.Click += saveButton_Click;
   dateEditText.Click += fuelUpDateEditText_Click;
   timeEditText.Click += fuelUpTimeEditText_Click;

   return view;
  }


  /// <summary>
  /// A chosen vehicle loads that asset's odometer, converted with ToLocalOdometerValue; a cleared
  /// selection (null) only sets the edited flag.
  /// </summary>
  private void vehicleSelectorControl_SelectedVehicleChanged(int? vehicleId)
  {
   vehicleOrOdometerEditedByUser = true;
   if (vehicleId != null)
   {
    var asset = Client.Services.Services.BriverenRepositoryService.GetAsset(vehicleId.Value);
    vehicleSelectorControl.OdometerValue = asset.Odometer.ToLocalOdometerValue();
   }
  }

  private void vehicleSelectorControl_OdometerValueChanged(double odometerValue)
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

   // Only on the first resume, or when nothing was restored, so returning to the fragment keeps
   // the date and time already chosen.
   if (fuelUpDateTime == null)
   {
    fuelUpDateTime = DateTime.Now;
    dateEditText.Text = fuelUpDateTime.Value.ToShortDateString();
    timeEditText.Text = fuelUpDateTime.Value.ToShortTimeString();
   }

   SetVehicleAndOdometer();

   var currencySymbol = AppEnvironmentService.Instance.GetAppSettings().CompanySettings.CurrencySettings.CurrencySymbol;
   // The label is the TotalCost string followed by the currency symbol in parentheses, e.g. symbol
   // "$" gives "<TotalCost> ($)".
   totalCostLabelTextView.Text = $"{GetString(Resource.String.TotalCost)} ({currencySymbol})";
  }

  public override void OnStop()
  {
   base.OnStop();
  }

  private List<EditText> lastEditedPricingEntry = new List<EditText>();

  private void saveButton_Click(object sender, EventArgs e)
  {
   SaveExpense();
  }
  private void fuelUpTimeEditText_Click(object sender, EventArgs e)
  {
   // The picker starts at the current hour and minute, and its callback hands the chosen values to
   // SetStartTime.
   var timePicker = new Services.TimePickerFragment((h, m) => SetStartTime(h, m), fuelUpDateTime.Value.Hour, fuelUpDateTime.Value.Minute);
   timePicker.Show(FragmentManager, "timePicker");
  }
  private void fuelUpDateEditText_Click(object sender, EventArgs e)
  {
   var datePicker = new Services.DatePickerFragment((y, m, d) =>
   {
    // Android date pickers use zero-based months, so Month - 1 is passed in and 1 is added back
    // here: March goes in as 2, comes back as 2 and becomes 3. The hour and minute are kept and
    // the seconds become 0.
    fuelUpDateTime = new DateTime(y, m + 1, d, fuelUpDateTime.Value.Hour, fuelUpDateTime.Value.Minute, 0, DateTimeKind.Local);
    dateEditText.Text = fuelUpDateTime.Value.ToAndroidShortDateString(Activity);
    SetVehicleAndOdometer();
   }, fuelUpDateTime.Value.Year, fuelUpDateTime.Value.Month - 1, fuelUpDateTime.Value.Day);
   datePicker.Show(FragmentManager, "timePicker");
  }
  /// <summary>
  /// Formats the picked time for display according to the device's 24-hour setting, then rebuilds
  /// fuelUpDateTime with the same date and seconds set to 0, and repeats the vehicle and odometer
  /// lookup.
  /// </summary>
  private void SetStartTime(int h, int m)
  {

   // The 2000-01-01 date is used only for formatting. For 14:05, the 24-hour branch shows the
   // short time, and in an English culture the 12-hour branch shows "2:05 PM".
   var tempDateTime = new DateTime(2000, 1, 1, h, m, 0);
   string str;
   if (DateFormat.Is24HourFormat(Activity))
   {
    str = tempDateTime.ToShortTimeString();
   }
   else
   {
    str = tempDateTime.ToString("h:mm tt");
   }
   timeEditText.Text = str;
   fuelUpDateTime = new DateTime(fuelUpDateTime.Value.Year, fuelUpDateTime.Value.Month, fuelUpDateTime.Value.Day, h, m, 0, DateTimeKind.Local);
   SetVehicleAndOdometer();
  }

  /// <summary>
  /// Asks the repository for the odometer reading and the vehicle at fuelUpDateTime, converted
  /// directly with ToCyradexTime and without ToUniversalTime. The vehicle id from the out parameter
  /// is applied even when null, but the odometer is applied only when a reading came back.
  /// </summary>
  private void SetVehicleAndOdometer()
  {
   if (vehicleOrOdometerEditedByUser == false)
   {

    int? vehicleId = null;
    long? odometerValue = Client.Services.Services.BriverenRepositoryService.GetOdometer(Briveren.Cyradex.Time.ToCyradexTime(fuelUpDateTime.Value), out vehicleId);
    vehicleSelectorControl.SelectedVehicleId = vehicleId;

    if (odometerValue != null)
    {
     vehicleSelectorControl.OdometerValue = odometerValue.Value.ToLocalOdometerValue();
    }
   }
  }

  private void SaveExpense()
  {
   string errorMessage = string.Empty;
      
   if (vehicleSelectorControl.SelectedVehicleId == null)
   {
    errorMessage += $"- {GetString(Resource.String.VehicleNotSelected)}\n";
   }
   if (string.IsNullOrWhiteSpace(totalCostEditText.Text))
   {
    errorMessage += $"- {GetString(Resource.String.TotalCostNotEntered)}\n";
   }

   if (!String.IsNullOrEmpty(errorMessage))
   {
    // Each message line ends with "\n", and the last one is dropped so the dialog has no trailing
    // blank line: "- A\n- B\n" becomes "- A\n- B".
    errorMessage = errorMessage.Remove(errorMessage.Length - 1);
    var alert = new AlertDialog.Builder(Activity);
    alert.SetTitle(GetString(Resource.String.ErrorTitle));
    alert.SetMessage(errorMessage);
    alert.SetCancelable(false);
    alert.SetPositiveButton(GetString(Resource.String.Ok), (a, b) => { });
    alert.Show();
   }
   else
   {
    Guid accountId = AppEnvironmentService.Instance.CurrentSession.AccountId;

    int? assetId = null;
    long? odometerValue = null;

    if(vehicleSelectorControl.SelectedVehicleId != null)
    {
     assetId = vehicleSelectorControl.SelectedVehicleId.Value;
     // The displayed double is converted into the long form passed to AddVehicleService.
     odometerValue = vehicleSelectorControl.OdometerValue.ToBriverenOdometerValue();
    }

    long totalCost = totalCostEditText.Text.ToDouble().ToBriverenMoney();
    // Stored as UTC Cyradex time, while the on-screen value stays local.
    int date = fuelUpDateTime.Value.ToUniversalTime().ToCyradexTime();

    // General tags and service-type ids go into one array; a null list from either control is
    // skipped, and duplicates are not removed.
    var tagIdsList = new List<int>();
    if (tagsControl.AttributeValueIds != null)
    {
     tagIdsList.AddRange(tagsControl.AttributeValueIds);
    }
    if (vehicleServicesControl.AttributeValueIds != null && vehicleServicesControl.AttributeValueIds.Any())
    {
     tagIdsList.AddRange(vehicleServicesControl.AttributeValueIds);
    }

    var note = noteEditText.Text;

    Client.Services.Services.BriverenRepositoryService.AddVehicleService(accountId,
     assetId,
     odometerValue,          
     totalCost,
     date,
     note,
     tagIdsList.ToArray());

    // Runs after the write so that the new expense is part of the sync, and before listeners
    // navigate away.
    AppEnvironmentService.Instance.ExplicitSync();

    // Copying the event to a local keeps the null check and the call on the same delegate, even if
    // a handler unsubscribes in between.
    OnExpensesNavigationHandler temp = OnExpensesNavigation;
    if (temp != null)
    {
     temp();
    }
   }
  }


  //Save and Reset Options buttons
  public override void OnCreateOptionsMenu(IMenu menu, MenuInflater menuInflater)
  {
   menuInflater.Inflate(Resource.Menu.SaveAndResetOptionsMenu, menu);

   Android.Content.Res.Resources res = Android.App.Application.Context.Resources;
   Color color = res.GetColor(Resource.Color.action_bar_fragment_title);
   // Builds the save icon from a font glyph, tinted with the action bar title color.
   var saveItemIcon = ClientUtil.GetIconFromFont("\uE445", FontType.Icomoon, 32, 9, color);
   menu.FindItem(Resource.Id.action_save_reset_options_menu_item_save).SetIcon(saveItemIcon);

   base.OnCreateOptionsMenu(menu, menuInflater);
  }

  public override bool OnOptionsItemSelected(IMenuItem item)
  {
   var id = item.ItemId;
   // The save item runs the same validation and save as the button; any other item goes to the
   // base class.
   if (id == Resource.Id.action_save_reset_options_menu_item_save)
   {
    SaveExpense();
    return true;
   }
   
   return base.OnOptionsItemSelected(item);
  }
  //save/reset Options buttons

  public override void OnSaveInstanceState(Bundle outState)
  {
   base.OnSaveInstanceState(outState);
   // Written in the same UTC Cyradex form as the saved expense and converted back to local on
   // restore.
   outState.PutInt("FuelUpDateTime", fuelUpDateTime.Value.ToUniversalTime().ToCyradexTime());
   // A missing vehicle is stored as 0 and read back as null, so a vehicle id of 0 cannot be
   // restored.
   outState.PutInt("VehicleId", vehicleSelectorControl.SelectedVehicleId ?? 0);
   outState.PutDouble("OdometerValue", vehicleSelectorControl.OdometerValue);
   outState.PutBoolean("VehicleOrOdometerEditedByUser", vehicleOrOdometerEditedByUser);
   outState.PutIntArray("AttributeValueIds", tagsControl.AttributeValueIds);
  }

  /// <summary>
  /// This runs after OnCreateView and before OnResume, so a restored fuelUpDateTime is non-null and
  /// OnResume skips its initialisation; the date and time text fields are not rewritten here.
  /// </summary>
  public override void OnViewStateRestored(Bundle savedInstanceState)
  {
   base.OnViewStateRestored(savedInstanceState);
   if (savedInstanceState != null)
   {
    fuelUpDateTime = Briveren.Cyradex.Time.FromCyradexTime(savedInstanceState.GetInt("FuelUpDateTime")).ToLocalTime();
    int vehicleId = savedInstanceState.GetInt("VehicleId", 0);
    vehicleSelectorControl.SelectedVehicleId = vehicleId == 0 ? (int?)null : vehicleId;
    var odometerValue = savedInstanceState.GetDouble("OdometerValue", 0);
    vehicleSelectorControl.OdometerValue = odometerValue;
    vehicleOrOdometerEditedByUser = savedInstanceState.GetBoolean("VehicleOrOdometerEditedByUser", false);
    tagsControl.AttributeValueIds = savedInstanceState.GetIntArray("AttributeValueIds");
   }
  }
 }
}
