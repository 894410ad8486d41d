/*
 * Manages one account's auto-start setting: a checkbox stored as "IsAutoStartEnabled" in a
 * shared-preferences file named after the account's client id, and, while that is enabled, a panel
 * of paired Bluetooth devices. OnResume picks which Bluetooth message, list or button to show from
 * the adapter state, then loads available vehicles on a background task. When the task finishes,
 * the UI thread builds a BluetoothListAdapter from the devices and a choice list with an undefined
 * placeholder first and one entry per vehicle. The click handler flips and stores the setting and
 * shows or hides the panel.
 */
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Briveren.Client.Droid.Services;
using Briveren.Client.Services;
using Briveren.Client.Services.Core;
using System.Threading.Tasks;

namespace Briveren.Client.Droid.Fragments
{    
 public class AutoStartFragment
  : BriverenFragmentBase
 {
  private ISharedPreferences defaultSharedPreferences;
  /// <summary>
  /// Static, so every instance shares it; it is replaced each time the vehicle load completes.
  /// </summary>
  private static BluetoothListAdapter listAdapter;

  
  private LinearLayout bluetoothLinearLayout;
  private ListView bluetoothDevicesListView;
  private TextView noBluetoothDevicesTextView;
  private TextView bluetoothOffTextView;
  private Button bluetoothSettingsButton;
  private TextView deviceWithoutBluetoothTextView;
  private CheckedTextView enabledCheckedTextView;

  public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
  {
   var view = inflater.Inflate(Resource.Layout.AutoStartFragment, container, false);
      
   enabledCheckedTextView = view.FindViewById<CheckedTextView>(Resource.Id.autoStartCheckBoxTextView);
   enabledCheckedTextView.Click += enabledCheckedTextView_Click;

   bluetoothLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.settingsActivityBluetoothLinearLayout);
   bluetoothDevicesListView = view.FindViewById<ListView>(Resource.Id.bluetoothDevicesListView);
   noBluetoothDevicesTextView = view.FindViewById<TextView>(Resource.Id.noBluetoothDevicesTextView);
   bluetoothOffTextView = view.FindViewById<TextView>(Resource.Id.bluetoothOffTextView);
   bluetoothSettingsButton = view.FindViewById<Button>(Resource.Id.bluetoothSettingsButton);
   deviceWithoutBluetoothTextView = view.FindViewById<TextView>(Resource.Id.deviceWithoutBluetoothTextView);

   bluetoothSettingsButton.Click += BluetoothSettingsButton_Click;

   return view;
  }

  /// <summary>
  /// Any exception from opening the Bluetooth settings screen falls back to the general settings
  /// screen. NoHistory keeps the settings activity out of the back stack.
  /// </summary>
  private void BluetoothSettingsButton_Click(object sender, EventArgs e)
  {
   try
   {
    using (var intent = new Intent(Android.Provider.Settings.ActionBluetoothSettings))
    {

     intent.SetFlags(ActivityFlags.NoHistory);
     StartActivity(intent);
    };
   }
   catch
   {
    OpenSettings();
   }
  }

  private void OpenSettings()
  {
   using (var intent = new Intent(Android.Provider.Settings.ActionSettings))
   {
    intent.SetFlags(ActivityFlags.NoHistory);
    StartActivity(intent);
   }
  }

