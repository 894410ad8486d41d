/*
 * Adapter that lists vehicle-service expenses from the list given at construction. It shows each
 * entry's date and services text in a VehicleServiceListRow layout and reuses convertView when
 * offered.
 */
using System;
using Android.App;
using Android.Widget;
using Android.Views;
using Java.Util;
using System.Collections.Generic;
using Briveren.Client.Droid.Model;

namespace Briveren.Client.Droid.Services
{
    class VehicleServiceListAdapter : BaseAdapter<ExpenseViewModel>
    {
        private readonly Activity context;
        private List<ExpenseViewModel> vehicleServiceCollection;

        public VehicleServiceListAdapter(Activity context, List<ExpenseViewModel> items)
        {
            this.context = context;
            vehicleServiceCollection = items;
        }

        public override int Count
        {
            // The item list must not be null, since Count reads it directly.
            get { return vehicleServiceCollection.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Returns null; items are read through the typed indexer.
            return null;
        }

        public override long GetItemId(int position)
        {
            // Positions double as row ids.
            return position;
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = vehicleServiceCollection[position];
            View view = null;
            if (convertView == null)
            {
                // A recycled row has both texts overwritten, so nothing from its previous item
                // remains.
                view = context.LayoutInflater.Inflate(Resource.Layout.VehicleServiceListRow, null);
            }
            else
            {
                view = convertView;
            }

            TextView date = view.FindViewById<TextView>(Resource.Id.expense_row_date);
			TextView vehicleServices = view.FindViewById<TextView>(Resource.Id.vehicle_services_row_text);

            date.Text = item.DateString;
			vehicleServices.Text = item.VehicleServicesString;

            return view;
        }



        public override ExpenseViewModel this[int position]
        {
            get { return vehicleServiceCollection[position]; }
        }
    }
}
