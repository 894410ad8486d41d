/*
 * Shows the fuel-up expenses of one vehicle over a chosen time period as a list with a summary
 * header, a consumption-over-time chart and a Load More footer, and exports the same selection as
 * CSV. The vehicle and period selectors, OnResume and the Load More button all route into
 * LoadExpenses, which fetches from BriverenRepositoryService into expenseCollection, binds or
 * notifies the adapter, then calls RefreshStats and RefreshChart. The static repository events are
 * handled by the one hooked instance, which patches expenseCollection in place through AddToList
 * and RemoveFromList and then recomputes the stats. Setting expenseCollection to null is the
 * signal that the next load rebuilds the adapter and chart from scratch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Android.Support.V4.View;
using Android.Graphics;
using Briveren.Client.Data.General;
using Briveren.Data.General;
using Briveren.Client.Droid.Services;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Client.Data.Model;
using Briveren.Client.Localization;
using Briveren.Client.Droid.UserControls;
using Org.Achartengine;
using Org.Achartengine.Model;
using Org.Achartengine.Renderer;
using Java.Util;
using Android.Content;
using Briveren.Client.Droid.Model;
using Android.Net;
using System.Threading.Tasks;
using Briveren.Client.Services;
using Briveren.Client.Data.Settings;
using Briveren.Web;

namespace Briveren.Client.Droid.Fragments
{
	public class FuelUpsFragment : BriverenFragmentBase
	{	
		/// <summary>
		/// Page size for the All period; a page that comes back with exactly this many rows keeps
		/// Load More visible, since more rows may follow.
		/// </summary>
		private const int loadQuantity = 50;
		/// <summary>
		/// The chart objects are rebuilt together on each reset load and released by DisposeChart;
		/// timeSeries is also appended to in place on non-reset loads.
		/// </summary>
		private GraphicalView chart;
		private TimeSeries timeSeries;
		private XYMultipleSeriesDataset dataset;
		private XYMultipleSeriesRenderer mRenderer;
		private XYSeriesRenderer xyRenderer;

		/// <summary>
		/// Backs the adapter and is indexed by list position minus one; null means nothing is
		/// loaded yet and forces a full rebuild on the next LoadExpenses.
		/// </summary>
		private List<ExpenseViewModel> expenseCollection;
		/// <summary>
		/// Query window for bounded periods; for the All period toSutc instead holds the
		/// SpentOnSutc of the last row of the previous page, with 0 meaning no page has been loaded
		/// yet.
		/// </summary>
		private int fromSutc;
		private int toSutc;
		private int assetId;
		private TimePeriod timePeriod;
		private ListView expensesListView;
		private FuelUpListAdapter fuelUpListAdapter;
		private bool isTimePeriodChangeInitialRun = true;
		
		private VehicleSelectorSimpleControl vehicleSelectorControl;
		private TimePeriodSelectionControl timePeriodSelectionControl;
		private TextView totalAverageConsumptionTextView;
		private TextView totalAverageConsumptionUnitTextView;
		private Button loadMoreButton;
		private TextView totalPaidTextView;
		private TextView totalAmountTextView;
		private TextView fuelUpCountTextView;
		private LinearLayout chartPlaceholder;
		private Button showMoreStatsButton;

		/// <summary>
		/// The fragment currently subscribed to the static repository events; HookEvents swaps it
		/// under eventHookLock, so a new instance takes the events over from an older one.
		/// </summary>
		internal static FuelUpsFragment HookedInstance { get; set; }

		public delegate void OnFuelUpDetailNavigationHandler(Guid expenseId);
		/// <summary>
		/// Static, so a subscriber receives taps from whichever instance is showing; the handler
		/// gets the Id of the tapped view model.
		/// </summary>
		public static event OnFuelUpDetailNavigationHandler OnFuelUpDetailNavigation;
		private static object eventHookLock = new object();
		
		public override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			// Subscribes once per fragment instance; UnhookEvents in OnDestroy balances it.
			HookEvents();
			// Needed for OnCreateOptionsMenu to be called, which adds the CSV export action.
			SetHasOptionsMenu(true);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View fragmentView = inflater.Inflate(Resource.Layout.FuelUps, container, false);

			this.expensesListView = fragmentView.FindViewById<ListView>(Resource.Id.fuelUpListView);

			this.vehicleSelectorControl = fragmentView.FindViewById<VehicleSelectorSimpleControl>(Resource.Id.vehicleSelectorControl);
			this.vehicleSelectorControl.Init(null, false);
			this.timePeriodSelectionControl = fragmentView.FindViewById<TimePeriodSelectionControl>(Resource.Id.timePeriodSelectionControl);

			this.vehicleSelectorControl.SelectedVehicleChanged += vehicleSelectorSimpleControl_SelectedVehicleChanged;
			this.timePeriodSelectionControl.SelectedTimePeriodChanged += timePeriodSelectionControl_SelectedTimePeriodChanged;

			// The footer button is created in code and added as the list footer, so it scrolls in
			// after the last fuel-up; LoadExpenses toggles its visibility.
			this.loadMoreButton = new Button(this.Activity);
			this.loadMoreButton.Text = GetString(Resource.String.LoadMore);
			this.loadMoreButton.Click += loadMoreButton_Click;
			expensesListView.AddFooterView(this.loadMoreButton);

			this.expensesListView.ItemClick += fuelUpListView_ItemClick;

			//Create Header
			View expenseHeader = inflater.Inflate(Resource.Layout.FuelUpsOverview, this.expensesListView, false);
			// The overview layout is inflated against the list view for its layout params and
			// becomes the list's header row.
			this.totalAverageConsumptionTextView = expenseHeader.FindViewById<TextView>(Resource.Id.totalAverageConsumptionTextView);
			this.totalAverageConsumptionUnitTextView = expenseHeader.FindViewById<TextView>(Resource.Id.totalAverageConsumptionUnitTextView);

			// The stats button text is drawn with a font loaded from the app assets.
			Typeface font = Typeface.CreateFromAsset(this.Activity.Assets, "fonts/glyphicons.otf");
			this.showMoreStatsButton = expenseHeader.FindViewById<Button>(Resource.Id.showMoreStatsButton);
			this.showMoreStatsButton.Typeface = font;
						
			this.totalAmountTextView = expenseHeader.FindViewById<TextView>(Resource.Id.totalAmountTextView);
			this.totalPaidTextView = expenseHeader.FindViewById<TextView>(Resource.Id.totalPaidTextView);
			this.fuelUpCountTextView = expenseHeader.FindViewById<TextView>(Resource.Id.fuelUpCountTextView);
			this.chartPlaceholder = expenseHeader.FindViewById<LinearLayout>(Resource.Id.chartPlaceholder);

			// Toggles only the chart; RefreshStats can later force it visible or gone depending on
			// whether an average consumption exists.
			this.showMoreStatsButton.Click += (object o, EventArgs e) => {
				if(this.chartPlaceholder.Visibility == ViewStates.Visible)
				{
					this.chartPlaceholder.Visibility = ViewStates.Gone;
				}
				else
				{
					this.chartPlaceholder.Visibility = ViewStates.Visible;
				}
			};

			// Added with isSelectable false so tapping the summary does not raise ItemClick; it
			// still takes list position 0, which is why item clicks subtract one.
			expensesListView.AddHeaderView(expenseHeader, null, false);

			// Starts on Today for the current vehicle; expenseCollection is nulled so the
			// LoadExpenses in OnResume rebuilds the adapter and chart.
			this.timePeriod = TimePeriod.Today;
			this.expenseCollection = null;
			this.assetId = this.vehicleSelectorControl.SelectedVehicleId.Value;
			this.timePeriod.GetTimePeriodValues(out this.fromSutc, out this.toSutc);

			
			return fragmentView;
		}

		void timePeriodSelectionControl_SelectedTimePeriodChanged(TimePeriod timePeriod)
		{
			if (!this.isTimePeriodChangeInitialRun)
			{
				isTimePeriodChangeInitialRun = false;
				return;
			}

			// Reset first so the following LoadExpenses takes the rebuild path instead of merging
			// rows from the old period.
			ResetLoadedList();

			this.timePeriod = this.timePeriodSelectionControl.SelectedTimePeriod;
			this.timePeriod.GetTimePeriodValues(out this.fromSutc, out this.toSutc);

			LoadExpenses();
		}

		void vehicleSelectorSimpleControl_SelectedVehicleChanged(int? vehicleId)
		{
			// A vehicle change rebuilds the list for the new vehicle using the period shown in the
			// selector; a null id keeps the previous assetId.
			ResetLoadedList();
			this.timePeriod = this.timePeriodSelectionControl.SelectedTimePeriod;
			this.timePeriod.GetTimePeriodValues(out this.fromSutc, out this.toSutc);

			if (vehicleId.HasValue)
			{
				this.assetId = vehicleId.Value;
			}
			
			LoadExpenses();
		}

		/// <summary>
		/// Besides nulling the collection, sets the window to its empty form; for the All period
		/// toSutc 0 then makes LoadExpenses start from the first page. The callers here overwrite
		/// both bounds right after.
		/// </summary>
		private void ResetLoadedList()
		{
			this.expenseCollection = null;
			this.fromSutc = int.MaxValue;
			this.toSutc = 0;
		}

		void loadMoreButton_Click(object sender, EventArgs e)
		{
			// Fetches the next page; because expenseCollection is kept, LoadExpenses appends to
			// the list instead of rebuilding it.
			LoadExpenses();
		}

		void fuelUpListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			if (OnFuelUpDetailNavigation != null)
			{
				// Position 0 is the header view, so position 1 maps to expenseCollection[0]; the
				// footer button handles its own clicks.
				OnFuelUpDetailNavigation(this.expenseCollection[e.Position-1].Id);
			}
		}	

		public override void OnResume()
		{
			base.OnResume();

			// Reloads on each resume; after the first load the collection is kept, so rows are
			// merged and duplicates skipped rather than replaced.
			LoadExpenses();
		}

		public override void OnDestroy()
		{
			// Drops this instance's repository subscriptions so the static events stop calling
			// into a destroyed fragment.
			UnhookEvents();		
			
			base.OnDestroy();
		}

		/// <summary>
		/// Loads one batch of fuel-ups for the current vehicle and window into expenseCollection,
		/// then refreshes the header stats and the chart. For the All period it pages by
		/// loadQuantity rows, continuing from the SpentOnSutc of the previous page's last row; for
		/// other periods it loads the whole window at once with no row limit.
		/// </summary>
		private void LoadExpenses()
		{
			// When the collection is null, rows are added without a duplicate check and a new
			// adapter is bound; otherwise each row is checked against the list and the existing
			// adapter is notified.
			bool resetView = false;

			if (expenseCollection == null)
			{
				expenseCollection = new List<ExpenseViewModel>();
				resetView = true;
			}

			var settings = AppEnvironmentService.Instance.GetAppSettings();
			
			var distanceUnit = Measurement.GetDistanceUnit(settings.RegionalSettings.MeasurementUnit, UnitLevel.Distance);
			var volumeUnit = Measurement.GetFuelVolumeUnit(settings.RegionalSettings.FuelingUnit);
						
			Session session = AppEnvironmentService.Instance.CurrentSession;
			// Without a session there is no account to query, so nothing is loaded.
			if (session == null)
			{
				return;
			}

			List<Expense> loadedExpenses;
			if (timePeriod == TimePeriod.All)
			{
				// First page: passes int.MaxValue as fromSutc, the largest value the type can
				// hold.
				if (toSutc == 0)
				{
					loadedExpenses = BriverenRepositoryService.GetExpenses(session.AccountId, loadQuantity, ExpenseType.Fueling, assetId, fromSutc: int.MaxValue).ToList();
				}
				else
				{
					// Next page: continues from the time of the last row of the previous page. A
					// row sharing that exact time can come back again, and the duplicate check
					// below drops it.
					loadedExpenses = BriverenRepositoryService.GetExpenses(session.AccountId, loadQuantity, ExpenseType.Fueling, assetId, fromSutc: toSutc).ToList();
				}
			}
			else
			{
				loadedExpenses = BriverenRepositoryService.GetExpenses(session.AccountId, null, ExpenseType.Fueling, assetId, this.fromSutc, this.toSutc).ToList();
			}

			foreach (var expense in loadedExpenses)
			{
				if (resetView)
				{
					this.expenseCollection.Add(new ExpenseViewModel(this.Activity, expense));
				}
				else
				{
					if (!ListContainsExpense(expense.ExpenseId))
					{
						expenseCollection.Add(new ExpenseViewModel(this.Activity, expense));
					}	
				}
			}

			if (resetView)
			{
				this.fuelUpListAdapter = new FuelUpListAdapter(this.Activity, this.expenseCollection);
				this.expensesListView.Adapter = this.fuelUpListAdapter;
			}
			else
			{
				this.fuelUpListAdapter.NotifyDataSetChanged();
			}
			
			if (this.timePeriod == TimePeriod.All && loadedExpenses != null && loadedExpenses.Any())
			{
				// Stores the paging cursor. Example: a page whose last row has SpentOnSutc 1000
				// makes the next Load More request fromSutc 1000.
				this.toSutc = loadedExpenses.Select(e => e.SpentOnSutc).LastOrDefault();
			}

			// Example: 50 rows loaded for All shows the button, while 37 rows hides it because the
			// repository ran out; bounded periods never page.
			if (this.timePeriod != TimePeriod.All || loadedExpenses.Count < loadQuantity)
			{
				this.loadMoreButton.Visibility = ViewStates.Gone;
			}
			else
			{
				this.loadMoreButton.Visibility = ViewStates.Visible;
			}

			// The stats use the whole collection; the chart gets only this batch, which on a
			// non-reset load is appended to the existing series.
			RefreshStats();
			RefreshChart(resetView, loadedExpenses);
		}

		/// <summary>
		/// Releases the Java-side chart objects; the references stay set, so RefreshChart recreates
		/// all of them on its reset path before they are used again.
		/// </summary>
		private void DisposeChart()
		{
			if (timeSeries != null)
			{
				this.timeSeries.Dispose();
			}

			if (dataset != null)
			{
				this.dataset.Dispose();
			}

			if (mRenderer != null)
			{
				this.mRenderer.Dispose();
			}

			if (xyRenderer != null)
			{
				this.xyRenderer.Dispose();
			}

			if (this.chart != null)
			{
				this.chart.Dispose();
			}
		}

		/// <summary>
		/// With reset, removes the old chart view, disposes the chart objects and builds a new time
		/// chart from expenses; without reset, adds the points of expenses to the existing series.
		/// When expenses is omitted, the whole collection is used. Only expenses with a consumption
		/// value become points.
		/// </summary>
		private void RefreshChart(bool reset, List<Expense> expenses = null)
		{
			if (reset)
			{
				if (this.chart != null)
				{
					// Removed from its parent before disposal so the layout no longer holds the
					// view.
					this.chartPlaceholder.RemoveView(this.chart);	
				}
				
				DisposeChart();
			}

			if (expenseCollection == null)
			{
				return;	
			}

			if (expenses == null)
			{
				expenses = expenseCollection.Select(e => e.Expense).ToList();
			}

			if (reset)
			{
				// Sizes below are multiplied by the scaled density so that lines, labels and
				// margins follow screen density and font size.
				float scale = this.Activity.Resources.DisplayMetrics.ScaledDensity;

				this.timeSeries = new TimeSeries(string.Empty);

				// Tracks the time span of the plotted points, which decides the axis label format
				// further down.
				int lowestSpentOnSutc = Int32.MaxValue;
				int highestSpentOnSutc = 0;
				foreach (var expense in expenses)
				{
					if (expense.Consuption.HasValue)
					{
						if (expense.SpentOnSutc < lowestSpentOnSutc)
						{
							lowestSpentOnSutc = expense.SpentOnSutc;
						}

						if (expense.SpentOnSutc > highestSpentOnSutc)
						{
							highestSpentOnSutc = expense.SpentOnSutc;
						}

						this.timeSeries.Add(expense.SpentOnUtc.ToLocalTime().ToJavaUtilDate(), expense.Consuption.Value);
					}
				}

				// The Y axis top rounds the highest consumption up to a multiple of 10: 7.3 gives
				// 10, 23 gives 30, exactly 20 stays 20, and no values at all gives 0.
				var maxConsumption = expenseCollection.Where(e => e.Consumption.HasValue).Select(e => e.Consumption).Max();
				maxConsumption = Math.Ceiling((maxConsumption ?? 0d)/10)*10;

				dataset = new XYMultipleSeriesDataset();
				dataset.AddSeries(this.timeSeries);

				xyRenderer = new XYSeriesRenderer();
                xyRenderer.Color = (int)this.Activity.Resources.GetColor(Resource.Color.blue);
				xyRenderer.DisplayBoundingPoints = true;
				xyRenderer.FillPoints = true;	
				xyRenderer.DisplayChartValues = false;
				xyRenderer.LineWidth = (2 * scale);
				xyRenderer.FillPoints = false;
				
				mRenderer = new XYMultipleSeriesRenderer();
				mRenderer.Antialiasing = true;
				mRenderer.LabelsTextSize = (10 * scale);
				mRenderer.ChartTitleTextSize = (10 * scale);
				mRenderer.SetYAxisMin(0, 0);
				mRenderer.SetYAxisMax(maxConsumption.Value, 0);
				mRenderer.SetShowGrid(true);
				// AChartEngine takes margins as top, left, bottom, right: no top margin, 21 scaled
				// on both sides and 15 scaled at the bottom.
				mRenderer.SetMargins(new int[] {0, (int)(21 * scale), (int)(15 * scale), (int)(21 * scale)});
				mRenderer.ClickEnabled = false;
				mRenderer.ZoomButtonsVisible = false;
				mRenderer.ShowLegend = false;
				mRenderer.PanEnabled = false;
				mRenderer.ApplyBackgroundColor = true;
				mRenderer.SetZoomEnabled(false, false);
				mRenderer.SetYLabelsAlign(Paint.Align.Right);
				mRenderer.YLabelsPadding = (int)(3 * scale);
				mRenderer.InScroll = true;

				// Light Holo themes get a white chart with dark gray axes; any other theme gets
				// the reverse.
				var theme = ((PrinerenApplication)Android.App.Application.Context).AppTheme;
				if (theme == AndroidTheme.HoloLight || theme == AndroidTheme.HoloLightDarkActionBar)
				{
					mRenderer.AxesColor = (int)this.Resources.GetColor(Resource.Color.darkgray);
					mRenderer.BackgroundColor = (int)this.Resources.GetColor(Resource.Color.white);
					mRenderer.MarginsColor = (int)this.Resources.GetColor(Resource.Color.white);
				}
				else
				{
					mRenderer.AxesColor = (int)this.Resources.GetColor(Resource.Color.white);
					mRenderer.BackgroundColor = (int)this.Resources.GetColor(Resource.Color.darkgray);
					mRenderer.MarginsColor = (int)this.Resources.GetColor(Resource.Color.darkgray);
				}
				
				mRenderer.AddSeriesRenderer(xyRenderer);	

				// The system date format is used only when at least one point is plotted, the
				// points span more than 2*24*60*60 = 172800 SpentOnSutc units, and the period is
				// not All; otherwise the format stays null.
				string timeFormat = null;
				if(lowestSpentOnSutc != Int32.MaxValue && highestSpentOnSutc != 0 && (highestSpentOnSutc - lowestSpentOnSutc) > (2*24*60*60) && timePeriod != TimePeriod.All)
				{
					timeFormat = Settings.System.GetString(this.Activity.ContentResolver, Settings.System.DateFormat);	
				}

				this.chart = ChartFactory.GetTimeChartView(this.Activity, dataset, mRenderer, timeFormat);
				this.chartPlaceholder.AddView(chart);
			}
			else
			{
				// Non-reset path: the series and renderers from the last reset are reused, so only
				// the new points are added.
				foreach (var expense in expenses)
				{
					if (expense.Consuption.HasValue)
					{
						this.timeSeries.Add(expense.SpentOnUtc.ToLocalTime().ToJavaUtilDate(), expense.Consuption.Value);
					}	
				}
			}
		}

		private bool ListContainsExpense(Guid expenseId)
		{
			// A linear scan of the collection, matching on the wrapped Expense's id.
			return (expenseCollection.Where(e=>e.Expense.ExpenseId == expenseId).Any());
		}

		/// <summary>
		/// Makes this instance the receiver of the repository's static expense events. A previously
		/// hooked instance is unhooked first, so an older fragment stops patching its list; the
		/// lock keeps concurrent HookEvents and UnhookEvents calls from interleaving.
		/// </summary>
		public void HookEvents()
		{
			lock (eventHookLock)
			{
				if (HookedInstance != null)
				{
					HookedInstance.UnhookEvents();
					HookedInstance = null;
				}
				
				HookedInstance = this;
				BriverenRepositoryService.OnExpenseAdded += BriverenRepositoryService_OnExpenseAdded;
				BriverenRepositoryService.OnExpenseAssetUpdated += BriverenRepositoryService_OnExpenseAssetUpdated;
				BriverenRepositoryService.OnExpenseMovedToTrash += BriverenRepositoryService_OnExpenseMovedToTrash;
				BriverenRepositoryService.OnExpenseSpentByUpdated += BriverenRepositoryService_OnExpenseSpentByUpdated;
				BriverenRepositoryService.OnExpenseSpentOnUpdated += BriverenRepositoryService_OnExpenseSpentOnUpdated;
				BriverenRepositoryService.OnFuelUpConsumptionUpdated += BriverenRepositoryService_OnFuelUpConsumptionUpdated;
			}
		}
		
		/// <summary>
		/// Uses the same handler method groups as HookEvents, so each removal matches the earlier
		/// addition.
		/// </summary>
		public void UnhookEvents()
		{
			lock (eventHookLock)
			{
				BriverenRepositoryService.OnExpenseAdded -= BriverenRepositoryService_OnExpenseAdded;
				BriverenRepositoryService.OnExpenseAssetUpdated -= BriverenRepositoryService_OnExpenseAssetUpdated;
				BriverenRepositoryService.OnExpenseMovedToTrash -= BriverenRepositoryService_OnExpenseMovedToTrash;
				BriverenRepositoryService.OnExpenseSpentByUpdated -= BriverenRepositoryService_OnExpenseSpentByUpdated;
				BriverenRepositoryService.OnExpenseSpentOnUpdated -= BriverenRepositoryService_OnExpenseSpentOnUpdated;
				BriverenRepositoryService.OnFuelUpConsumptionUpdated -= BriverenRepositoryService_OnFuelUpConsumptionUpdated;
			}
		}

		/// <summary>
		/// Recomputes the header from the whole expenseCollection on the UI thread, so the
		/// repository event handlers can call it from any thread; it does nothing when the fragment
		/// has no activity.
		/// </summary>
		private void RefreshStats()
		{
			var settings = AppEnvironmentService.Instance.GetAppSettings();
			var activity = this.Activity;
			if (activity != null)
			{
				this.Activity.RunOnUiThread(()=>
					{
						// LINQ Sum over nullable values skips nulls and returns 0 rather than null
						// for an empty list, so the zero checks below cover both an empty list and
						// missing data.
						double? totalLitersSinceLastFullTank = expenseCollection.Sum(s => s.LitersSinceLastFullTank) * 100000d;
						int? totalDistanceSinceLastFullTank = expenseCollection.Sum(s => s.DistanceSinceLastFullTank);
						double? totalAverageConsumption = null;
						if (totalLitersSinceLastFullTank != 0d && totalDistanceSinceLastFullTank != 0)
						{
							totalAverageConsumption = totalLitersSinceLastFullTank / totalDistanceSinceLastFullTank;
						}
												
						// Guards against infinite or NaN results before formatting. With no
						// average, the chart is hidden and the stats button disabled, since there
						// is nothing to plot.
						if (totalAverageConsumption.HasValue && !Double.IsInfinity(totalAverageConsumption.Value) && !Double.IsNaN(totalAverageConsumption.Value))
						{
							this.totalAverageConsumptionTextView.Text = totalAverageConsumption.Value.ToLocalConsumption().ToString("F1");
							this.chartPlaceholder.Visibility = ViewStates.Visible;
							this.showMoreStatsButton.Enabled = true;
						} 
						else
						{
							this.totalAverageConsumptionTextView.Text = GetString(Resource.String.FuelUps_TotalAverageConsumptionEmptyUnit);
							this.chartPlaceholder.Visibility = ViewStates.Gone;
							this.showMoreStatsButton.Enabled = false;
						}


						this.totalAverageConsumptionUnitTextView.Text = string.Format("{0} {1}", GetString(Resource.String.FuelUps_TotalAverageConsumptionText), settings.RegionalSettings.FuelingUnit.GetText());

						double totalUnitCount = 0;
						long totalCostBm = 0;
						foreach (var expense in this.expenseCollection)
						{
							totalUnitCount += expense.Expense.UnitCount;
							totalCostBm += expense.Expense.TotalCostBm;
						}

						var volumeUnit = Measurement.GetFuelVolumeUnit(settings.RegionalSettings.FuelingUnit);

						var count = i18n.FuelUps_TotalFuelUpsPlural.Pluralize(expenseCollection.Count, null);
						this.fuelUpCountTextView.Text = count;

						var totalAmount = totalUnitCount.ToLocalFuelVolume().FuelVolumeFormat(volumeUnit);
						this.totalAmountTextView.Text = string.Format("{0} {1}", totalAmount, volumeUnit.GetText());

						var formattedMoney = totalCostBm.ToDoubleMoney().FormatMoney(settings.CompanySettings.CurrencySettings.MoneyNumberFormat, settings.CompanySettings.CurrencySettings.CurrencyFormat, settings.CompanySettings.CurrencySettings.CurrencySymbol, true);
						this.totalPaidTextView.Text = string.Format("{0}", formattedMoney);
					});
			}
		}

		/// <summary>
		/// Replaces the stored Expense with a fresh repository copy so the row shows the new
		/// consumption; the fetch and the adapter notification run on the UI thread. RefreshStats
		/// runs even when the expense is not listed, and it is queued after the update, so it sees
		/// the new values.
		/// </summary>
		private void BriverenRepositoryService_OnFuelUpConsumptionUpdated(Guid expenseId, int assetId)
		{
			if (ListContainsExpense(expenseId))
			{
				var activity = this.Activity;
				var expenseModel = expenseCollection.Where(e => e.Expense.ExpenseId == expenseId).FirstOrDefault();
				if (activity != null && expenseModel != null)
				{
					activity.RunOnUiThread(() =>
						{
							var updatedExpense = BriverenRepositoryService.GetExpense(expenseId, false);
							expenseModel.Expense = updatedExpense;
							this.fuelUpListAdapter.NotifyDataSetChanged();
						});
				}
			}

			this.RefreshStats();
		}

		/// <summary>
		/// A new spent-on time changes where the row sorts, so the row is removed and then re-added
		/// through AddToList, which places it by time. Both steps queue on the UI thread in that
		/// order, and AddToList checks the list only when its action runs, after the removal.
		/// </summary>
		void BriverenRepositoryService_OnExpenseSpentOnUpdated(Guid expenseId)
		{
			if (ListContainsExpense(expenseId))
			{
				RemoveFromList(expenseId);
			}
			
			var expense = BriverenRepositoryService.GetExpense(expenseId, false);		
			if (this.assetId == expense.AssetId && (this.timePeriod == TimePeriod.All || (this.timePeriod != TimePeriod.All && this.fromSutc >= expense.SpentOnSutc && this.toSutc <= expense.SpentOnSutc)))
			{
				AddToList(expense);
			}
			
			this.RefreshStats();
		}

		/// <summary>
		/// A fuel-up reassigned to another account leaves the list; one assigned to the current
		/// account is added if it is missing and matches the vehicle and period.
		/// </summary>
		void BriverenRepositoryService_OnExpenseSpentByUpdated(Guid expenseId)
		{
			var session = AppEnvironmentService.Instance.CurrentSession;
			if (session == null)
			{
				return;				
			}

			var expense = BriverenRepositoryService.GetExpense(expenseId, false);		
			if (expense.SpentByAccountId != session.AccountId)
			{
				if (ListContainsExpense(expenseId))
				{
					RemoveFromList(expenseId);
				}
			}
			else
			{
				if (ListContainsExpense(expenseId))
				{
					return;
				}

				if (this.assetId == expense.AssetId && (this.timePeriod == TimePeriod.All || (this.timePeriod != TimePeriod.All && this.fromSutc >= expense.SpentOnSutc && this.toSutc <= expense.SpentOnSutc)))
				{
					AddToList(expense);
				}
			}

			this.RefreshStats();
		}

		void BriverenRepositoryService_OnExpenseMovedToTrash (Guid expenseId)
		{
			// Only listed rows need removal; the stats are refreshed either way.
			if (ListContainsExpense(expenseId))
			{
				this.RemoveFromList(expenseId);
			}

			this.RefreshStats();
		}

		void BriverenRepositoryService_OnExpenseAssetUpdated (Guid expenseId)
		{
			// A fuel-up moved to another vehicle leaves the list; one moved to this vehicle is
			// added if it is missing and matches the period.
			var expense = BriverenRepositoryService.GetExpense(expenseId, false);
			if (expense.AssetId != this.assetId)
			{
				if (ListContainsExpense(expenseId))
				{
					RemoveFromList(expenseId);
				}
			}
			else
			{
				if (ListContainsExpense(expenseId))
				{
					return;
				}

				if (this.assetId == expense.AssetId && (this.timePeriod == TimePeriod.All || (this.timePeriod != TimePeriod.All && this.fromSutc >= expense.SpentOnSutc && this.toSutc <= expense.SpentOnSutc)))
				{
					AddToList(expense);
				}
			}

			this.RefreshStats();		
		}

		/// <summary>
		/// Receives the new Expense directly, so no repository fetch is needed; an expense already
		/// listed is ignored.
		/// </summary>
		void BriverenRepositoryService_OnExpenseAdded(Expense expense)
		{
			if (ListContainsExpense(expense.ExpenseId))
			{
				return;
			}

			if (this.assetId == expense.AssetId && (this.timePeriod == TimePeriod.All || (this.timePeriod != TimePeriod.All && this.fromSutc >= expense.SpentOnSutc && this.toSutc <= expense.SpentOnSutc)))
			{
				AddToList(expense);
			}
			
			this.RefreshStats();
		}

		/// <summary>
		/// Looks up the view model on the calling thread but removes it on the UI thread, where the
		/// adapter reads the collection; nothing happens without an activity.
		/// </summary>
		private void RemoveFromList(Guid expenseId)
		{
			var activity = this.Activity;
			var expenseModel = expenseCollection.Where(e => e.Expense.ExpenseId == expenseId).FirstOrDefault();
			if (activity != null && expenseModel != null)
			{
				activity.RunOnUiThread(() =>
					{
						this.expenseCollection.Remove(expenseModel);
						this.fuelUpListAdapter.NotifyDataSetChanged();
					});
			}
		}

		/// <summary>
		/// Inserts the fuel-up by SpentOnSutc and keeps the list ordered newest first. Example with
		/// times [300, 200, 100]: 250 finds 300 as the earliest row at or after it and goes right
		/// after it, giving [300, 250, 200, 100]; 400 has no later row, so it goes before 300, the
		/// latest earlier row, at index 0; in an empty list it is appended.
		/// </summary>
		private void AddToList(Expense expense)
		{
			var activity = this.Activity;
			// The expense events report every type, and this list shows only fuel-ups.
			if (activity != null && expense.ExpenseType == ExpenseType.Fueling)
			{
				this.Activity.RunOnUiThread(()=>
					{
						// Checked again inside the queued action because another queued AddToList
						// or a load may have added it in between.
						if (ListContainsExpense(expense.ExpenseId))
						{
							return;
						}

						var existingExpenseAfter = this.expenseCollection.Where(e => e.Expense.SpentOnSutc >= expense.SpentOnSutc).OrderBy(e => e.Expense.SpentOnSutc).FirstOrDefault();
						if (existingExpenseAfter != null)
						{
							this.expenseCollection.Insert(this.expenseCollection.IndexOf(existingExpenseAfter) + 1, new ExpenseViewModel(activity, expense));
						}
						else
						{
							var existingExpenseBefore = this.expenseCollection.Where(e => e.Expense.SpentOnSutc <= expense.SpentOnSutc).OrderByDescending(e => e.Expense.SpentOnSutc).FirstOrDefault();
							if (existingExpenseBefore != null)
							{
								this.expenseCollection.Insert(this.expenseCollection.IndexOf(existingExpenseBefore), new ExpenseViewModel(activity, expense));
							}
							else
							{
								this.expenseCollection.Add(new ExpenseViewModel(activity, expense));	
							}
						}
						
						this.fuelUpListAdapter.NotifyDataSetChanged();
					});
			}
		}
		
		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater menuInflater)
		{
			// Adds the CSV export action handled in OnOptionsItemSelected.
			menuInflater.Inflate(Resource.Menu.FuelUpsMenu, menu);

			base.OnCreateOptionsMenu(menu, menuInflater);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Returns true so the export item counts as handled; other items go to the base class.
			var itemId = item.ItemId;
			if (itemId == Resource.Id.action_fuelUps_exportAsCsv)
			{
				ExportAsCsv();
				return true;
   			}
			
			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// Writes the current vehicle's fuel-ups in the current window to a CSV file on external
		/// storage in a background task, then offers the file through a share chooser. Settings and
		/// the account id are read before the task starts; assetId, fromSutc and toSutc are read
		/// when the task runs.
		/// </summary>
		private void ExportAsCsv()
		{
			var units = AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.MeasurementUnit;
			var moneyNumberFormat = AppEnvironmentService.Instance.GetAppSettings().CompanySettings.CurrencySettings.MoneyNumberFormat;
			var currencyFormat = AppEnvironmentService.Instance.GetAppSettings().CompanySettings.CurrencySettings.CurrencyFormat;
			var currencySymbol = AppEnvironmentService.Instance.GetAppSettings().CompanySettings.CurrencySettings.CurrencySymbol;
									
			Session session = AppEnvironmentService.Instance.CurrentSession;
			if (session == null)
			{
				return;
			}
			var accountId = session.AccountId;
			
			// The task is created unstarted so both continuations are attached before task.Start
			// at the end.
			Task<string> task = new Task<string>(() => 
				{
					if (Android.OS.Environment.ExternalStorageState != Android.OS.Environment.MediaMounted)
					{
						// Thrown as NotSupportedException so the faulted continuation can choose
						// the storage message.
						throw new NotSupportedException(this.GetString(Resource.String.ExportToCsv_ExternalStorageNotAvailable));
					}

					string directoryPath = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Prineren");
					if (!Directory.Exists(directoryPath))
					{
						Directory.CreateDirectory(directoryPath);
					}

					// Each export overwrites the same file, since FileMode.Create truncates an
					// existing one.
					string filePathStr = System.IO.Path.Combine(directoryPath, "expenses.csv");

					using(var fStream = new FileInfo(filePathStr).Open(FileMode.Create, FileAccess.Write))
					{
						BriverenRepositoryService.ExportExpensesToCsv(
							fStream, 
							units,
							moneyNumberFormat,
							currencyFormat,
							currencySymbol,
							accountId, 
							ExpenseType.Fueling, 
							this.assetId, 
							this.fromSutc, 
							this.toSutc);

						fStream.Close();
					}

					return filePathStr;
				});

			// Runs only on failure; the task's AggregateException is unwrapped to its first inner
			// exception to choose between the storage message and the general save message.
			task.ContinueWith((t) =>
				{
					var ex = t.Exception.InnerException;
					var activity = this.Activity;
					if (ex is NotSupportedException && activity != null)
					{
						activity.RunOnUiThread(()=>
							{
								Toast.MakeText(activity, GetString(Resource.String.ExportToCsv_ExternalStorageNotAvailable), ToastLength.Short).Show();
							});										
					}
					else
					{
						activity.RunOnUiThread(()=>
							{
								Toast.MakeText(activity, GetString(Resource.String.ExportToCsv_ErrorWhileSaving), ToastLength.Short).Show();
							});	
					}
				}, TaskContinuationOptions.OnlyOnFaulted);

			// Runs after success; t.Result is the file path, sent as a file URI with a text/csv
			// type through a share chooser, followed by a toast naming the path.
			task.ContinueWith((t) =>
				{
					var activity = this.Activity;
					Intent sendIntent = new Intent(Intent.ActionSend);
					sendIntent.SetType("text/csv");
					Android.Net.Uri uri = Android.Net.Uri.Parse(string.Format("file://{0}", t.Result));
					sendIntent.PutExtra(Intent.ExtraStream, uri);
					StartActivity(Intent.CreateChooser(sendIntent, GetString(Resource.String.ExportToCsv_ShareDialogHeader)));

					if (activity != null)
					{
						activity.RunOnUiThread(()=>
							{
								Toast.MakeText(activity, string.Format(GetString(Resource.String.ExportToCsv_CompletedSuccessfully), t.Result), ToastLength.Short).Show();
							});
					}					
				}, TaskContinuationOptions.NotOnFaulted);

			task.Start();
		}

		/// <summary>
		/// Releases the chart's Java objects only on explicit disposal, not during finalization.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposing)
			{
				DisposeChart();
			}

			base.Dispose (disposing);
		}
	}
}
