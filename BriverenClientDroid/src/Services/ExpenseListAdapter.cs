/*
 * Adapter for a mixed list of expense rows. Rows are inflated from ExpenseListRow or reused from
 * convertView. Each row gets an icon glyph drawn with a type-specific font, color, size and
 * margins, followed by date, category, cost, vehicle and odometer texts from the view model. The
 * data comes from the public ExpenseCollection field, which callers assign after construction.
 */
using System;
using Android.App;
using Android.Widget;
using Android.Views;
using Java.Util;
using System.Collections.Generic;
using Briveren.Client.Droid.Model;
using Android.Content;
using Android.Graphics;

namespace Briveren.Client.Droid.Services
{
    public class ExpenseListAdapter : BaseAdapter<ExpenseViewModel>
    {
        private readonly Activity context;
        /// <summary>
        /// Must be assigned before the list view queries Count or GetView; while it is null those
        /// members throw.
        /// </summary>
        public List<ExpenseViewModel> ExpenseCollection;

        public ExpenseListAdapter(Activity context)
        {
            this.context = context;
        }

        public override int Count
        {
            get { return ExpenseCollection.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Returns null; rows are read through the typed indexer instead.
            return null;
        }

        public override long GetItemId(int position)
        {
            // The position itself serves as the row id.
            return position;
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Density factor used to turn the margin values below into pixels; at 2, a margin of 3
            // becomes 6 pixels.
            var convertF = context.Resources.DisplayMetrics.ScaledDensity;
            var item = ExpenseCollection[position];
            View view = null;
            if (convertView == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.ExpenseListRow, null);
            }
            else
            {
                view = convertView;
            }

            TextView img = view.FindViewById<TextView>(Resource.Id.icon_image);
            TextView date = view.FindViewById<TextView>(Resource.Id.expense_row_date);
            TextView cost = view.FindViewById<TextView>(Resource.Id.expense_row_total_cost);
            TextView vehicle = view.FindViewById<TextView>(Resource.Id.expense_row_vehicle);
            TextView odometer = view.FindViewById<TextView>(Resource.Id.expense_row_odometer);

            // Every branch sets typeface, glyph, color, size and all three margins, so a recycled
            // row never keeps the icon settings of the row it showed before.
            if (item.Type == Briveren.Data.General.ExpenseType.FuelUp)
            {
                // Fuel-ups use a purple glyph at size 29, shifted left by 2 and down by 6 scaled
                // units, with 3 units on the right.
                using (var typeface = Typeface.CreateFromAsset(context.Assets, "fonts/vezmafuel.ttf"))
                {
                    img.Typeface = typeface;
                    img.Text = "\ue602";
                    img.SetTextColor(context.Resources.GetColor(Resource.Color.purple));
                    img.TextSize = 29;
                    LinearLayout.LayoutParams paramms = new LinearLayout.LayoutParams(img.LayoutParameters);
                    paramms.LeftMargin = ((int)(-2 * convertF));
                    paramms.RightMargin = ((int)(3 * convertF));
                    paramms.TopMargin = ((int)(6 * convertF));
                    img.LayoutParameters = paramms;

                }
            }
            else if (item.Type == Briveren.Data.General.ExpenseType.VehicleService)
            {
                // Vehicle services use a green glyph at size 30, shifted left by 1 and down by 3
                // scaled units.
                using (var typeface = Typeface.CreateFromAsset(context.Assets, "fonts/FontAwesome.otf"))
                {
                    img.TextSize = 30;
                    img.Typeface = typeface;
                    img.Text = "\uf0ad";
                    img.SetTextColor(context.Resources.GetColor(Resource.Color.bootstrap_green));
                    LinearLayout.LayoutParams paramms = new LinearLayout.LayoutParams(img.LayoutParameters);
                    paramms.LeftMargin = ((int)(-1 * convertF));
                    paramms.RightMargin = ((int)(0 * convertF));
                    paramms.TopMargin = ((int)(3 * convertF));
                    img.LayoutParameters = paramms;
                }
            }
            else
            {
                // Any other expense type gets a dark gray glyph at size 27 with no margins.
                using (var typeface = Typeface.CreateFromAsset(context.Assets, "fonts/glyphicons.otf"))
                {
                    img.TextSize = 27;
                    img.Typeface = typeface;
                    img.Text = "\ue038";
                    img.SetTextColor(context.Resources.GetColor(Resource.Color.gray_dark));
                    LinearLayout.LayoutParams paramms = new LinearLayout.LayoutParams(img.LayoutParameters);
                    paramms.LeftMargin = ((int)(0 * convertF));
                    paramms.RightMargin = ((int)(0 * convertF));
                    paramms.TopMargin = ((int)(0 * convertF));
                    img.LayoutParameters = paramms;
                }
            }

            date.Text = item.DateString;
            // With a category, the date line reads as the date, a spaced dash, then the category
            // text.
            if (item.Category != null)
            {
                date.Text += " - " + item.CategoryString;
            }
            cost.Text = item.TotalCostString;
            vehicle.Text = item.VehicleString;
            odometer.Text = item.OdometerWithDistanceString;

            return view;
        }

        public override ExpenseViewModel this[int position]
        {
            get { return ExpenseCollection[position]; }
        }


    }
}