  public override void OnResume()
  {
   base.OnResume();

   PrinerenApplication.Current.RefreshAccountIdInAndroidPreferences();
   String accountId = AppEnvironmentService.Instance.CurrentSession.AccounClientId.ToString();
   // The file name is AccounClientId as a string, the same name the click handler uses, so each
   // account keeps its own setting.
   using (ISharedPreferences sharedPreferences = Activity.GetSharedPreferences(accountId, FileCreationMode.Private)) { 

    var bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
    if (bluetoothAdapter != null)
    {
     List<BluetoothItem> bluetoothDeviceList = new List<BluetoothItem>();
     // Three cases: Bluetooth off shows the off message and the settings button; paired devices
     // show the list; no paired devices shows the "none" text and the settings button.
     if (bluetoothAdapter.State == State.Off)
     {
      bluetoothDevicesListView.Visibility = ViewStates.Gone;
      noBluetoothDevicesTextView.Visibility = ViewStates.Gone;
      bluetoothOffTextView.Visibility = ViewStates.Visible;
      bluetoothSettingsButton.Visibility = ViewStates.Visible;
     }
     else if (bluetoothAdapter.BondedDevices.Count > 0)
     {
      foreach (BluetoothDevice item in bluetoothAdapter.BondedDevices)
      {
       bluetoothDeviceList.Add(new BluetoothItem() { Device = item });
      }

      bluetoothDevicesListView.Visibility = ViewStates.Visible;
      noBluetoothDevicesTextView.Visibility = ViewStates.Gone;
      bluetoothOffTextView.Visibility = ViewStates.Gone;
      bluetoothSettingsButton.Visibility = ViewStates.Gone;
     }
     else
     {
      bluetoothDevicesListView.Visibility = ViewStates.Gone;
      noBluetoothDevicesTextView.Visibility = ViewStates.Visible;
      bluetoothOffTextView.Visibility = ViewStates.Gone;
      bluetoothSettingsButton.Visibility = ViewStates.Visible;
     }

     System.Collections.Generic.IEnumerable<Data.Model.Asset> vehicles = null;
     // Created cold and started only after the continuation is attached. vehicles is assigned on
     // the worker thread and read in the continuation.
     var vehiclesTask = new Task(() =>
     {
      vehicles = Client.Services.Services.BriverenRepositoryService.GetAvailableAssets();
     });

     vehiclesTask.ContinueWith((t) =>
     {
            // Checking for a missing activity and IsAdded stops the UI update if the fragment was
            // detached before loading finished. Because of OnlyOnRanToCompletion, a failed load
            // builds no list.
            var activity = Activity;
            if (activity == null)
                return;
            activity.RunOnUiThread(() =>
            {
                if (!IsAdded)
                    return;
                List<Services.StartParameter> parameterList = new List<Services.StartParameter>();
                parameterList.Add(new Services.StartParameter(StartParameterType.Undefined, $"- {GetString(Resource.String.Vehicle)} -", null, null));

                foreach (var vehicle in vehicles)
                {
                    parameterList.Add(new Services.StartParameter(StartParameterType.Vehicle, $"{GetString(Resource.String.Vehicle)} - {vehicle.Name}", vehicle.AssetId, null));
                }

                // When Bluetooth is off or nothing is paired, bluetoothDeviceList is empty but the
                // adapter is still built with the vehicle choices.
                listAdapter = new BluetoothListAdapter(Activity, bluetoothDeviceList, parameterList);

                bluetoothDevicesListView.Adapter = listAdapter;
                bluetoothDevicesListView.ChoiceMode = ChoiceMode.Multiple;

            });
     }, TaskContinuationOptions.OnlyOnRanToCompletion);
     vehiclesTask.Start();
     
    }
    else
    {
     // Only this message is changed; the other Bluetooth views keep their layout visibility.
     deviceWithoutBluetoothTextView.Visibility = ViewStates.Visible;

    }

    // A missing key reads as false, so auto-start starts out disabled.
    var enabled = sharedPreferences.GetBoolean("IsAutoStartEnabled", false);
    enabledCheckedTextView.Checked = enabled;

    bluetoothLinearLayout.Visibility = enabled ? ViewStates.Visible : ViewStates.Gone;

   }
  }

  private void enabledCheckedTextView_Click(object sender, EventArgs e)
  {
   int accountId = AppEnvironmentService.Instance.CurrentSession.AccounClientId;
   using (ISharedPreferences sharedPreferences = Activity.GetSharedPreferences(accountId.ToString(), FileCreationMode.Private))
   {
    var editor = sharedPreferences.Edit();
    // The new state is computed from the current check and set explicitly, because CheckedTextView
    // does not toggle itself on click. Commit writes the change synchronously before the panel is
    // updated.
    var enabled = !enabledCheckedTextView.Checked;
    enabledCheckedTextView.Checked = enabled;
    editor.PutBoolean("IsAutoStartEnabled", enabled);
    editor.Commit();

    bluetoothLinearLayout.Visibility = enabled ? ViewStates.Visible : ViewStates.Gone;
   }
  }
 }
}
