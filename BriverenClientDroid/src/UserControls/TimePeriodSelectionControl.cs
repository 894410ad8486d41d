/*
 * Offers six fixed time periods in a spinner, each labelled with its text and a date range built
 * from GetTimePeriodValues and FromCyradexTime. Picking an item stores that period and raises
 * SelectedTimePeriodChanged with it. The spinner position indexes the period list directly,
 * because both lists are built in the same order.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Briveren.Client.Data.General;
using Briveren.Client.Droid.Services;
using Briveren.Cyradex;

namespace Briveren.Client.Droid.UserControls
{
	public class TimePeriodSelectionControl : LinearLayout
	{
		#region Delegates

		public delegate void SelectedTimePeriodChangedHandler(TimePeriod timePeriod);

		#endregion

		#region Private members

		private List<TimePeriod> timePeriodCollection;

		#endregion

		#region Public members

		public event SelectedTimePeriodChangedHandler SelectedTimePeriodChanged;

		/// <summary>
		/// Set only by the spinner handler; assigning it does not move the spinner.
		/// </summary>
		public TimePeriod SelectedTimePeriod { get; set; }

		#endregion

		#region Constructors

		public TimePeriodSelectionControl(Context context, IAttributeSet attributes)
			: base(context, attributes)
		{
			var layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
			layoutInflater.Inflate(Resource.Layout.TimePeriodSelectionControl, this);

			var tpSpinner = FindViewById<Spinner>(Resource.Id.spinnerTimePeriod);

			timePeriodCollection = new List<TimePeriod>();
			timePeriodCollection.Add(TimePeriod.Hour);
			timePeriodCollection.Add(TimePeriod.Today);
			timePeriodCollection.Add(TimePeriod.Week);
			timePeriodCollection.Add(TimePeriod.Month);
			timePeriodCollection.Add(TimePeriod.Year);
			timePeriodCollection.Add(TimePeriod.AllTime);

			var itemCollection = new List<string>();

			for (int i = 0; i < timePeriodCollection.Count; i++)
			{
				int from, to;

				timePeriodCollection[i].GetTimePeriodValues(out from, out to);
				var fromDate = Briveren.Cyradex.TimeExtensionsClient.FromCyradexTime(from).ToLocalTime().ToAndroidShortDateString(Context);
				var toDate = Briveren.Cyradex.TimeExtensionsClient.FromCyradexTime(to).ToLocalTime().ToAndroidShortDateString(Context);

				// When from equals Int32.MaxValue, today's date is used as its text.
				if (from == Int32.MaxValue)
					fromDate = DateTime.Now.ToAndroidShortDateString(Context);

				// The to date is placed before the from date in the label.
				itemCollection.Add(string.Format("{0} ({1} - {2})", timePeriodCollection[i].GetText(), toDate, fromDate));
			}
			var spinnerArrayAdapter = new ArrayAdapter<string>(context, global::Android.Resource.Layout.SimpleSpinnerItem, itemCollection);
			spinnerArrayAdapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);

			tpSpinner.Adapter = spinnerArrayAdapter;
			tpSpinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(timePeriodSpinner_ItemSelected);
		}

		#endregion

		#region Private methods

		private void timePeriodSpinner_ItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e)
		{
			// The position is valid as an index because the adapter items were added in list
			// order.
			SelectedTimePeriod = timePeriodCollection[e.Position];

			// Raised only when there is at least one subscriber.
			if (SelectedTimePeriodChanged != null)
				SelectedTimePeriodChanged(SelectedTimePeriod);
		}

		#endregion
	}
}
