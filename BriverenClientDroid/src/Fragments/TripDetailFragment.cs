/*
 * Shows the details of one trip: its name, attributes, distance, duration, times, addresses,
 * matched places, vehicle odometers, speeds, tags and expenses. With no usable "TrackGroupId"
 * argument it shows the trip the tracker is recording, refreshes on every tracker heartbeat and
 * offers a stop menu item. Otherwise it loads the saved trip from the repository. OnResume
 * subscribes to repository, geocoding and tracker events and starts Refresh, and OnPause
 * unsubscribes. Refresh gathers data off the UI path, then posts all view updates to the UI
 * thread. Expenses are built once by Refresh and rebuilt later only when the repository reports an
 * expense change.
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
using Android.Graphics;
using Briveren.Client.Data.General;
using Briveren.Client.Data.Model;
using Briveren.Client.Data.Settings;
using Briveren.Client.Droid.Model;
using Briveren.Client.Droid.Services;
using Briveren.Client.Services;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Data.General;
using Briveren.Data.Tracking;
using Briveren.Web;
using Java.Lang;
using Exception = System.Exception;
using Object = Java.Lang.Object;
using Briveren.Client.Droid.UserControls;

namespace Briveren.Client.Droid.Fragments
{
    /// <summary>
    /// Holds no state between instances except the static navigation and stop events, which the
    /// host wires up to react to taps in any instance.
    /// </summary>
    public class TripDetailFragment : BriverenFragmentBase
    {
        #region Private Members
        /// <summary>
        /// The from and to place fields cache the last place lookup and the coordinates it was made
        /// for, so a repeated Refresh can reuse the matched place instead of querying again;
        /// Refresh clears them for a saved trip.
        /// </summary>
        private int? placeFromXMatched;
        private int? placeFromYMatched;
        private Place placeFrom;
        private int? placeToXMatched;
        private int? placeToYMatched;
        private Place placeTo;
        private bool isViewCreated;
        private TextView nameTextView;
        private TextView distanceTextView;
        private TextView distanceUnitTextView;
        private TextView durationTextView;
        private TextView durationUnitTextView;
        private TextView startedOnTextView;
        private TextView finishedOnTextView;
        private TextView addressFromTextView;
        private TextView addressToTextView;
        private TextView placeFromTextView;
        private TextView placeToTextView;
        private LinearLayout placeFromLinearLayout;
        private LinearLayout placeToLinearLayout;
        private TextView placeFromIconTextView;
        private TextView placeToIconTextView;
        private TextView vehicleTextView;
        private TextView odometerFromTextView;
        private TextView odometerFromUnitTextView;
        private TextView odometerToTextView;
        private TextView odometerToUnitTextView;
        private TextView averageSpeedUnitTextView;
        private TextView maximumSpeedUnitTextView;
        private TextView avgSpeedTextView;
        private TextView maxSpeedTextView;
        private TextView tripAttributesTextView;
        private TextView EndTextView;
        private LinearLayout vehicleOdometerLinearLayout;
        private LinearLayout odometerFromLinearLayout;
        private LinearLayout odometerToLinearLayout;
        private TagsControl tagsUserControl;
        private TextView tagsTextView;
        private LinearLayout expensesLinearLayout;
        private LinearLayout expensesContainerLayout;
        /// <summary>
        /// Set after the first expense build so later Refresh calls, such as each heartbeat, do not
        /// rebuild the expense rows; later rebuilds come from the expenses-updated handler.
        /// </summary>
        private bool expensesRetrieved;
        /// <summary>
        /// Maps each inflated expense row to its view model so OnExpenseItemClick can find what was
        /// tapped; the total row and the divider are never added to it.
        /// </summary>
        private Dictionary<View, ExpenseViewModel> expenseItemViews;
        private View expenseTotalView;

        // Arguments
        private Guid trackGroupIdArgument;

        private Guid TrackGroupIdArgument
        {
            get
            {
                return trackGroupIdArgument;
            }
            set
            {
                trackGroupIdArgument = value;
            }
        }

        /// <summary>
        /// Derived only from the argument set in OnCreate, so it gives the same answer for the
        /// fragment's whole life; hook and unhook rely on that to subscribe and unsubscribe the
        /// heartbeat as a pair.
        /// </summary>
        private bool IsTripInProgress
        {
            get
            {
                // If there is no argument passed in for a trackgroup, assume user wants current in-progress trip
                if (TrackGroupIdArgument == Guid.Empty)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Replaced on every Refresh, either from the tracker's current trip or from the
        /// repository; every event handler compares incoming ids against it.
        /// </summary>
        private TrackGroup trackGroup;
        private TrackGroup TrackGroup
        {
            get
            {
                return trackGroup;
            }
            set
            {
                trackGroup = value;
            }
        }
        #endregion

        #region Constructor
        public TripDetailFragment()
        { }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The navigation and stop events are static, so a subscriber receives them from every
        /// instance of this fragment; each is raised with the id of the tapped expense or the
        /// current trip.
        /// </summary>
        public delegate void OnExpenseDetailNavigationHandler(Guid expenseId);
        public static event OnExpenseDetailNavigationHandler OnExpenseDetailNavigation;

        public delegate void OnFuelUpDetailNavigationHandler(Guid expenseId);
        public static event OnFuelUpDetailNavigationHandler OnFuelUpDetailNavigation;

        public delegate void OnStopTrackingHandler(Guid trackGroupId);
        public static event OnStopTrackingHandler OnStopTracking; 
        #endregion

        #region Fragment Overridden Methods
        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Check for tripgroup argument
            Guid trackGroupId = Guid.Empty;
            // A missing argument or a string that does not parse as a Guid leaves trackGroupId as
            // Guid.Empty, so both fall through to showing the in-progress trip.
            if (Arguments != null && Arguments.GetString("TrackGroupId") != null && Guid.TryParse(Arguments.GetString("TrackGroupId"), out trackGroupId))
            {
                TrackGroupIdArgument = trackGroupId;
            }

            if (IsTripInProgress)
            {
                // Only the in-progress view gets the options menu, so OnCreateOptionsMenu and the
                // stop item never appear for a saved trip.
                SetHasOptionsMenu(true);               
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {   
            // Inflates without attaching (false) because the fragment manager adds the returned
            // view to the container itself.
            var view = inflater.Inflate(Resource.Layout.tripDetail, container, false);
            nameTextView = view.FindViewById<TextView>(Resource.Id.tripNameTextView);
            distanceTextView = view.FindViewById<TextView>(Resource.Id.distanceTextView);
            distanceUnitTextView = view.FindViewById<TextView>(Resource.Id.distanceUnitTextView);
            durationTextView = view.FindViewById<TextView>(Resource.Id.durationTextView);
            durationUnitTextView = view.FindViewById<TextView>(Resource.Id.durationUnitTextView);
            startedOnTextView = view.FindViewById<TextView>(Resource.Id.startedOnTextView);
            finishedOnTextView = view.FindViewById<TextView>(Resource.Id.finishedOnTextView);
            addressFromTextView = view.FindViewById<TextView>(Resource.Id.addressFromTextView);
            addressToTextView = view.FindViewById<TextView>(Resource.Id.addressToTextView);
            placeFromTextView = view.FindViewById<TextView>(Resource.Id.placeFromTextView);
            placeToTextView = view.FindViewById<TextView>(Resource.Id.placeToTextView);
            placeFromLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.placeFromLinearLayout);
            placeToLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.placeToLinearLayout);
            placeFromIconTextView = view.FindViewById<TextView>(Resource.Id.placeFromIconTextView);
            placeToIconTextView = view.FindViewById<TextView>(Resource.Id.placeToIconTextView);

            // Both place icon views draw glyphs from the icon font, so they need this typeface to
            // show the icons rather than plain characters.
            using (var iconFontTypeface = Typeface.CreateFromAsset(Activity.Assets, "fonts/FontAwesome.otf"))
            {
                placeFromIconTextView.Typeface = iconFontTypeface;
                placeToIconTextView.Typeface = iconFontTypeface;
            }

            vehicleTextView = view.FindViewById<TextView>(Resource.Id.vehicleTextView);
            odometerFromTextView = view.FindViewById<TextView>(Resource.Id.odometerFromTextView);
            odometerFromUnitTextView = view.FindViewById<TextView>(Resource.Id.odometerFromUnitTextView);
            odometerToTextView = view.FindViewById<TextView>(Resource.Id.odometerToTextView);
            odometerToUnitTextView = view.FindViewById<TextView>(Resource.Id.odometerToUnitTextView);
            averageSpeedUnitTextView = view.FindViewById<TextView>(Resource.Id.averageSpeedUnitTextView);
            maximumSpeedUnitTextView = view.FindViewById<TextView>(Resource.Id.maximumSpeedUnitTextView);
            avgSpeedTextView = view.FindViewById<TextView>(Resource.Id.avgSpeedTextView);
            maxSpeedTextView = view.FindViewById<TextView>(Resource.Id.maxSpeedTextView);
            EndTextView = view.FindViewById<TextView>(Resource.Id.endedOnTextView);
            tripAttributesTextView = view.FindViewById<TextView>(Resource.Id.tripNameDetails);
            vehicleOdometerLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.vehicleOdometerLinearLayout);
            odometerFromLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.odometerFromLinearLayout);
            odometerToLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.odometerToLinearLayout);
            expensesLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.expensesLinearLayout);
            expensesContainerLayout = view.FindViewById<LinearLayout>(Resource.Id.expensesContainerLayout);
            tagsUserControl = view.FindViewById<TagsControl>(Resource.Id.tagsUserControl);
            // Tags start hidden and become visible only once Refresh finds the trip has at least
            // one tag value.
            tagsUserControl.Visibility = ViewStates.Gone;
            tagsTextView = view.FindViewById<TextView>(Resource.Id.tagsTextView);
            tagsTextView.Visibility = ViewStates.Gone;

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
        }

        public override void OnResume()
        {
            base.OnResume();

            // Hook up to services used within the fragment
            HookExternalEvents();
            
            // Refresh reads the tracker or the repository before touching views, so it runs as a
            // task; it posts its view work to the UI thread itself.
            TaskHelper.StartNew(() => Refresh());
        }

        public override void OnPause()
        {
            base.OnPause();

            // The events are static, so without this the publishers would keep referencing this
            // fragment and keep calling Refresh after it left the screen.
            UnhookExternalEvents();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Loads the current trip data, then updates every view on the UI thread. It is called from
        /// OnResume and from each event handler, so it may run many times; each run overwrites all
        /// displayed values. It stops early, changing nothing, when the fragment has no activity or
        /// no trip can be found.
        /// </summary>
        private void Refresh()
        {
            var activity = Activity;
            if (activity == null)
                return;

            // Grab some Tracker data-points if this is the current in progress trip
            TrackPoint point = null;
            // For an in-progress trip, both the trip and the latest point come from the tracker;
            // with no tracker available, nothing is shown.
            if (IsTripInProgress)
            {
                if (AppEnvironmentService.Instance == null || AppEnvironmentService.Instance.Tracker == null)
                    return;

                var tracker = AppEnvironmentService.Instance.Tracker;
                if (tracker != null)
                {
                    TrackGroup = tracker.CurrentTrackGroup;
                    point = tracker.CurrentPoint;
                }
            }
            else
            {
                // A saved trip is reloaded from the repository on each call, so the cached place
                // matches are dropped to force a fresh lookup for the reloaded coordinates.
                placeFrom = null;
                placeFromXMatched = null;
                placeFromYMatched = null;
                placeTo = null;
                placeToXMatched = null;
                placeToYMatched = null;

                TrackGroup = BriverenRepositoryService.GetTrackGroup(TrackGroupIdArgument, true, false);
            }

            // Check to see if the repositoryservice has a trackgroup
            if (TrackGroup == null)
                return;

            activity.RunOnUiThread(() =>
            {
                // The fragment can be detached between posting and running this action, so the
                // activity is checked again before any view or resource is touched.
                if (Activity == null)
                    return;

                if (IsTripInProgress)
                {
                    // A running trip has no destination yet, so the "to" address is set to the
                    // current position, or to an acquiring-GPS message when no point is available
                    // yet.
                    if (TrackGroup != null && TrackGroup.TrackGroupInfo != null)
                    {
                        if (point != null && point.Position != null)
                        {
                            TrackGroup.TrackGroupInfo.CustomAddressTo = "GPS: " + SpaceExtensions.GetLatLonString(point.Position.X, point.Position.Y, "{0}, {1}");
                        }
                        else
                        {
                            TrackGroup.TrackGroupInfo.CustomAddressTo = GetString(Resource.String.AlertAcquiringGPS);
                        }
                    }

                    // The finish time of a running trip is a forecast, so its label is switched to
                    // the estimated-end text.
                    EndTextView.Text = GetString(Resource.String.ForecastEstimatedEnd);
                }

                if(TrackGroup.TagValueIds.Count() > 0)
                {
                    tagsUserControl.Visibility = ViewStates.Visible;
                    tagsTextView.Visibility = ViewStates.Visible;
                }
                else
                {
                    tagsUserControl.Visibility = ViewStates.Gone;
                    tagsTextView.Visibility = ViewStates.Gone;
                }

                // Refresh user interface
                var measurementUnit = AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.MeasurementUnit;
                var distanceUnit = Measurement.GetDistanceUnit(measurementUnit, UnitLevel.Basic);
                var speedUnit = Measurement.GetSpeedUnit(measurementUnit);

                nameTextView.Text = TrackGroup.NameAndPurpose;

                // Trip attribute
                var shared = TrackGroup.TrackGroupInfo.ShareToken != null ? GetString(Resource.String.AttributeShared) : GetString(Resource.String.AttributePrivate);
                var permissions = TrackGroup.Permission == Permission.Driver ? GetString(Resource.String.AttributeDriver) : GetString(Resource.String.AttributePassenger);
                var trackType = TrackGroup.TrackOrigin.GetText(Android.App.Application.Context);
                string purpose = TrackGroup.PurposeString;

                // Produces, for example, "Driver, Shared, " followed by the origin text; shared
                // means the trip info has a share token.
                tripAttributesTextView.Text = string.Format("{0}, {1}, {2}", permissions, shared, trackType);

                // Rounds to one decimal: 12345 meters shown in kilometers becomes "12.3".
                distanceTextView.Text = string.Format("{0:0.0}", Measurement.ConvertDistance(TrackGroup.Distance.Value, DistanceUnit.Meter, distanceUnit));
                distanceUnitTextView.Text = distanceUnit.GetText();

                durationTextView.Text = MeasurementExtensions.ToHourMinuteSecondFormat(TrackGroup.DurationInSeconds.Value);
                durationUnitTextView.Text = GetString(Resource.String.DurationUnit);

                startedOnTextView.Text = TrackGroup.StartedOnString;
                finishedOnTextView.Text = TrackGroup.FinishedOnString;

                addressFromTextView.Text = TrackGroup.AddressFromCommentIfNull;
                addressToTextView.Text = TrackGroup.AddressToCommentIfNull;
                
                // These rely on TrackGroup already being set by the code above and update both the
                // cached match and the place row visibility.
                RefreshPlaceFrom();
                RefreshPlaceTo();

                // If the trip has work vehicle info (especially odometers) we should show them
                if (TrackGroup.AssetId.HasValue && TrackGroup.AssetId != 0)
                {
                    vehicleTextView.Text = BriverenRepositoryService.GetAsset(TrackGroup.AssetId.Value).Name;
                    // Odometer readings are stored in meters, like the trip distance.
                    odometerFromTextView.Text = string.Format("{0:0.0}", Measurement.ConvertDistance(TrackGroup.OdometerStart, DistanceUnit.Meter, distanceUnit));
                    odometerFromUnitTextView.Text = distanceUnit.GetText();

                    odometerToTextView.Text = string.Format("{0:0.0}", Measurement.ConvertDistance(TrackGroup.OdometerEnd, DistanceUnit.Meter, distanceUnit));
                    odometerToUnitTextView.Text = distanceUnit.GetText();
                }
                else
                {
                    // Hide all odometer related layouts
                    vehicleOdometerLinearLayout.Visibility = ViewStates.Gone;
                    odometerFromLinearLayout.Visibility = ViewStates.Gone;
                    odometerToLinearLayout.Visibility = ViewStates.Gone;
                }

                // When a speed is missing the unit label is blanked and the value shows the
                // unknown text, so no unit hangs next to that text.
                averageSpeedUnitTextView.Text = TrackGroup.AverageSpeed.HasValue ? speedUnit.GetText() : string.Empty;
                maximumSpeedUnitTextView.Text = TrackGroup.MaxSpeed.HasValue ? speedUnit.GetText() : string.Empty;

                avgSpeedTextView.Text = TrackGroup.AverageSpeed.HasValue ? string.Format("{0:0.0}", TrackGroup.AverageSpeed.Value.GetSpeedFromBriverenSpeed(measurementUnit)) : GetString(Resource.String.TripStatisticsUnknown);
                maxSpeedTextView.Text = TrackGroup.MaxSpeed.HasValue ? string.Format("{0:0.0}", TrackGroup.MaxSpeed.Value.GetSpeedFromBriverenSpeed(measurementUnit)) : GetString(Resource.String.TripStatisticsUnknown);

                // The tags control is display-only here; it receives the trip's tag value ids as
                // an array on each refresh.
                tagsUserControl.IsReadOnly = true;
                tagsUserControl.AttributeValueIds = TrackGroup.TagValueIds.ToArray();

                // Expenses are built only on the first successful refresh, so frequent heartbeats
                // don't rebuild the rows each time.
                if (!expensesRetrieved)
                {
                    RefreshExpenses();

                    expensesRetrieved = true;
                }
            });
        }

        /// <summary>
        /// Rebuilds the expense section: reads the trip's expenses, discards the old rows, adds one
        /// row per expense in spending-time order, then a divider and a total row. It touches
        /// views, so callers run it on the UI thread. With no current trip or no activity it
        /// returns without changes, and with no expenses it hides the whole section.
        /// </summary>
        private void RefreshExpenses()
        {
            Activity activity = Activity;
            if (activity == null)
                return;

            List<ExpenseViewModel> expenses = null;

            expenses = new List<ExpenseViewModel>();
            // Reads TrackGroup once into a local so the rest of the method uses one trip even if
            // Refresh replaces the property meanwhile.
            var currentTrackGroup = TrackGroup;
            if (currentTrackGroup == null)
                return;
            var repositoryExpenses = BriverenRepositoryService.GetExpensesForTrackGroup(currentTrackGroup.TrackGroupId);
            if(activity != null)
                foreach (Expense expense in repositoryExpenses.OrderBy(e => e.SpentOnSutc))
                    expenses.Add(new ExpenseViewModel(activity, expense));
            
            // The repository read can take a while, so the activity is read again before views are
            // changed.
            activity = Activity;
            if (activity == null)
                return;

            // Clear out expenses from container        
            if (expenseItemViews != null && expenseItemViews.Count > 0)
            {
                // Click handlers are detached before each old row is disposed, so a disposed row
                // can no longer reach OnExpenseItemClick.
                foreach (View view in expenseItemViews.Keys)
                {
                    view.Click -= OnExpenseItemClick;
                    view.Dispose();
                }
            }

            expenseItemViews = new Dictionary<View, ExpenseViewModel>();
            expensesContainerLayout.RemoveAllViews();

            // An empty list hides the section entirely, so no divider or "x0" total row is ever
            // shown.
            if (expenses.Count == 0)
            {
                expensesLinearLayout.Visibility = ViewStates.Gone;
                return;
            }
            else
            {
                expensesLinearLayout.Visibility = ViewStates.Visible;
            }

            // showing expenses
            float dp = Resources.DisplayMetrics.ScaledDensity;

            LayoutInflater inflater;
            try
            {
                // Getting the inflater can throw once the fragment has lost its activity; then the
                // method stops, leaving the container cleared.
                inflater = activity.GetSystemService(Activity.LayoutInflaterService) as LayoutInflater;
            }
            catch (Exception)
            {
                // The fragment is probably no longer associated with the Activity so simply ignore
                return;
            }

            long totalCost = 0;
            foreach (ExpenseViewModel expenseItemView in expenses)
            {
                View view = inflater.Inflate(Resource.Layout.expenseRow, expensesContainerLayout, false);
                TextView expenseIcon = view.FindViewById<TextView>(Resource.Id.expenseIcon);
                TextView expenseTotal = view.FindViewById<TextView>(Resource.Id.expenseTotal);
                TextView expenseDateTime = view.FindViewById<TextView>(Resource.Id.expenseDateTime);
                TextView expenseOdometer = view.FindViewById<TextView>(Resource.Id.expenseOdometer);
                expenseTotal.Text = expenseItemView.TotalCostString;
                expenseDateTime.Text = expenseItemView.TimeString;
                expenseOdometer.Text = expenseItemView.OdometerString;

                // The row view is the key, so OnExpenseItemClick can map the tapped sender back to
                // this view model.
                expenseItemViews.Add(view, expenseItemView);

                // Fuel as normal
                if (expenseItemView.Type == ExpenseType.Fuel)
                {
                    // Each branch loads its own icon font, because the glyph code set on the icon
                    // view is only meaningful in that font.
                    using (var iconFontTypeface = Typeface.CreateFromAsset(activity.Assets, "fonts/vezmafuel.ttf"))
                    {
                        expenseIcon.Typeface = iconFontTypeface;
                        expenseIcon.Text = ((char)0xE601).ToString();
                        expenseIcon.SetTextColor(activity.Resources.GetColor(Resource.Color.Yellow));
                        var layoutParams = new LinearLayout.LayoutParams(expenseIcon.LayoutParameters);
                        // Each fuel icon gets its own copy of the layout params with a negative
                        // left margin, shifting the glyph left by 2 dp.
                        layoutParams.LeftMargin = -(int)(2 * dp); // set local icon font left-margin to correct offset for its small size.
                        expenseIcon.LayoutParameters = layoutParams;
                    }
                }
                // Toll
                else if (expenseItemView.Type == ExpenseType.Toll)
                {
                    using (var iconFontTypeface = Typeface.CreateFromAsset(activity.Assets, "fonts/FontAwesome.otf"))
                    {
                        expenseIcon.Typeface = iconFontTypeface;
                        expenseIcon.Text = ((char)0xF0AD).ToString();
                        expenseIcon.SetTextColor(activity.Resources.GetColor(Resource.Color.Maroon));
                    }
                }
                // Other
                else
                {
                    // Any type other than fuel or toll falls here and gets the generic icon and
                    // color.
                    using (var iconFontTypeface = Typeface.CreateFromAsset(activity.Assets, "fonts/glyphicons.otf"))
                    {
                        expenseIcon.Typeface = iconFontTypeface;
                        expenseIcon.Text = ((char)0xE038).ToString();
                        expenseIcon.SetTextColor(activity.Resources.GetColor(Resource.Color.BriverenTripBlueGray));
                    }
                }

                // Rows are clickable; the total row added later is not, and is not in
                // expenseItemViews.
                view.Click += OnExpenseItemClick;
                expensesContainerLayout.AddView(view);

                totalCost += expenseItemView.Expense.TotalCostBm;
            }

            // add divider line between items and total
            View dividerLine = new View(activity);
            // A full-width gray line, 1.5 dp high, separates the item rows from the total row.
            dividerLine.SetBackgroundColor(Color.Gray);
            LinearLayout.LayoutParams lineLayoutParams = new LinearLayout.LayoutParams(
                LinearLayout.LayoutParams.MatchParent, (int)(1.5f * dp));
            dividerLine.LayoutParameters = lineLayoutParams;
            expensesContainerLayout.AddView(dividerLine);

            // Total row
            View totalView = inflater.Inflate(Resource.Layout.expenseRow, expensesContainerLayout, false);

            TextView total = totalView.FindViewById<TextView>(Resource.Id.expenseTotal);
            View expenseTypeName = totalView.FindViewById<View>(Resource.Id.expenseTypeName);
            expenseTypeName.Visibility = ViewStates.Gone;

            CurrencySettings currencySettings = AppEnvironmentService.Instance.GetAppSettings().CompanySettings.CurrencySettings;
            // The summed cost is formatted with the company currency settings, for example a
            // number format, currency format and symbol.
            string costString = MoneyExtensions.ToDoubleMoney(totalCost).FormatMoney(
                currencySettings.MoneyNumberFormat,
                currencySettings.CurrencyFormat,
                currencySettings.CurrencySymbol, true);
            total.Text = costString;
            total.SetTypeface(total.Typeface, TypefaceStyle.Bold);

            // set item count
            TextView expenseIcon2 = totalView.FindViewById<TextView>(Resource.Id.expenseIcon);
            // For three expenses this shows "x3" where a row would show its icon.
            expenseIcon2.Text = string.Format("x{0}", expenses.Count);

            expensesContainerLayout.AddView(totalView);
        }

        /// <summary>
        /// Sends a tap on an expense row to the fuel-up detail or the expense detail event by
        /// expense type, passing the expense id. A sender missing from expenseItemViews, such as a
        /// row from an earlier build, does nothing.
        /// </summary>
        private void OnExpenseItemClick(object sender, EventArgs e)
        {
            View item = (View)sender;

            // get TF of expense type
            if (expenseItemViews != null && expenseItemViews.ContainsKey(item))
            {
                ExpenseViewModel expenseType = expenseItemViews[item];

                if (expenseType.Type == ExpenseType.Fuel)
                {
                    // The handler is copied to a local before the null check, so an unsubscribe
                    // between the check and the call cannot leave it null.
                    OnFuelUpDetailNavigationHandler handler = OnFuelUpDetailNavigation;
                    if (handler != null)
                        handler(expenseType.Id);
                }
                else
                {
                    OnExpenseDetailNavigationHandler handler = OnExpenseDetailNavigation;
                    if (handler != null)
                        handler(expenseType.Id);
                }
            }
        }

        /// <summary>
        /// Looks up a known place for the trip's start coordinates through the repository and
        /// caches the result with the coordinates used, then shows the place row with its name or
        /// hides it when nothing matched.
        /// </summary>
        private void RefreshPlaceFrom()
        {
            if (TrackGroup.XFrom != null && TrackGroup.XFrom.Value != placeFromXMatched && TrackGroup.YFrom.Value != placeFromYMatched)
            {
                placeFrom = BriverenRepositoryService.TryMatchPlace(TrackGroup.XFrom.Value, TrackGroup.YFrom.Value);
                placeFromXMatched = TrackGroup.XFrom.Value;
                placeFromYMatched = TrackGroup.YFrom.Value;
            }

            // A cached match from a previous call is shown even when no new lookup ran on this
            // call.
            if (placeFrom != null)
            {
                placeFromLinearLayout.Visibility = ViewStates.Visible;
                placeFromTextView.Text = placeFrom.Name;
            }
            else
            {
                placeFromLinearLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Same as RefreshPlaceFrom, for the trip's end coordinates and the destination place row.
        /// </summary>
        private void RefreshPlaceTo()
        {
            if (TrackGroup.XTo != null && TrackGroup.XTo.Value != placeToXMatched && TrackGroup.YTo.Value != placeToYMatched)
            {
                placeTo = BriverenRepositoryService.TryMatchPlace(TrackGroup.XTo.Value, TrackGroup.YTo.Value);
                placeToXMatched = TrackGroup.XTo.Value;
                placeToYMatched = TrackGroup.YTo.Value;
            }

            if (placeTo != null)
            {
                placeToLinearLayout.Visibility = ViewStates.Visible;
                placeToTextView.Text = placeTo.Name;
            }
            else
            {
                placeToLinearLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Every repository handler below filters by the current trip id and calls Refresh; the
        /// start and end position events share one handler. UnhookExternalEvents must remove each
        /// of these one for one.
        /// </summary>
        private void HookExternalEvents()
        {
            BriverenRepositoryService.OnTrackGroupRenamed += BriverenRepositoryService_OnTrackGroupRenamed;
            BriverenRepositoryService.OnTrackGroupOdometerStartAdjustment += BriverenRepositoryService_OnTrackGroupOdometerStartAdjustment;
            BriverenRepositoryService.OnTrackGroupOdometerEndAdjustment += BriverenRepositoryService_OnTrackGroupOdometerEndAdjustment;
            BriverenRepositoryService.OnTrackGroupDistanceAdjustment += BriverenRepositoryService_OnTrackGroupDistanceAdjustment;
            BriverenRepositoryService.OnTrackGroupCustomAddressFromChanged += BriverenRepositoryService_OnTrackGroupCustomAddressFromChanged;
            BriverenRepositoryService.OnTrackGroupCustomAddressToChanged += BriverenRepositoryService_OnTrackGroupCustomAddressToChanged;
            BriverenRepositoryService.OnTrackGroupAttributesUpdated += BriverenRepositoryService_OnTrackGroupAttributesUpdated;
            BriverenRepositoryService.OnTrackGroupSharingChange += BriverenRepositoryService_OnTrackGroupSharingChange;
            BriverenRepositoryService.OnTrackGroupPermissionChanged += BriverenRepositoryService_OnTrackGroupPermissionChanged;
            BriverenRepositoryService.OnNonGpsTrackGroupGeocodingSet += BriverenRepositoryService_OnNonGpsTrackGroupGeocodingSet;
            BriverenRepositoryService.OnNonGpsTrackGroupStartPositionSet += BriverenRepositoryService_OnNonGpsTrackGroupPositionSet;
            BriverenRepositoryService.OnNonGpsTrackGroupEndPositionSet += BriverenRepositoryService_OnNonGpsTrackGroupPositionSet;
            BriverenRepositoryService.OnTrackGroupExpensesUpdated += BriverenRepositoryService_OnTrackGroupExpensesUpdated;
            
            ReverseGeocodingManager.ReverseGeocodingUpdated += ReverseGeocodingManager_ReverseGeocodingUpdated;

            // Only a running trip changes with each tracker heartbeat, so saved trips do not
            // subscribe.
            if (IsTripInProgress)
            {
                Tracker.OnHeartBeat += Tracker_OnHeartBeat;
            }
        }

        private void UnhookExternalEvents()
        {
            BriverenRepositoryService.OnTrackGroupRenamed -= BriverenRepositoryService_OnTrackGroupRenamed;
            BriverenRepositoryService.OnTrackGroupOdometerStartAdjustment -= BriverenRepositoryService_OnTrackGroupOdometerStartAdjustment;
            BriverenRepositoryService.OnTrackGroupOdometerEndAdjustment -= BriverenRepositoryService_OnTrackGroupOdometerEndAdjustment;
            BriverenRepositoryService.OnTrackGroupDistanceAdjustment -= BriverenRepositoryService_OnTrackGroupDistanceAdjustment;
            BriverenRepositoryService.OnTrackGroupCustomAddressFromChanged -= BriverenRepositoryService_OnTrackGroupCustomAddressFromChanged;
            BriverenRepositoryService.OnTrackGroupCustomAddressToChanged -= BriverenRepositoryService_OnTrackGroupCustomAddressToChanged;
            BriverenRepositoryService.OnTrackGroupAttributesUpdated -= BriverenRepositoryService_OnTrackGroupAttributesUpdated;
            BriverenRepositoryService.OnTrackGroupSharingChange -= BriverenRepositoryService_OnTrackGroupSharingChange;
            BriverenRepositoryService.OnTrackGroupPermissionChanged -= BriverenRepositoryService_OnTrackGroupPermissionChanged;
            BriverenRepositoryService.OnNonGpsTrackGroupGeocodingSet -= BriverenRepositoryService_OnNonGpsTrackGroupGeocodingSet;
            BriverenRepositoryService.OnNonGpsTrackGroupStartPositionSet -= BriverenRepositoryService_OnNonGpsTrackGroupPositionSet;
            BriverenRepositoryService.OnNonGpsTrackGroupEndPositionSet -= BriverenRepositoryService_OnNonGpsTrackGroupPositionSet;
            BriverenRepositoryService.OnTrackGroupExpensesUpdated -= BriverenRepositoryService_OnTrackGroupExpensesUpdated;

            ReverseGeocodingManager.ReverseGeocodingUpdated -= ReverseGeocodingManager_ReverseGeocodingUpdated;

            // Uses the same condition as HookExternalEvents, so the heartbeat handler is removed
            // exactly when it was added.
            if (IsTripInProgress)
            {
                Tracker.OnHeartBeat -= Tracker_OnHeartBeat;
            }
        }
        #endregion

        #region Event Handler Methods
        /// <summary>
        /// Rebuilds the expense rows on the UI thread, because RefreshExpenses changes views
        /// directly; it does not compare trackGroupId and always rebuilds for the trip currently
        /// shown.
        /// </summary>
        private void BriverenRepositoryService_OnTrackGroupExpensesUpdated(Guid trackGroupId)
        {
            Activity activity = Activity;
            if (activity == null)
                return;

            activity.RunOnUiThread(RefreshExpenses);
        }

        /// <summary>
        /// Each heartbeat refreshes all views of the running trip; expense rows are left alone
        /// because expensesRetrieved is already set.
        /// </summary>
        private void Tracker_OnHeartBeat(Tracker sender, TrackPoint point)
        {
            Refresh();
        }

        /// <summary>
        /// Each repository handler ignores events for other trips and for a fragment that has no
        /// trip loaded yet; the event's other arguments are not used, since Refresh re-reads the
        /// whole trip.
        /// </summary>
        private void BriverenRepositoryService_OnNonGpsTrackGroupPositionSet(Guid trackGroupId)
        {
            if (TrackGroup != null && TrackGroup.TrackGroupId == trackGroupId)
                Refresh();
        }

        private void BriverenRepositoryService_OnNonGpsTrackGroupGeocodingSet(Guid trackGroupId)
        {
            if (TrackGroup != null && TrackGroup.TrackGroupId == trackGroupId)
                Refresh();
        }

        private void BriverenRepositoryService_OnTrackGroupPermissionChanged(Guid trackGroupId, Permission permission, int updatedOnSutc)
        {
            if (TrackGroup != null && TrackGroup.TrackGroupId == trackGroupId)
                Refresh();
        }

        private void BriverenRepositoryService_OnTrackGroupSharingChange(Guid trackGroupId, Guid? shareToken, Guid? lastShareByAccountId, int? lastShareOnSutc, Guid? lastUnshareByAccountId, int? lastUnshareOnSutc)
        {
            if (TrackGroup != null && TrackGroup.TrackGroupId == trackGroupId)
                Refresh();
        }

        private void BriverenRepositoryService_OnTrackGroupAttributesUpdated(Guid trackGroupId, int[] attributeValueIds, int updatedOnSutc)
        {
            if (TrackGroup != null && TrackGroup.TrackGroupId == trackGroupId)
                Refresh();
        }

        private void BriverenRepositoryService_OnTrackGroupCustomAddressToChanged(Guid trackGroupId, string customAddress, int updatedOnSutc)
        {
            if (TrackGroup != null && TrackGroup.TrackGroupId == trackGroupId)
                Refresh();
        }

        private void BriverenRepositoryService_OnTrackGroupCustomAddressFromChanged(Guid trackGroupId, string customAddress, int updatedOnSutc)
        {
            if (TrackGroup != null && TrackGroup.TrackGroupId == trackGroupId)
                Refresh();
        }

        private void BriverenRepositoryService_OnTrackGroupDistanceAdjustment(Guid trackGroupId, int? distance, int updatedOnSutc)
        {
            if (TrackGroup != null && TrackGroup.TrackGroupId == trackGroupId)
                Refresh();
        }

        private void BriverenRepositoryService_OnTrackGroupOdometerEndAdjustment(Guid trackGroupId, long odometer, int updatedOnSutc)
        {
            if (TrackGroup != null && TrackGroup.TrackGroupId == trackGroupId)
                Refresh();
        }

        private void BriverenRepositoryService_OnTrackGroupOdometerStartAdjustment(Guid trackGroupId, long odometer, int updatedOnSutc)
        {
            if (TrackGroup != null && TrackGroup.TrackGroupId == trackGroupId)
                Refresh();
        }

        private void BriverenRepositoryService_OnTrackGroupRenamed(Guid trackGroupId, string name, int updatedOnSutc)
        {
            if (TrackGroup != null && TrackGroup.TrackGroupId == trackGroupId)
                Refresh();
        }

        /// <summary>
        /// Refreshes only when the geocoded coordinates are the trip's end or start, so a new
        /// address for them is shown. A trip with no tracks is ignored. A missing coordinate counts
        /// as 0, so it matches only an update at (0, 0).
        /// </summary>
        private void ReverseGeocodingManager_ReverseGeocodingUpdated(int x, int y, ReverseGeoCodingResult reverseGeoCodingResult)
        {
            // Check to see if there is TrackGroup
            var trackGroup = TrackGroup;
            if (trackGroup == null || trackGroup.TrackCount == 0)
                return;

            // Check if the coordinates are equal to the trip's end or start
            if ((trackGroup.XTo ?? 0) == x && (trackGroup.YTo ?? 0) == y)
            {
                Refresh();
            }
            else if ((trackGroup.XFrom ?? 0) == x && (trackGroup.YFrom ?? 0) == y)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Only raises OnStopTracking with the current trip id; stopping is left to whoever
        /// subscribed, and nothing happens without a subscriber.
        /// </summary>
        private void StopTracking()
        {
            OnStopTrackingHandler handler = OnStopTracking;
            if (handler != null)
                handler(TrackGroup.TrackGroupId);
        }

        #endregion
        #region Menu
        /// <summary>
        /// Called only for in-progress trips, because only they call SetHasOptionsMenu(true); the
        /// stop item's icon is drawn in red from a glyph font.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater menuInflater)
        {
            menuInflater.Inflate(Resource.Menu.trip_detail_menu, menu);
            menu.FindItem(Resource.Id.menu_item_stop).SetIcon(ClientUtil.GetIconFromFont("\uE176"/*stop*/, FontType.Glyph, 44, 3, Resources.GetColor(Resource.Color.Red)));

            base.OnCreateOptionsMenu(menu, menuInflater);
        }

        /// <summary>
        /// Returns true for the stop item to mark the selection handled; every other item goes to
        /// the base class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_item_stop:
                    StopTracking();
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
        #endregion
    }
}
