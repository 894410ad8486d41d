/*
 * Lists Bluetooth devices, each row with a checkable device name and a spinner of start
 * parameters, and saves the user's choices per device. The choices go into a shared preferences
 * file named after the current session's account client id. GetView builds each row and restores
 * its saved state, and the row's views carry their position in Tag so the click and selection
 * handlers can find the device again. Keys are "Bluetooth" plus the device address: the bare key
 * holds whether the device is checked, and the "StartParameterTypeId" and
 * "StartParameterVehicleId" suffixes hold the chosen parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Views;
using Android.Widget;

using Briveren.Client.Services.Core;

namespace Briveren.Client.Droid.Services
{
    public class BluetoothListAdapter : BaseAdapter<BluetoothItem>
    {
        private List<BluetoothItem> bluetoothListItems;
        private Activity context;
        /// <summary>
        /// Shared by the spinner in every row, which lists these names in this order, so a spinner
        /// position is also an index into this list.
        /// </summary>
        private List<StartParameter> startParameters;

        public BluetoothListAdapter(Activity context, List<BluetoothItem> items, List<StartParameter> startParameters)
        {
            this.context = context;
            bluetoothListItems = items;
            this.startParameters = startParameters;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override BluetoothItem this[int position]
        {
            get { return bluetoothListItems[position]; }
        }

        public override int Count
        {
            get { return bluetoothListItems.Count; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = bluetoothListItems[position];
            View view = null;

            // A new row is inflated on every call instead of reusing convertView, so the handlers
            // below are attached only to the view created here.
            view = context.LayoutInflater.Inflate(Resource.Layout.bluetoothdevice, null);

            var currentAccountClientId = AppEnvironmentService.Instance.CurrentSession.AccounClientId.ToString();

            // SharedPreferences settings
            using (var prefs = ((Context)context).GetSharedPreferences(currentAccountClientId, FileCreationMode.Private))
            {            
                var deviceNameCheckedTextView = view.FindViewById<CheckedTextView>(Resource.Id.bluetoothdevice_deviceNameCheckedTextView);
                deviceNameCheckedTextView.Text = item.Device.Name;
                // The click handler reads this Tag back to find the device at this position.
                deviceNameCheckedTextView.Tag = position;

                // set checkbox if device was set before
                var prefsKey = "Bluetooth" + item.Device.Address;
                if (prefs.GetBoolean(prefsKey, false))
                {
                    deviceNameCheckedTextView.Checked = true;
                }

                deviceNameCheckedTextView.Click += deviceNameCheckedTextView_Click;


                var startParametersSpinner = view.FindViewById<Spinner>(Resource.Id.bluetoothdevice_devicestartparameters_spinner);
                startParametersSpinner.Tag = position;

                var items = new List<String>();
                for (var i = 0; i < startParameters.Count; i++)
                {
                    items.Add(startParameters[i].Name);
                }

                var spinnerAdapter = new ArrayAdapter<String>(context, Android.Resource.Layout.SimpleSpinnerItem, items);
                spinnerAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                startParametersSpinner.Adapter = spinnerAdapter;

                var deviceParametersTypeIdKey = "Bluetooth" + item.Device.Address + "StartParameterTypeId";
                // -1 marks a device with no stored parameter, and the spinner then stays on its
                // first entry.
                var deviceParametersTypeId = prefs.GetInt(deviceParametersTypeIdKey, -1);
                if (deviceParametersTypeId >= 0)
                {
                    // All vehicle parameters share one type, so they are told apart by the stored
                    // vehicle id; other types are matched by type alone, and the first match is
                    // taken.
                    if (deviceParametersTypeId == (int)StartParameterType.Vehicle)
                    {
                        var vehicleIdKey = "Bluetooth" + item.Device.Address + "StartParameterVehicleId";
                        var vehicleId = prefs.GetInt(vehicleIdKey, -1);
                        if (vehicleId > 0)
                        {
                            var param = startParameters.Where(a => (a.Type == StartParameterType.Vehicle && a.VehicleId == vehicleId)).SingleOrDefault();
                            if (param != null)
                            {
                                startParametersSpinner.SetSelection(startParameters.IndexOf(param));
                            }
                        }
                    }
                    else
                    {
                        var savedParam = startParameters.FirstOrDefault(a => (int)a.Type == deviceParametersTypeId);
                        if (savedParam != null)
                        {
                            startParametersSpinner.SetSelection(startParameters.IndexOf(savedParam));
                        }
                    }
                }
                // Attached after the saved selection has been applied above.
                startParametersSpinner.ItemSelected += startParametersSpinner_ItemSelected;
            }

            return view;
        }


        /// <summary>
        /// Stores the chosen parameter for the device whose position is in the spinner's Tag. For a
        /// vehicle parameter with a null VehicleId only the type id is written, so any earlier
        /// vehicle id stays in the preferences.
        /// </summary>
        void startParametersSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            var param = startParameters[e.Position];
            if (param == null)
            {
                return;
            }

            var currentAccountClientId = AppEnvironmentService.Instance.CurrentSession.AccounClientId;

            var startParametersSpinner = (Spinner)sender;
            var item = bluetoothListItems[(int)startParametersSpinner.Tag];

            using (var prefs = ((Context)context).GetSharedPreferences(currentAccountClientId.ToString(), FileCreationMode.Private))
            {
                var editor = prefs.Edit();
                var prefix = "Bluetooth" + item.Device.Address;
                editor.PutInt(prefix + "StartParameterTypeId", (int)param.Type);
                if (param.Type == StartParameterType.Vehicle)
                {
                    if (param.VehicleId != null)
                    {
                        editor.PutInt(prefix + "StartParameterVehicleId", param.VehicleId.Value);
                    }
                }
                editor.Commit();
            }
        }


        /// <summary>
        /// Flips the check mark itself, since CheckedTextView does not toggle on click, then saves
        /// the new state under the device's bare key.
        /// </summary>
        void deviceNameCheckedTextView_Click(object sender, EventArgs e)
        {
            var checkedTextView = ((CheckedTextView)sender);
            checkedTextView.Checked = !checkedTextView.Checked;

            var currentAccountClientId = AppEnvironmentService.Instance.CurrentSession.AccounClientId;

            var item = bluetoothListItems[(int)checkedTextView.Tag];

            // SharedPreferences settings
            using (var prefs = ((Context)context).GetSharedPreferences(currentAccountClientId.ToString(), FileCreationMode.Private))
            {              
                var editor = prefs.Edit();
                var prefsKey = "Bluetooth" + item.Device.Address;               
                editor.PutBoolean(prefsKey, checkedTextView.Checked); 
                editor.Commit();
            }
        }
    }
}
