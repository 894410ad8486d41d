/*
 * Shows the signed-in account's expenses filtered by expense type and time period, with a header
 * holding their count and money total, and exports that filter to a CSV file offered through a
 * share chooser. OnResume and the two filter handlers call LoadExpenses, which fills the adapter's
 * list and then calls RefreshStats. AllTime is paged by loadQuantity, and the last row's
 * SpentOnSutc is kept as the cursor for the load-more footer. One hooked instance receives the
 * repository's static expense events and patches the loaded list in place, posting each list
 * change to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidDatePicker = Android.App.DatePickerDialog;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Services;
using Briveren.Client.Droid.UserControls;
using Briveren.Client.Data.General;
using Briveren.Client.Localization;
using Briveren.Data.General;
using Briveren.Web;
using Briveren.Client.Droid.Model;
using Briveren.Client.Droid.Services;
using System.Threading.Tasks;
using Net = Android.Net;

namespace Briveren.Client.Droid.Fragments
{
	public class ExpensesFragment : BriverenFragmentBase
	{
		/// <summary>
		/// The one instance currently subscribed to the repository's static events. HookEvents
		/// replaces it, so a recreated fragment does not leave the previous instance receiving
		/// updates.
		/// </summary>
		internal static ExpensesFragment HookedInstance { get; set; }
		/// <summary>
		/// Serializes HookEvents and UnhookEvents so that swapping HookedInstance and the eight
		/// subscriptions cannot interleave across threads.
		/// </summary>
		private static object eventHookLock = new object();
		/// <summary>
		/// Page size for the AllTime period only. Other periods pass null instead, and a page of
		/// exactly this many rows is what makes the load-more footer visible.
		/// </summary>
		private const int loadQuantity = 50;
		private TextView expenseCountTextView;
		private TextView expenseSumTextView;
		/// <summary>
		/// Range bounds filled by TimePeriod.GetTimePeriodValues and passed to the repository. In
		/// the AllTime period toSutc also serves as the paging cursor, and LoadExpenses treats a
		/// toSutc of 0 as the first page.
		/// </summary>
		private int fromSutc;
		private int toSutc;
		private ExpenseType expenseType;
		private TimePeriod timePeriod;
		private ListView expensesListView;
		private Spinner expenseTypeSpinner;
		private TextView totalAverageConsumptionTextView;
		private Button loadMoreButton;
		/// <summary>
		/// Maps spinner positions to expense types. Its order must match the option texts built
		/// from it in OnCreateView, because the handlers index it with SelectedItemPosition.
		/// </summary>
		private List<ExpenseType> expenseTypeCollection;
		/// <summary>
		/// The first selection event from the spinner and from the period control is skipped,
		/// because OnResume already loads the defaults set in OnCreateView.
		/// </summary>
		private bool isExpenseTypeChangeInitialRun = true;
		private bool isTimePeriodChangeInitialRun = true;
		private TimePeriodSelectionControl timePeriodSelectionControl;
		private ExpenseListAdapter expenseListAdapter;

		/// <summary>
		/// Raised from the list click handler with the tapped expense's Id. The three events split
		/// clicks by expense type so that a subscriber can open the matching detail screen.
		/// </summary>
		public static event OnExpenseDetailNavigationHandler OnExpenseDetailNavigation;
		public delegate void OnExpenseDetailNavigationHandler(Guid expenseId);

		public static event OnFuelUpDetailNavigationHandler OnFuelUpDetailNavigation;
		public delegate void OnFuelUpDetailNavigationHandler(Guid expenseId);

		public static event OnVehicleServiceDetailNavigationHandler OnVehicleServiceDetailNavigation;
		public delegate void OnVehicleServiceDetailNavigationHandler(Guid expenseId);

		public override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			// Subscribing here rather than in OnCreateView keeps one subscription per fragment
			// instance for its whole life, paired with UnhookEvents in OnDestroy.
			HookEvents();

			SetHasOptionsMenu(true);

			// The adapter outlives the view. OnCreateView clears its list so that the next load
			// attaches it to the newly inflated ListView.
			this.expenseListAdapter = new ExpenseListAdapter(this.Activity);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.ExpensesFragment, container, false);

			this.expensesListView = view.FindViewById<ListView>(Resource.Id.ExpensesFragment_FuelUpListView);
			this.expenseTypeSpinner = view.FindViewById<Spinner>(Resource.Id.ExpensesFragment_ExpenseTypeSpinner);
			this.timePeriodSelectionControl = view.FindViewById<TimePeriodSelectionControl>(Resource.Id.ExpensesFragment_TimePeriodSelectionControl);
			this.totalAverageConsumptionTextView = view.FindViewById<TextView>(Resource.Id.ExpensesFragment_TotalAverageConsumptionTextView);

			// Three choices: None, which LoadExpenses and the repository handlers treat as every
			// type, then Other and FuelUp.
			this.expenseTypeCollection = new List<ExpenseType>();
			this.expenseTypeCollection.Add(ExpenseType.None);
			this.expenseTypeCollection.Add(ExpenseType.Other);
			this.expenseTypeCollection.Add(ExpenseType.FuelUp);

			List<string> expenseTypeOptions = new List<string>();
			for (int i = 0; i < this.expenseTypeCollection.Count; i++)
			{
				expenseTypeOptions.Add(this.expenseTypeCollection[i].GetText());
			}

			ArrayAdapter<string> expenseTypeAdapter = new ArrayAdapter<string>(this.Activity, Android.Resource.Layout.SimpleSpinnerItem,
				expenseTypeOptions);
			expenseTypeAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			this.expenseTypeSpinner.Adapter = expenseTypeAdapter;

			this.expenseTypeSpinner.ItemSelected += this.expenseTypeSpinner_ItemSelected;
			this.timePeriodSelectionControl.SelectedTimePeriodChanged += this.timePeriodSelectionControl_SelectedTimePeriodChanged;

			this.expenseType = ExpenseType.None;
			this.timePeriod = TimePeriod.ThisMonth;

			this.expensesListView.ItemClick += this.fuelUpListView_ItemClick;

			// The footer button fetches the next AllTime page. LoadExpenses toggles its visibility
			// after each load.
			this.loadMoreButton = new Button(this.Activity);
			this.loadMoreButton.Text = GetString(Resource.String.FuelingsFragment_LoadMore);
			this.loadMoreButton.Click += this.loadMoreButton_Click;
			this.expensesListView.AddFooterView(loadMoreButton);

			// The header reuses the list-item layout to show the count and sum. It is added as not
			// selectable, but it still shifts adapter positions by one, which the click handler
			// compensates for.
			View expensesListHeaderView = inflater.Inflate(Resource.Layout.ExpensesListItem, this.expensesListView, false);
			this.expenseCountTextView = expensesListHeaderView.FindViewById<TextView>(Resource.Id.ExpenseCountTextView);
			this.expenseSumTextView = expensesListHeaderView.FindViewById<TextView>(Resource.Id.ExpenseSumTextView);

			this.expensesListView.AddHeaderView(expensesListHeaderView, null, false);

			// Setting the collection to null makes the next LoadExpenses an initial load, which
			// attaches the adapter to this new ListView.
			this.timePeriod = TimePeriod.ThisMonth;
			this.expenseType = ExpenseType.None;
			this.expenseListAdapter.ExpenseCollection = null;

			// Primes fromSutc and toSutc for ThisMonth before OnResume triggers the first load.
			this.timePeriod.GetTimePeriodValues(out this.fromSutc, out this.toSutc);

			return view;
		}

		/// <summary>
		/// Clears the list and reloads with the newly chosen period and the type currently selected
		/// in the spinner.
		/// </summary>
		private void timePeriodSelectionControl_SelectedTimePeriodChanged(TimePeriod timePeriod)
		{
			if (this.isTimePeriodChangeInitialRun)
			{
				this.isTimePeriodChangeInitialRun = false;
				return;
			}

			ResetLoadedList();

			this.expenseType = this.expenseTypeCollection[this.expenseTypeSpinner.SelectedItemPosition];
			this.timePeriod = timePeriodSelectionControl.SelectedTimePeriod;
			this.timePeriod.GetTimePeriodValues(out this.fromSutc, out this.toSutc);

			LoadExpenses();
		}
		
		/// <summary>
		/// Dropping the collection forces LoadExpenses into its initial-load path. Both callers
		/// overwrite these bounds right after from the selected period.
		/// </summary>
		private void ResetLoadedList()
		{
			this.expenseListAdapter.ExpenseCollection = null;

			this.fromSutc = int.MaxValue;
			this.toSutc = 0;
		}

		/// <summary>
		/// Performs the same reset and reload as a period change, triggered here by a new type in
		/// the spinner.
		/// </summary>
		private void expenseTypeSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			if (this.isExpenseTypeChangeInitialRun)
			{
				this.isExpenseTypeChangeInitialRun = false;
				return;
			}

			ResetLoadedList();

			this.expenseType = this.expenseTypeCollection[this.expenseTypeSpinner.SelectedItemPosition];

			this.timePeriod = timePeriodSelectionControl.SelectedTimePeriod;
			this.timePeriod.GetTimePeriodValues(out this.fromSutc, out this.toSutc);

			LoadExpenses();
		}

		private void loadMoreButton_Click(object sender, EventArgs e)
		{
			LoadExpenses();
		}

		/// <summary>
		/// e.Position counts the header view as row 0, so the adapter index is one less; a tap on
		/// the first expense arrives as position 1 and reads ExpenseCollection[0]. FuelUp and
		/// VehicleService rows raise their own detail events, and every other type raises
		/// OnExpenseDetailNavigation. Nothing happens when no one is subscribed.
		/// </summary>
		private void fuelUpListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			if (this.expenseListAdapter.ExpenseCollection[e.Position - 1].Type == ExpenseType.FuelUp)
			{
				if (ExpensesFragment.OnFuelUpDetailNavigation != null)
					ExpensesFragment.OnFuelUpDetailNavigation(this.expenseListAdapter.ExpenseCollection[e.Position - 1].Id);
			}
			else if (this.expenseListAdapter.ExpenseCollection[e.Position - 1].Type == ExpenseType.VehicleService)
			{
				if (ExpensesFragment.OnVehicleServiceDetailNavigation != null)
					ExpensesFragment.OnVehicleServiceDetailNavigation(this.expenseListAdapter.ExpenseCollection[e.Position - 1].Id);
			}
			else
			{
				if (ExpensesFragment.OnExpenseDetailNavigation != null)
					ExpensesFragment.OnExpenseDetailNavigation(this.expenseListAdapter.ExpenseCollection[e.Position - 1].Id);
			}
		}

		/// <summary>
		/// Loads on every resume. When the list already exists, this merges in new rows without
		/// duplicates rather than rebuilding the list.
		/// </summary>
		public override void OnResume()
		{
			base.OnResume();
			LoadExpenses();
		}

		/// <summary>
		/// Unhooking here releases the static repository events, which would otherwise keep this
		/// fragment reachable through their delegates.
		/// </summary>
		public override void OnDestroy()
		{
			UnhookEvents();

			base.OnDestroy();
		}

		/// <summary>
		/// Fetches expenses for the current filter and merges them into the adapter list. With a
		/// null list it creates one, adds every fetched row and attaches the adapter. Otherwise it
		/// adds only rows whose ExpenseId is not yet present, re-sorts the list by SpentOn
		/// descending and notifies the adapter. Without a session it returns before fetching.
		/// </summary>
		private void LoadExpenses()
		{
			bool isInitialLoad = false;
			if (this.expenseListAdapter.ExpenseCollection == null)
			{
				this.expenseListAdapter.ExpenseCollection = new List<ExpenseViewModel>();
				isInitialLoad = true;
			}

			Data.Settings.AppSettings appSettings = AppEnvironmentService.Instance.GetAppSettings();
			var distanceFormat = appSettings.RegionalSettings.MeasurementUnit.GetDistanceUnit(UnitLevel.Short);
			var fuelFormat = Measurement.GetFuelVolumeUnit(appSettings.RegionalSettings.FuelingUnit);

			Data.General.Session currentSession = AppEnvironmentService.Instance.CurrentSession;
			if (currentSession == null)
				return;

			List<Data.Model.Expense> expenses;

			// AllTime is paged with loadQuantity as the limit. The first call, while toSutc is
			// still 0, starts at int.MaxValue, and later calls start at the cursor left by the
			// previous page.
			if (this.timePeriod == TimePeriod.AllTime)
			{
				if (this.toSutc == 0)
				{
					expenses = BriverenRepositoryService.GetExpenses(currentSession.AccountId,
						loadQuantity,
						expenseType,
						null,
						int.MaxValue,
						0,
						true).ToList();
				}
				else
				{
					expenses = BriverenRepositoryService.GetExpenses(currentSession.AccountId,
						loadQuantity,
						expenseType,
						null,
						toSutc,
						0,
						true).ToList();
				}
			}
			else
			{
				// Bounded periods pass null instead of a page size, together with the stored
				// fromSutc and toSutc.
				expenses = BriverenRepositoryService.GetExpenses(currentSession.AccountId,
					null,
					expenseType,
					null,
					this.fromSutc,
					this.toSutc,
					true).ToList();
			}

			foreach (Data.Model.Expense expense in expenses)
			{
				if (isInitialLoad)
					this.expenseListAdapter.ExpenseCollection.Add(new ExpenseViewModel(this.Activity, expense));
				else
				{
					if (!ListContainsExpense(expense.ExpenseId))
						this.expenseListAdapter.ExpenseCollection.Add(new ExpenseViewModel(this.Activity, expense));
				}
			}

			if (isInitialLoad)
				this.expensesListView.Adapter = this.expenseListAdapter;
			else
			{
				this.expenseListAdapter.ExpenseCollection = this.expenseListAdapter.ExpenseCollection.OrderByDescending(a => a.SpentOn).ToList();
				this.expenseListAdapter.NotifyDataSetChanged();
			}

			// Keeps the last fetched row's SpentOnSutc as the cursor for the next AllTime page. An
			// empty result leaves the cursor unchanged.
			if (this.timePeriod == TimePeriod.AllTime && expenses != null && expenses.Any())
				this.toSutc = expenses.Select(e => e.SpentOnSutc).LastOrDefault();

			// The footer shows only for AllTime when a full page came back. For example, 50 rows
			// leave it visible, while 37 rows hide it.
			if (this.timePeriod != TimePeriod.AllTime || expenses.Count < loadQuantity)
				this.loadMoreButton.Visibility = ViewStates.Gone;
			else
				this.loadMoreButton.Visibility = ViewStates.Visible;

			this.RefreshStats();
		}

		/// <summary>
		/// Linear scan by ExpenseId over the adapter list, used to keep each expense in the list at
		/// most once.
		/// </summary>
		private bool ListContainsExpense(Guid expenseId)
		{
			return this.expenseListAdapter.ExpenseCollection.Where(e => e.Expense.ExpenseId == expenseId).Any();
		}

		#region ---> Repository Hooks
		/// <summary>
		/// Makes this fragment the only subscriber. Any previously hooked instance is unhooked and
		/// replaced before the eight repository events are attached.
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

				BriverenRepositoryService.OnExpenseAdded += this.BriverenRepositoryService_OnExpenseAdded;
				BriverenRepositoryService.OnExpenseAssetUpdated += this.BriverenRepositoryService_OnExpenseAssetUpdated;
				BriverenRepositoryService.OnExpenseCostsUpdated += this.BriverenRepositoryService_OnExpenseCostsUpdated;
				BriverenRepositoryService.OnExpenseMovedToTrash += this.BriverenRepositoryService_OnExpenseMovedToTrash;
				BriverenRepositoryService.OnExpenseSpentByUpdated += this.BriverenRepositoryService_OnExpenseSpentByUpdated;
				BriverenRepositoryService.OnExpenseSpentOnUpdated += this.BriverenRepositoryService_OnExpenseSpentOnUpdated;
				BriverenRepositoryService.OnExpenseAttributesUpdated += this.BriverenRepositoryService_OnExpenseAttributesUpdated;
				BriverenRepositoryService.OnFuelUpConsumptionUpdated += this.BriverenRepositoryService_OnFuelUpConsumptionUpdated;
			}
		}

		/// <summary>
		/// Detaches the handlers attached by HookEvents. It is called from OnDestroy and when a
		/// newer instance hooks itself.
		/// </summary>
		public void UnhookEvents()
		{
			lock (eventHookLock)
			{
				BriverenRepositoryService.OnExpenseAdded -= this.BriverenRepositoryService_OnExpenseAdded;
				BriverenRepositoryService.OnExpenseAssetUpdated -= this.BriverenRepositoryService_OnExpenseAssetUpdated;
				BriverenRepositoryService.OnExpenseCostsUpdated -= this.BriverenRepositoryService_OnExpenseCostsUpdated;
				BriverenRepositoryService.OnExpenseMovedToTrash -= this.BriverenRepositoryService_OnExpenseMovedToTrash;
				BriverenRepositoryService.OnExpenseSpentByUpdated -= this.BriverenRepositoryService_OnExpenseSpentByUpdated;
				BriverenRepositoryService.OnExpenseSpentOnUpdated -= this.BriverenRepositoryService_OnExpenseSpentOnUpdated;
				BriverenRepositoryService.OnExpenseAttributesUpdated -= this.BriverenRepositoryService_OnExpenseAttributesUpdated;
				BriverenRepositoryService.OnFuelUpConsumptionUpdated -= this.BriverenRepositoryService_OnFuelUpConsumptionUpdated;
			}
		}

		/// <summary>
		/// When the expense is listed, it is reloaded from the repository on the UI thread,
		/// assigned to its view model, and the adapter is notified. The header stats are
		/// recalculated whether or not it is listed. The cost, asset and attribute handlers below
		/// use the same reload pattern.
		/// </summary>
		private void BriverenRepositoryService_OnFuelUpConsumptionUpdated(Guid expenseId, int assetId)
		{
			if (ListContainsExpense(expenseId))
			{
				Activity activity = this.Activity;
				ExpenseViewModel expenseModel = this.expenseListAdapter.ExpenseCollection.Where(e => e.Expense.ExpenseId == expenseId).FirstOrDefault();

				if (activity != null && expenseModel != null)
				{
					activity.RunOnUiThread(() =>
					{
						Data.Model.Expense expense = BriverenRepositoryService.GetExpense(expenseId, true);

						expenseModel.Expense = expense;
						this.expenseListAdapter.NotifyDataSetChanged();
					});
				}
			}

			RefreshStats();
		}

		/// <summary>
		/// A changed spend date can move the expense out of the range or to another position. So it
		/// is removed, then re-added only if it still passes the type and period filter, and
		/// AddToList puts it back in date order. Both steps go through RunOnUiThread in that order,
		/// so the removal precedes AddToList's duplicate check.
		/// </summary>
		private void BriverenRepositoryService_OnExpenseSpentOnUpdated(Guid expenseId)
		{
			if (ListContainsExpense(expenseId))
			{
				RemoveFromList(expenseId);
			}

			Data.Model.Expense expense = BriverenRepositoryService.GetExpense(expenseId, true);

			// An expense type of None accepts every type. AllTime accepts any date, while other
			// periods compare SpentOnSutc with fromSutc and toSutc.
			if ((this.expenseType == ExpenseType.None
				|| this.expenseType == expense.ExpenseType)
				&& ((this.timePeriod == TimePeriod.AllTime
					|| (this.timePeriod != TimePeriod.AllTime
						&& this.fromSutc >= expense.SpentOnSutc
						&& this.toSutc <= expense.SpentOnSutc))))
			{
				AddToList(expense);
			}

			RefreshStats();
		}

		/// <summary>
		/// Keeps the list limited to expenses spent by the signed-in account. A listed row is
		/// removed when its spender becomes another account. When the spender becomes this account,
		/// the row is added if absent and matching the filters.
		/// </summary>
		private void BriverenRepositoryService_OnExpenseSpentByUpdated(Guid expenseId)
		{
			Data.General.Session currentSession = AppEnvironmentService.Instance.CurrentSession;
			if (currentSession == null)
				return;

			Data.Model.Expense expense = BriverenRepositoryService.GetExpense(expenseId, true);

			if (expense.SpentByAccountId != currentSession.AccountId)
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

				if ((this.expenseType == ExpenseType.None
					|| this.expenseType == expense.ExpenseType)
					&& ((this.timePeriod == TimePeriod.AllTime
						|| (this.timePeriod != TimePeriod.AllTime
							&& this.fromSutc >= expense.SpentOnSutc
							&& this.toSutc <= expense.SpentOnSutc))))
				{
					AddToList(expense);
				}
			}
		}

		/// <summary>
		/// Removes a trashed expense if it is shown, then recalculates the header totals.
		/// </summary>
		private void BriverenRepositoryService_OnExpenseMovedToTrash(Guid expenseId)
		{
			if (ListContainsExpense(expenseId))
			{
				RemoveFromList(expenseId);
				RefreshStats();
			}
		}

		/// <summary>
		/// A cost change alters the total, so unlike the asset and attribute handlers, this one
		/// also refreshes the stats.
		/// </summary>
		private void BriverenRepositoryService_OnExpenseCostsUpdated(Guid expenseId)
		{
			if (ListContainsExpense(expenseId))
			{
				Activity activity = this.Activity;
				ExpenseViewModel expenseModel = this.expenseListAdapter.ExpenseCollection.Where(e => e.Expense.ExpenseId == expenseId).FirstOrDefault();

				if (activity != null && expenseModel != null)
				{
					activity.RunOnUiThread(() =>
					{
						Data.Model.Expense expense = BriverenRepositoryService.GetExpense(expenseId, true);

						expenseModel.Expense = expense;
						this.expenseListAdapter.NotifyDataSetChanged();
					});
				}
			}

			RefreshStats();
		}

		private void BriverenRepositoryService_OnExpenseAssetUpdated(Guid expenseId)
		{
			if (ListContainsExpense(expenseId))
			{
				Activity activity = this.Activity;
				ExpenseViewModel expenseModel = this.expenseListAdapter.ExpenseCollection.Where(e => e.Expense.ExpenseId == expenseId).FirstOrDefault();

				if (activity != null && expenseModel != null)
				{
					activity.RunOnUiThread(() =>
					{
						Data.Model.Expense expense = BriverenRepositoryService.GetExpense(expenseId, true);

						expenseModel.Expense = expense;
						this.expenseListAdapter.NotifyDataSetChanged();
					});
				}
			}
		}

		private void BriverenRepositoryService_OnExpenseAttributesUpdated(Guid expenseId, int[] attributeValueIds, int updatedOnSutc)
		{
			if (ListContainsExpense(expenseId))
			{
				Activity activity = this.Activity;
				ExpenseViewModel expenseModel = this.expenseListAdapter.ExpenseCollection.Where(e => e.Expense.ExpenseId == expenseId).FirstOrDefault();

				if (activity != null && expenseModel != null)
				{
					activity.RunOnUiThread(() =>
					{
						Data.Model.Expense expense = BriverenRepositoryService.GetExpense(expenseId, true);

						expenseModel.Expense = expense;
						this.expenseListAdapter.NotifyDataSetChanged();
					});
				}
			}
		}

		/// <summary>
		/// A new expense from the repository is inserted in date order when it is not already
		/// listed and passes the type and period filter. The header totals are updated afterwards.
		/// </summary>
		private void BriverenRepositoryService_OnExpenseAdded(Data.Model.Expense expense)
		{
			if (ListContainsExpense(expense.ExpenseId))
			{
				return;
			}

			if ((this.expenseType == ExpenseType.None
				|| this.expenseType == expense.ExpenseType)
				&& ((this.timePeriod == TimePeriod.AllTime
					|| (this.timePeriod != TimePeriod.AllTime
						&& this.fromSutc >= expense.SpentOnSutc
						&& this.toSutc <= expense.SpentOnSutc))))
			{
				AddToList(expense);
				RefreshStats();
			}
		}
		#endregion

		private void RefreshStats()
		{
			Data.Settings.AppSettings settings = AppEnvironmentService.Instance.GetAppSettings();
			Activity activity = this.Activity;

			if (activity != null)
			{
				activity.RunOnUiThread(() =>
				{
					// Accumulated in a long and converted to a display amount only once, after the
					// loop.
					long expenseSumBm = 0;
					
					foreach (ExpenseViewModel expense in this.expenseListAdapter.ExpenseCollection)
					{
						expenseSumBm += expense.Expense.TotalCostBm;
					}

					this.expenseCountTextView.Text = i18n.ExpensesFragment_TotalExpensesPlural.Pluralize(this.expenseListAdapter.ExpenseCollection.Count);
					string moneyFormat = expenseSumBm.ToDoubleMoney().FormatMoney(
						settings.CompanySettings.CurrencySettings.MoneyNumberFormat,
						settings.CompanySettings.CurrencySettings.CurrencyFormat,
						settings.CompanySettings.CurrencySettings.CurrencySymbol,
						true);
					this.expenseSumTextView.Text = string.Format("{0}", moneyFormat);
				});
			}
		}

		/// <summary>
		/// Looks up the view model first, then posts the removal to the UI thread. Nothing happens
		/// when the expense is not listed or no Activity is attached.
		/// </summary>
		private void RemoveFromList(Guid expenseId)
		{
			Activity activity = this.Activity;
			ExpenseViewModel expenseModel = this.expenseListAdapter.ExpenseCollection.Where(e => e.Expense.ExpenseId == expenseId).FirstOrDefault();

			if (activity != null && expenseModel != null)
			{
				activity.RunOnUiThread(() =>
				{
					this.expenseListAdapter.ExpenseCollection.Remove(expenseModel);
					this.expenseListAdapter.NotifyDataSetChanged();
				});
			}
		}

		/// <summary>
		/// Inserts a new view model while keeping a list ordered newest first.
		/// </summary>
		private void AddToList(Data.Model.Expense expense)
		{
			Activity activity = this.Activity;

			if (activity != null)
			{
				this.Activity.RunOnUiThread(() =>
				{
					// Re-checked on the UI thread, because several posted additions of the same
					// expense can be queued before any of them runs.
					if (ListContainsExpense(expense.ExpenseId))
						return;

					// Finds the nearest entry at or after the new date, that is, the
					// later-or-equal row with the smallest SpentOnSutc, and the new row goes right
					// after it. With dates 300, 200, 100 and a new 250, the match is 300 at index
					// 0, so 250 is inserted at index 1.
					ExpenseViewModel nextExpenseModel = this.expenseListAdapter.ExpenseCollection.Where(e => e.Expense.SpentOnSutc >= expense.SpentOnSutc).OrderBy(e => e.Expense.SpentOnSutc).FirstOrDefault();

					if (nextExpenseModel != null)
						this.expenseListAdapter.ExpenseCollection.Insert(this.expenseListAdapter.ExpenseCollection.IndexOf(nextExpenseModel) + 1, new ExpenseViewModel(activity, expense));
					else
					{
						// No later row exists, so the new expense is the newest. In a newest-first
						// list the closest earlier row is the current first one, so inserting at
						// its index puts the new row on top; a new 400 lands before 300. An empty
						// list falls through to Add.
						ExpenseViewModel previousExpenseModel = this.expenseListAdapter.ExpenseCollection.Where(e => e.Expense.SpentOnSutc <= expense.SpentOnSutc).OrderByDescending(e => e.Expense.SpentOnSutc).FirstOrDefault();

						if (previousExpenseModel != null)
							this.expenseListAdapter.ExpenseCollection.Insert(this.expenseListAdapter.ExpenseCollection.IndexOf(previousExpenseModel), new ExpenseViewModel(activity, expense));
						else
							this.expenseListAdapter.ExpenseCollection.Add(new ExpenseViewModel(activity, expense));
					}

					this.expenseListAdapter.NotifyDataSetChanged();
				});
			}
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater menuInflater)
		{
			menuInflater.Inflate(Resource.Menu.ExpensesFragment, menu);

			base.OnCreateOptionsMenu(menu, menuInflater);
		}

		/// <summary>
		/// Only the CSV export item is handled here; other items go to the base class.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.ExpensesFragmentMenu_ExportCsv:
					ExportAsCsv();
					return true;

				default:
					return base.OnOptionsItemSelected(item);
			}
		}

		/// <summary>
		/// Writes the expenses for the current type and range bounds to expenses.csv in a folder on
		/// external storage, using a background task. The file is then offered through a share
		/// chooser. Settings and the account Id are read before the task starts, so the task itself
		/// does not read the session.
		/// </summary>
		private void ExportAsCsv()
		{
			MeasurementUnitsEnum units = AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.MeasurementUnit;
			DecimalNumberFormat moneyNumberFormat = AppEnvironmentService.Instance.GetAppSettings().CompanySettings.CurrencySettings.MoneyNumberFormat;
			CurrencyFormat currencyFormat = AppEnvironmentService.Instance.GetAppSettings().CompanySettings.CurrencySettings.CurrencyFormat;
			string currencySymbol = AppEnvironmentService.Instance.GetAppSettings().CompanySettings.CurrencySettings.CurrencySymbol;

			Data.General.Session currentSession = AppEnvironmentService.Instance.CurrentSession;
			if (currentSession == null)
				return;

			Guid accountId = currentSession.AccountId;

			// The task throws NotSupportedException when external storage is not mounted, so that
			// the fault continuation can show the specific message.
			Task<string> exportTask = new Task<string>(() =>
			{
				string exportPath;

				if (Android.OS.Environment.ExternalStorageState != Android.OS.Environment.MediaMounted)
					throw new NotSupportedException(GetString(Resource.String.ExportedDataFragment_ExternalStorageUnavailable));

				string externalStoragePath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
				string exportFolderPath = System.IO.Path.Combine(externalStoragePath, "Prineren");

				if (!Directory.Exists(exportFolderPath))
					Directory.CreateDirectory(exportFolderPath);

				exportPath = System.IO.Path.Combine(exportFolderPath, "expenses.csv");

				// FileMode.Create overwrites any earlier export at the same path.
				using (Stream exportStream = new System.IO.FileInfo(exportPath).Open(FileMode.Create, FileAccess.Write))
				{
					BriverenRepositoryService.ExportExpensesToCsv(exportStream, units, moneyNumberFormat, currencyFormat, currencySymbol, accountId, this.expenseType,
						null, this.fromSutc, this.toSutc);

					exportStream.Close();
				}

				return exportPath;
			});

			// Runs only when the task faulted. The task's exception is an AggregateException, so
			// its inner exception decides between the storage-unavailable toast and the generic
			// export-error toast. No toast appears when the fragment has no Activity.
			exportTask.ContinueWith(t =>
			{
				Exception e = t.Exception.InnerException;

				Activity activity = Activity;

				if (e is NotSupportedException && activity != null)
				{
					activity.RunOnUiThread(() =>
					{
						Android.Widget.Toast.MakeText(activity, GetString(Resource.String.ExportedDataFragment_ExternalStorageUnavailable), Android.Widget.ToastLength.Short).Show();
					});
				}
				else if (activity != null)
				{
					activity.RunOnUiThread(() =>
					{
						Android.Widget.Toast.MakeText(activity, GetString(Resource.String.ExportedDataFragment_ExportError), Android.Widget.ToastLength.Short).Show();
					});
				}
			}, TaskContinuationOptions.OnlyOnFaulted);

			exportTask.ContinueWith(t =>
			{
				Activity activity = Activity;

				Intent intent = new Intent(Android.Content.Intent.ActionSend);
				intent.SetType("text/csv");
				Net.Uri uri = Net.Uri.Parse(string.Format("file://{0}", t.Result));
				intent.PutExtra(Intent.ExtraStream, uri);
				this.StartActivity(Intent.CreateChooser(intent, GetString(Resource.String.ExportedDataFragment_ExportIntentTitle)));

				if (activity != null)
				{
					activity.RunOnUiThread(() =>
					{
						Android.Widget.Toast.MakeText(activity, string.Format(GetString(Resource.String.ExportedDataFragment_ExportSuccessfull), t.Result), Android.Widget.ToastLength.Short).Show();
					});
				}
			}, TaskContinuationOptions.NotOnFaulted);

			// The task is created cold, so nothing runs until Start is called, after both
			// continuations have been attached.
			exportTask.Start();
		}
	}
}
