/*
 * Shows the vehicle-service expenses of one vehicle and time period in a ListView, with a header
 * row giving their count and money total, and can export them to a CSV file. OnCreateView wires up
 * the vehicle and period selectors, and OnResume and each selector change call LoadExpenses. For
 * the all-time period, LoadExpenses fetches pages of loadQuantity items, using toSutc as the
 * paging cursor behind a "More" footer button; any other period is fetched whole. The static
 * repository events are handled by at most one hooked instance, which adds or removes single items
 * on the UI thread and then calls RefreshStats. The list, the adapter, the time bounds and the
 * asset id are shared by all of these paths.
 */
namespace Briveren.Client.Droid.Fragments
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    using Android.App;
    using Android.Content;
    using Android.Net;
    using Android.OS;
    using Android.Views;
    using Android.Widget;

    using Briveren.Client.Data.General;
    using Briveren.Client.Data.Model;
    using Briveren.Client.Droid.Model;
    using Briveren.Client.Droid.Services;
    using Briveren.Client.Droid.UserControls;
    using Briveren.Client.Localization;
    using Briveren.Client.Services.Core;
    using Briveren.Client.Services.Services;
    using Briveren.Data.General;
    using Briveren.Web;

    using BriverenRepositoryService = Briveren.Client.Services.Services.BriverenRepositoryService;

    /// <summary>
    /// Fragment for the Expenses view.
    /// </summary>
    public class VehicleServicesFragment : BriverenFragmentBase
    {
        #region Constants and Fields

        /// <summary>
        /// Page size for all-time loading, and the result count at which the "More" button stays
        /// visible.
        /// </summary>
        private const int loadQuantity = 50;
        /// <summary>
        /// Static, so that one lock orders subscribe and unsubscribe calls across every instance of
        /// this fragment.
        /// </summary>
        private static readonly object eventHookLock = new object();
        /// <summary>
        /// Null means the next LoadExpenses builds a new list and adapter. Otherwise new results
        /// are merged into this list, and each change is followed by NotifyDataSetChanged on the
        /// adapter.
        /// </summary>
        private List<ExpenseViewModel> expenseCollection;
        /// <summary>
        /// Upper time bound. In the range checks of the event handlers an expense must have
        /// SpentOnSutc at or below this value.
        /// </summary>
        private int fromSutc;
        /// <summary>
        /// Lower time bound. In all-time mode it is also the paging cursor: 0 makes the next query
        /// start from int.MaxValue, and after each page it holds the SpentOnSutc of the last
        /// expense loaded.
        /// </summary>
        private int toSutc;
        private int assetId;
        private TimePeriod timePeriod;
        private ListView expensesListView;
        private VehicleServiceListAdapter vehicleServiceListAdapter;
        private VehicleSelectorSimpleControl vehicleSelectorControl;
        private TimePeriodSelectionControl timePeriodSelectionControl;

        private Button loadMoreButton;

        /// <summary>
        /// The expense count text view.
        /// </summary>
        private TextView expenseCountTextView;

        /// <summary>
        /// The expense sum text view.
        /// </summary>
        private TextView expenseSumTextView;

        private bool isTimePeriodChangeInitialRun = true;

        #endregion

        /// <summary>
        /// The one instance whose handlers are currently attached to the repository events;
        /// HookEvents replaces it.
        /// </summary>
        internal static VehicleServicesFragment HookedInstance { get; set; }

        #region Delegates

        /// <summary>
        /// The on vehicle service detail navigation handler.
        /// </summary>
        /// <param name="expenseId">
        /// The expense id.
        /// </param>
        public delegate void OnVehicleServiceDetailNavigationHandler(Guid expenseId);

        #endregion

        #region Public Events

        /// <summary>
        /// The on vehicle service detail navigation.
        /// </summary>
        public static event OnVehicleServiceDetailNavigationHandler OnVehicleServiceDetailNavigation;

        #endregion

        #region Public Methods

        /// <summary>
        /// The on create.
        /// </summary>
        /// <param name="bundle">
        /// The bundle.
        /// </param>
        public override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Subscribing here pairs with UnhookEvents in OnDestroy, so repository changes reach
            // the fragment even while its view is rebuilt.
            HookEvents();

            this.SetHasOptionsMenu(true);
        }

        /// <summary>
        /// The on create view.
        /// </summary>
        /// <param name="inflater">
        /// The inflater.
        /// </param>
        /// <param name="container">
        /// The container.
        /// </param>
        /// <param name="savedInstanceState">
        /// The saved instance state.
        /// </param>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.vehicleServiceFragment, container, false);

            this.expensesListView = view.FindViewById<ListView>(Resource.Id.expenses_list);

            this.vehicleSelectorControl = view.FindViewById<VehicleSelectorSimpleControl>(Resource.Id.vehicle_selector_control);
            this.vehicleSelectorControl.Init();

            this.timePeriodSelectionControl = view.FindViewById<TimePeriodSelectionControl>(Resource.Id.filter_period);

            this.vehicleSelectorControl.SelectedVehicleChanged += this.vehicleSelectorSimpleControl_SelectedVehicleChanged;
            this.timePeriodSelectionControl.SelectedTimePeriodChanged += this.timePeriodSelectionControl_SelectedTimePeriodChanged;

            // The footer and the header are added before any adapter is set, which older Android
            // versions require for ListView header and footer views.
            this.loadMoreButton = new Button(this.Activity);
            this.loadMoreButton.Text = this.GetString(Resource.String.More);
            this.loadMoreButton.Click += this.loadMoreButton_Click;

            this.expensesListView.AddFooterView(this.loadMoreButton);

            this.expensesListView.ItemClick += this.fuelUpListView_ItemClick;

            View footerView = inflater.Inflate(Resource.Layout.expensesListHeaderView, this.expensesListView, false);
            this.expenseCountTextView = footerView.FindViewById<TextView>(Resource.Id.expense_records);
            this.expenseSumTextView = footerView.FindViewById<TextView>(Resource.Id.expenses_money);
            // The header is not selectable and occupies position 0, which is why item clicks
            // subtract one from the position.
            this.expensesListView.AddHeaderView(footerView, null, false);

            this.timePeriod = TimePeriod.ThisMonth;
            this.expenseCollection = null;
            // When no vehicle is selected, assetId keeps its previous value, which is 0 on a new
            // instance.
            if (this.vehicleSelectorControl.SelectedVehicleId != null)
            {
                this.assetId = (int)this.vehicleSelectorControl.SelectedVehicleId;
            }

            // Fills both bounds from the default ThisMonth period before the first load in
            // OnResume.
            this.timePeriod.GetTimePeriodValues(out this.fromSutc, out this.toSutc);

            return view;
        }

        #region Event Handlers

        private void timePeriodSelectionControl_SelectedTimePeriodChanged(TimePeriod timePeriod)
        {
            if (!this.isTimePeriodChangeInitialRun)
            {
                this.isTimePeriodChangeInitialRun = false;
                return;
            }

            // Clearing the list makes LoadExpenses rebuild the list and adapter instead of merging
            // into the old results.
            this.ResetLoadedList();

            this.timePeriod = this.timePeriodSelectionControl.SelectedTimePeriod;
            this.timePeriod.GetTimePeriodValues(out this.fromSutc, out this.toSutc);
            this.LoadExpenses();
        }

        private void vehicleSelectorSimpleControl_SelectedVehicleChanged(int? vehicleId)
        {
            // The period is re-read and its bounds recomputed here as well, because
            // ResetLoadedList overwrote them.
            this.ResetLoadedList();

            this.timePeriod = this.timePeriodSelectionControl.SelectedTimePeriod;
            this.timePeriod.GetTimePeriodValues(out this.fromSutc, out this.toSutc);

            if (vehicleId != null)
            {
                this.assetId = (int)vehicleId;
            }

            this.LoadExpenses();
        }

        /// <summary>
        /// Drops the loaded items and widens the bounds to int.MaxValue and 0. Both callers
        /// immediately overwrite the bounds from the selected period.
        /// </summary>
        private void ResetLoadedList()
        {
            this.expenseCollection = null;
            this.fromSutc = int.MaxValue;
            this.toSutc = 0;
        }

        /// <summary>
        /// The load more button_ on click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void loadMoreButton_Click(object sender, EventArgs e)
        {
            // With the list kept, this call merges the next page in all-time mode, because toSutc
            // already points at the oldest loaded expense.
            this.LoadExpenses();
        }

        /// <summary>
        /// The fuel up list view_ on item click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void fuelUpListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (OnVehicleServiceDetailNavigation != null)
            {
                // the pos will be off by one, since the header is also a list item
                OnVehicleServiceDetailNavigation(this.expenseCollection[e.Position - 1].Id);
            }
        }

        #endregion

        /// <summary>
        /// The on resume.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            // Runs on every resume. Once the list exists this merges rather than rebuilds: in
            // all-time mode it fetches the page after the one loaded last, and for other periods
            // it adds only expenses not already shown.
            this.LoadExpenses();
        }

        /// <summary>
        /// The on destroy.
        /// </summary>
        public override void OnDestroy()
        {
            // Detaches from the static events so that they no longer hold a reference to this
            // instance.
            this.UnhookEvents();
            base.OnDestroy();
        }

        /// <summary>
        /// The load expenses.
        /// </summary>
        private void LoadExpenses()
        {
            // Whether the list was null decides two things: skipping the duplicate check, and
            // creating a new adapter instead of notifying the existing one.
            var isFirstRun = false;
            if (this.expenseCollection == null)
            {
                this.expenseCollection = new List<ExpenseViewModel>();
                isFirstRun = true;
            }

            var appSettings = AppEnvironmentService.Instance.GetAppSettings();
            var distanceUnit = Measurement.GetDistanceUnit(
                appSettings.RegionalSettings.MeasurementUnit, UnitLevel.ShortUnit);
            var volumeUnit = Measurement.GetFuelVolumeUnit(appSettings.RegionalSettings.FuelingUnit);

            Session session = AppEnvironmentService.Instance.CurrentSession;
            if (session == null)
            {
                return;
            }

            List<Expense> expenses;

            // All-time mode pages backwards in time with a limit of loadQuantity. Any other period
            // loads every expense between fromSutc and toSutc, with no limit.
            if (this.timePeriod == TimePeriod.AllTime)
            {
                // No cursor yet, so the first page starts from int.MaxValue and takes the newest
                // expenses.
                if (this.toSutc == 0)
                {
                    expenses = BriverenRepositoryService.GetExpenses(
                        session.AccountId,
                        new int?(loadQuantity),
                        ExpenseType.VehicleService, 
                        this.assetId, 
                        int.MaxValue,
                        0,
                        true).ToList();
                }
                else
                {
                    // Next page: the oldest loaded time becomes the new upper bound.
                    expenses = BriverenRepositoryService.GetExpenses(
                        session.AccountId,
                        new int?(loadQuantity),
                        ExpenseType.VehicleService,
                        this.assetId,
                        this.toSutc,
                        0,
                        true).ToList();
                }
            }
            else
            {
                expenses = BriverenRepositoryService.GetExpenses(
                    session.AccountId,
                    null,
                    ExpenseType.VehicleService,
                    this.assetId,
                    this.fromSutc,
                    this.toSutc,
                    true).ToList();
            }

            // On merging runs an expense already shown is skipped. A page boundary, or a reload of
            // the same period, can return items already in the list.
            foreach (var expense in expenses)
            {
                if (isFirstRun)
                {
                    this.expenseCollection.Add(new ExpenseViewModel(this.Activity, expense));
                }
                else if (!this.ListContainsExpense(expense.ExpenseId))
                {
                    this.expenseCollection.Add(new ExpenseViewModel(this.Activity, expense));
                }
            }

            // The first run binds the new list to a new adapter; later runs changed the same list
            // in place, so a notification is enough.
            if (isFirstRun)
            {
                this.vehicleServiceListAdapter = new VehicleServiceListAdapter(this.Activity, this.expenseCollection);
                this.expensesListView.Adapter = this.vehicleServiceListAdapter;
            }
            else
            {
                this.vehicleServiceListAdapter.NotifyDataSetChanged();
            }

            if (this.timePeriod == TimePeriod.AllTime && expenses != null && expenses.Any())
            {
                // The last returned expense sets the cursor. For example, if a page of 50 ends
                // with an expense at 1000, the next "More" queries with an upper bound of 1000,
                // and any item at 1000 returned again is removed by the duplicate check.
                this.toSutc = expenses.Select(e => e.SpentOnSutc).LastOrDefault();
            }

            // Fewer results than a full page means nothing older is left. For example, 37 results
            // hide the button and 50 show it. Other periods load everything at once, so the button
            // is always hidden for them.
            if (this.timePeriod != TimePeriod.AllTime || expenses.Count < loadQuantity)
            {
                this.loadMoreButton.Visibility = ViewStates.Gone;
            }
            else
            {
                this.loadMoreButton.Visibility = ViewStates.Visible;
            }

            this.RefreshStats();
        }

        private bool ListContainsExpense(Guid expenseId)
        {
            // Linear scan by ExpenseId over the loaded view models; the add and remove paths use
            // it to avoid duplicates.
            return this.expenseCollection.Where(e => e.Expense.ExpenseId == expenseId).Any();
        }

        #endregion

        #region Methods

        /// <summary>
        /// The hook events.
        /// </summary>
        public void HookEvents()
        {
            // The previous instance is detached first, so repository events are never handled
            // twice by two live fragments.
            lock (eventHookLock)
            {
                if (HookedInstance != null)
                {
                    HookedInstance.UnhookEvents();
                    HookedInstance = null;
                }

                HookedInstance = this;

                // look at expenses added, expense assets updated and expenses removed
                BriverenRepositoryService.OnExpenseAdded += this.BriverenRepositoryService_OnExpenseAdded;
                BriverenRepositoryService.OnExpenseAssetUpdated += this.BriverenRepositoryService_OnExpenseAssetUpdated;
                BriverenRepositoryService.OnExpenseMovedToTrash += this.BriverenRepositoryService_OnExpenseMovedToTrash;
                BriverenRepositoryService.OnExpenseSpentByUpdated += this.BriverenRepositoryService_OnExpenseSpentByUpdated;
                BriverenRepositoryService.OnExpenseSpentOnUpdated += this.BriverenRepositoryService_OnExpenseSpentOnUpdated;

                BriverenRepositoryService.OnExpenseAttributesUpdated += this.BriverenRepositoryService_OnExpenseAttributesUpdated;
            }
        }

        /// <summary>
        /// The unhook events.
        /// </summary>
        public void UnhookEvents()
        {
            lock (eventHookLock)
            {
                BriverenRepositoryService.OnExpenseAdded -= this.BriverenRepositoryService_OnExpenseAdded;
                BriverenRepositoryService.OnExpenseAssetUpdated -= this.BriverenRepositoryService_OnExpenseAssetUpdated;
                BriverenRepositoryService.OnExpenseMovedToTrash -= this.BriverenRepositoryService_OnExpenseMovedToTrash;
                BriverenRepositoryService.OnExpenseSpentByUpdated -= this.BriverenRepositoryService_OnExpenseSpentByUpdated;
                BriverenRepositoryService.OnExpenseSpentOnUpdated -= this.BriverenRepositoryService_OnExpenseSpentOnUpdated;

                BriverenRepositoryService.OnExpenseAttributesUpdated -= this.BriverenRepositoryService_OnExpenseAttributesUpdated;
            }
        }

        /// <summary>
        /// The refresh stats.
        /// </summary>
        private void RefreshStats()
        {
            // Settings are read on the calling thread, and only the text updates are posted to the
            // UI thread.
            var settings = AppEnvironmentService.Instance.GetAppSettings();

            Activity activity = this.Activity;

            // A fragment detached from its activity skips the update entirely.
            if (activity != null)
            {
                activity.RunOnUiThread(() =>
                    {
                        // The sum runs inside the posted action, so that it sees any add or remove
                        // posted to the UI thread earlier in the same event.
                        long totalCost = 0;
                        foreach (var fuelUp in this.expenseCollection)
                        {
                            totalCost += fuelUp.Expense.TotalCostBm;
                        }

                        // expense total
                        this.expenseCountTextView.Text = LocalizationExtensions.Pluralize(
                            i18n.ExpensesFragment_TotalExpensesPlural, this.expenseCollection.Count);

                        // total cost
                        var formattedCost = totalCost.ToDoubleMoney().FormatMoney(
                            settings.CompanySettings.CurrencySettings.MoneyNumberFormat,
                            settings.CompanySettings.CurrencySettings.CurrencyFormat,
                            settings.CompanySettings.CurrencySettings.CurrencySymbol,
                            true);
                        this.expenseSumTextView.Text = string.Format("{0}", formattedCost);
                    });
            }
        }

        /// <summary>
        /// A change of date can move the expense within the list or out of the period, so it is
        /// removed and then re-added at the position of its new date. The removal is posted first,
        /// so the duplicate check inside AddToList no longer finds it.
        /// </summary>
        private void BriverenRepositoryService_OnExpenseSpentOnUpdated(Guid expenseId)
        {
            if (this.ListContainsExpense(expenseId))
            {
                this.RemoveFromList(expenseId);
            }

            var expense = BriverenRepositoryService.GetExpense(expenseId, false);
            if (this.assetId == expense.AssetId)
            {
                // In this check fromSutc is the upper bound and toSutc the lower one. With
                // fromSutc 2000 and toSutc 1000, an expense at 1500 is added and one at 2500 is
                // not; in all-time mode any date passes.
                if (this.timePeriod == TimePeriod.AllTime ||
                (this.timePeriod != TimePeriod.AllTime &&
                this.fromSutc >= expense.SpentOnSutc && this.toSutc <= expense.SpentOnSutc))
                {
                    this.AddToList(expense);
                }
            }

            this.RefreshStats();
        }

        /// <summary>
        /// Expenses spent by another account are removed from the list. Expenses now spent by the
        /// current account are added if their vehicle and date match.
        /// </summary>
        private void BriverenRepositoryService_OnExpenseSpentByUpdated(Guid expenseId)
        {
            var session = AppEnvironmentService.Instance.CurrentSession;

            // Without a session the handler returns before refreshing the stats.
            if (session == null)
            {
                return;
            }

            var expense = BriverenRepositoryService.GetExpense(expenseId, false);
            if (expense.SpentByAccountId != session.AccountId)
            {
                if (this.ListContainsExpense(expenseId))
                {
                    this.RemoveFromList(expenseId);
                }
            }
            else
            {
                // Already listed, so nothing changes, and the stats are not refreshed either.
                if (ListContainsExpense(expenseId))
                {
                    return;
                }

                if (this.assetId == expense.AssetId)
                {
                    if (this.timePeriod == TimePeriod.AllTime ||
                        (this.timePeriod != TimePeriod.AllTime &&
                        this.fromSutc >= expense.SpentOnSutc && this.toSutc <= expense.SpentOnSutc))
                    {
                        this.AddToList(expense);
                    }
                }
            }

            this.RefreshStats();
        }

        /// <summary>
        /// Removes the trashed expense if it is listed; otherwise only the stats are recomputed.
        /// </summary>
        private void BriverenRepositoryService_OnExpenseMovedToTrash(Guid expenseId)
        {
            if (this.ListContainsExpense(expenseId))
            {
                this.RemoveFromList(expenseId);
            }

            this.RefreshStats();
        }

        /// <summary>
        /// An expense moved to another vehicle leaves the list. One moved onto the shown vehicle is
        /// added if its date fits.
        /// </summary>
        private void BriverenRepositoryService_OnExpenseAssetUpdated(Guid expenseId)
        {
            var expense = BriverenRepositoryService.GetExpense(expenseId, false);
            if (expense.AssetId != this.assetId)
            {
                if (this.ListContainsExpense(expenseId))
                {
                    this.RemoveFromList(expenseId);
                }
            }
            else
            {
                if (ListContainsExpense(expenseId))
                {
                    return;
                }

                if (this.assetId == expense.AssetId)
                {
                    if (this.timePeriod == TimePeriod.AllTime ||
                        (this.timePeriod != TimePeriod.AllTime &&
                        this.fromSutc >= expense.SpentOnSutc && this.toSutc <= expense.SpentOnSutc))
                    {
                        this.AddToList(expense);
                    }
                }
            }

            this.RefreshStats();
        }

        /// <summary>
        /// Receives the new expense itself, so no repository lookup is needed. Duplicates and
        /// expenses of other vehicles or dates are ignored.
        /// </summary>
        private void BriverenRepositoryService_OnExpenseAdded(Expense expense)
        {
            if (ListContainsExpense(expense.ExpenseId))
            {
                return;
            }

            if (this.assetId == expense.AssetId)
            {
                if (this.timePeriod == TimePeriod.AllTime ||
                    (this.timePeriod != TimePeriod.AllTime &&
                    this.fromSutc >= expense.SpentOnSutc && this.toSutc <= expense.SpentOnSutc))
                {
                    this.AddToList(expense);
                }
            }

            this.RefreshStats();
        }

        /// <summary>
        /// The model is looked up on the calling thread, but removed on the UI thread together with
        /// the adapter notification, because a ListView adapter's data must change on the UI
        /// thread.
        /// </summary>
        private void RemoveFromList(Guid expenseId)
        {
            var activity = this.Activity;
            var expenseModel = this.expenseCollection.Where(e => e.Expense.ExpenseId == expenseId).FirstOrDefault();

            // Without an activity, or if the item is not found, nothing is removed.
            if (activity != null && expenseModel != null)
            {
                activity.RunOnUiThread(() =>
                {
                    this.expenseCollection.Remove(expenseModel);
                    this.vehicleServiceListAdapter.NotifyDataSetChanged();
                });
            }
        }

        /// <summary>
        /// Inserts one expense at its date position in a list ordered newest first, doing the work
        /// on the UI thread.
        /// </summary>
        private void AddToList(Expense expense)
        {
            var activity = this.Activity;

            // The expense events report every type, and this list shows only services.
            if (activity != null && expense.ExpenseType == ExpenseType.VehicleService)
            {
                this.Activity.RunOnUiThread(() =>
                {
                    // Checked again inside the posted action, because several handlers can queue
                    // adds for the same expense before any of them has run.
                    if (this.ListContainsExpense(expense.ExpenseId))
                    {
                        return;
                    }

                    // Finds the oldest item that is not older than the new one and inserts after
                    // it. For example, in [300, 200, 100] a new 150 matches 200 at index 1 and
                    // goes to index 2.
                    var firstLowerItem = this.expenseCollection.Where(e => e.Expense.SpentOnSutc >= expense.SpentOnSutc).OrderBy(e => e.Expense.SpentOnSutc).FirstOrDefault();
                    if (firstLowerItem != null)
                    {
                        this.expenseCollection.Insert(
                            this.expenseCollection.IndexOf(firstLowerItem) + 1, new ExpenseViewModel(activity, expense));
                    }
                    else
                    {
                        // Reached only when the new expense is newer than every item. The newest
                        // item is found and the new one goes before it, so in [300, 200] a new 400
                        // goes to index 0.
                        var firstBiggestItem = this.expenseCollection.Where(e => e.Expense.SpentOnSutc <= expense.SpentOnSutc).OrderByDescending(e => e.Expense.SpentOnSutc).FirstOrDefault();
                        if (firstBiggestItem != null)
                        {
                            this.expenseCollection.Insert(
                                this.expenseCollection.IndexOf(firstBiggestItem), new ExpenseViewModel(activity, expense));
                        }
                        else
                        {
                            // Both searches fail only when the list is empty.
                            this.expenseCollection.Add(new ExpenseViewModel(activity, expense));
                        }
                    }

                    this.vehicleServiceListAdapter.NotifyDataSetChanged();
                });
            }
        }

        /// <summary>
        /// Only an expense already listed is refreshed. Its model is kept in place and gets a
        /// freshly loaded Expense, so its list position does not change.
        /// </summary>
        private void BriverenRepositoryService_OnExpenseAttributesUpdated(Guid expenseId, int[] attributeValueIds, int updatedOnSutc)
        {
            if (this.ListContainsExpense(expenseId))
            {
                var activity = this.Activity;
                var expenseModel = this.expenseCollection.Where(e => e.Expense.ExpenseId == expenseId).FirstOrDefault();

                if (activity != null && expenseModel != null)
                {
                    activity.RunOnUiThread(() =>
                    {
                        // Loaded inside the posted action, so that the model and the adapter are
                        // updated together on the UI thread.
                        var expense = BriverenRepositoryService.GetExpense(expenseId, true);
                        expenseModel.Expense = expense;
                        this.vehicleServiceListAdapter.NotifyDataSetChanged();
                    });
                }
            }
        }

        /// <summary>
        /// The on create options menu.
        /// </summary>
        /// <param name="menu">
        /// The menu.
        /// </param>
        /// <param name="menuInflater">
        /// The menu inflater.
        /// </param>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater menuInflater)
        {
            // The export entry handled in OnOptionsItemSelected comes from this menu.
            menuInflater.Inflate(Resource.Menu.retaining_options_menu, menu);
            base.OnCreateOptionsMenu(menu, menuInflater);
        }

        /// <summary>
        /// The on options item selected.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <returns>
        /// boolean indicating whether the User has already handled the menu item selection
        /// </returns>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.export_csv:
                    this.ExportAsCsv();
                    // Returning true marks the selection as consumed, so it is not passed on to
                    // the base class.
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The export as csv.
        /// </summary>
        private void ExportAsCsv()
        {
            // Settings and the account id are captured before the task starts, and the background
            // work uses only these copies and the fragment's current asset and time bounds.
            var units = AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.MeasurementUnit;
            var moneyNumberFormat = AppEnvironmentService.Instance.GetAppSettings().CompanySettings.CurrencySettings.MoneyNumberFormat;
            var currencyFormat = AppEnvironmentService.Instance.GetAppSettings().CompanySettings.CurrencySettings.CurrencyFormat;
            var currencySymbol = AppEnvironmentService.Instance.GetAppSettings().CompanySettings.CurrencySettings.CurrencySymbol;

            var session = AppEnvironmentService.Instance.CurrentSession;

            // Without a session nothing is exported and no message is shown.
            if (session == null)
            {
                return;
            }

            var accountId = session.AccountId;

            // Created without starting, so that both continuations are attached before it runs.
            Task<string> t = new Task<string>(
                () =>
                    {
                        // First check if we're able to write to the media
                        if (Android.OS.Environment.ExternalStorageState != Android.OS.Environment.MediaMounted)
                        {
                            // This exception type is what the fault continuation uses to choose
                            // the "storage unavailable" message.
                            throw new NotSupportedException(this.GetString(Resource.String.VehicleServicesCsvSaveNotPossibleToSaveFile));
                        }

                        var path = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Prineren");

                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }

                        // FileMode.Create below truncates any existing file, so each export
                        // replaces the previous expenses.csv.
                        var filePath = Path.Combine(path, "expenses.csv");

                        using (var stream = new FileInfo(filePath).Open(FileMode.Create, FileAccess.Write))
                        {
                            BriverenRepositoryService.ExportExpensesToCsv(stream, units, moneyNumberFormat, currencyFormat, currencySymbol, accountId, ExpenseType.VehicleService, this.assetId, this.fromSutc, this.toSutc);
                            stream.Close();
                        }

                        return filePath;
                    });

            // Only failed runs reach this continuation, so Exception is set. The task wraps the
            // thrown exception in an AggregateException, which is why InnerException is examined.
            t.ContinueWith(
                c =>
                    {
                        var inner = c.Exception.InnerException;
                        var activity = this.Activity;

                        if (inner is NotSupportedException && activity != null)
                        {
                            // Continuations may run off the UI thread, so each toast is posted
                            // back to it.
                            activity.RunOnUiThread(() =>
                            {
                                Toast.MakeText(
                                        activity,
                                        this.GetString(Resource.String.VehicleServicesCsvSaveStorageUnavailable),
                                        ToastLength.Short).Show();
                            });
                        }
                        else if (activity != null)
                        {
                            activity.RunOnUiThread(() =>
                            {
                                Toast.MakeText(
                                        activity,
                                        this.GetString(Resource.String.VehicleServicesCsvSaveError),
                                        ToastLength.Short).Show();
                            });
                        }
                    },
                TaskContinuationOptions.OnlyOnFaulted);

            // Runs when the task was not faulted, so Result holds the path of the written file.
            t.ContinueWith(
                c =>
                    {
                        var activity = this.Activity;

                        // you can choose to receive the csv-file
                        var mailIntent = new Intent(Intent.ActionSend);
                        mailIntent.SetType("text/csv");

                        var csvFile = Android.Net.Uri.Parse(string.Format("file://{0}", c.Result));
                        mailIntent.PutExtra(Intent.ExtraStream, csvFile);

                        // The chooser lets the user pick any app that accepts a text/csv send
                        // intent, such as a mail client.
                        this.StartActivity(Intent.CreateChooser(mailIntent, this.GetString(Resource.String.VehicleServicesCsvSave)));

                        if (activity != null)
                        {
                            activity.RunOnUiThread(() =>
                                {
                                    Toast.MakeText(
                                        activity,
                                        string.Format(
                                        this.GetString(Resource.String.VehicleServicesCsvSaveSuccessful), c.Result),
                                        ToastLength.Short).Show();
                                });
                        }
                    },
                TaskContinuationOptions.NotOnFaulted);

            // Starts the export after both continuations are attached.
            t.Start();
        }

        /// <summary>
        /// Disposes
        /// </summary>
        /// <param name="disposing">boolean indincating whether it is disposing.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion
    }
}
