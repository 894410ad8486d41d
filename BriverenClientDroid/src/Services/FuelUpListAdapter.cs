/*
 * Adapter that shows fuel-up rows from the list passed to its constructor. It fills date, volume,
 * distance and consumption texts from each view model into a FuelUpListRow layout, reusing
 * convertView when the list view offers one.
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
    public class FuelUpListAdapter : BaseAdapter<ExpenseViewModel>
    {
        private readonly Activity context;
        private List<ExpenseViewModel> fuelUpCollection;

        public FuelUpListAdapter(Activity context, List<ExpenseViewModel> items)
        {
            this.context = context;
            fuelUpCollection = items;
        }

        public override int Count
        {
            get { return fuelUpCollection.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Returns null; callers use the typed indexer to read items.
            return null;
        }

        public override long GetItemId(int position)
        {
            // Row ids are simply positions.
            return position;
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = fuelUpCollection[position];
            View view = null;
            if (convertView == null)
            {
                // A new row is inflated only when there is no recycled view; a reused row gets all
                // four texts overwritten below, so none carry over.
                view = context.LayoutInflater.Inflate(Resource.Layout.FuelUpListRow, null);
            }
            else
            {
                view = convertView;
            }

            TextView date = view.FindViewById<TextView>(Resource.Id.expense_row_date);
            TextView fillupAmount = view.FindViewById<TextView>(Resource.Id.expense_row_volume);
            TextView odometerDist = view.FindViewById<TextView>(Resource.Id.expense_row_distance);
            TextView rowConsumption = view.FindViewById<TextView>(Resource.Id.expense_row_consumption);

            // Texts are taken preformatted from the view model; no formatting happens here.
            date.Text = item.DateString;
            fillupAmount.Text = item.VolumeShortString;
            odometerDist.Text = item.DistanceString;
            rowConsumption.Text = item.ConsumptionString;

            return view;
        }

        public override ExpenseViewModel this[int position]
        {
            get { return fuelUpCollection[position]; }
        }
    }
}
