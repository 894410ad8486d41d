/*
 * Keeps each expense linked to the track group whose odometer range covers it, and exports
 * expenses as CSV. ReasssignTrackGroupExpenses works from a track group's side: it detaches
 * expenses whose odometer no longer fits and claims expenses within its range.
 * AssignTrackGroupToExpense works from a single expense's side. Both collect the affected track
 * group ids and raise OnTrackGroupExpensesUpdated for each, and neither takes `locker` itself. The
 * export writes a separator hint, a header and then one 17-field row per expense, reading assets
 * and attribute values along the way.
 */
#define MONO


using System;
using System.Collections.Generic;
using System.IO;
using Briveren.Client.Data.Model;
using Briveren.Client.Services.Db;
using Briveren.Client.Services.Logging;
using Briveren.Data.General;
using Expense = Briveren.Client.Data.Model.Expense;
using Measurement = Briveren.Data.General.Measurement;
using Briveren.Web;
using Briveren.Cyradex;
using Briveren.Client.Services.Core;
using System.Linq;
using System.Text;

namespace Briveren.Client.Services.Services
{
    public partial class BriverenRepositoryService
    {
        /// <summary>
        /// Called with a track group whose odometer range may have changed; it updates the expenses
        /// stored against it and those inside its range.
        /// </summary>
        private static void ReasssignTrackGroupExpenses(TrackGroup trackGroup)
        {
            // reassign expenses that are WRONGLY assigned to this track group
            var changedTrackGroups = new HashSet<Guid>();
            // Without an asset there is no odometer range to compare, so nothing changes and no
            // events fire.
            if (!trackGroup.AssetId.HasValue)
                return;
            // First pass: detach this group's expenses that lack neither asset nor odometer but
            // whose odometer no longer fits the group.
            foreach (var existingExpense in BriverenAppRepository.GetExpensesForTrackGroup(trackGroup.TrackGroupId))
            {
                if (!existingExpense.AssetId.HasValue || !existingExpense.Odometer.HasValue)
                    continue;
                if (OdometerFitsIntoTrackGroup(existingExpense.AssetId.Value, existingExpense.Odometer.Value, trackGroup))
                    continue;
                // Records the group being left so its listeners refresh.
                if (existingExpense.TrackGroupId.HasValue && !changedTrackGroups.Contains(existingExpense.TrackGroupId.Value))
                    changedTrackGroups.Add(existingExpense.TrackGroupId.Value);
                existingExpense.TrackGroupId = null;
                BriverenAppRepository.UpdateExpense(existingExpense);
            }
            // Second pass: expenses of the same asset whose odometer lies between OdometerStart
            // and OdometerEnd are moved into this group. The group's own id is passed to the query
            // as well.
            var expensesInTrackGroup = BriverenAppRepository.GetExpensesWithinOdometerRange(trackGroup.AssetId.Value, trackGroup.OdometerStart, trackGroup.OdometerEnd, trackGroup.TrackGroupId);
            foreach (var expense in expensesInTrackGroup)
            {

                // Both the previous group and this one are recorded. For example, an expense
                // moving from group A into group B raises events for A and B.
                if (expense.TrackGroupId.HasValue && !changedTrackGroups.Contains(expense.TrackGroupId.Value))
                    changedTrackGroups.Add(expense.TrackGroupId.Value);
                expense.TrackGroupId = trackGroup.TrackGroupId;
                if (expense.TrackGroupId.HasValue && !changedTrackGroups.Contains(expense.TrackGroupId.Value))
                    changedTrackGroups.Add(expense.TrackGroupId.Value);
                BriverenAppRepository.UpdateExpense(expense);
            }
            // Raised only after every expense update is saved, once per distinct group because a
            // HashSet collects them.
            foreach(var tgExpenseUpdated in changedTrackGroups)
            {
                FireOnTrackGroupExpensesUpdated(tgExpenseUpdated);
            }
        }
        /// <summary>
        /// Links one expense to the track group covering its odometer, saving it and notifying both
        /// the group it left and the group it joined.
        /// </summary>
        private static void AssignTrackGroupToExpense(Expense expense)
        {
            if (!expense.AssetId.HasValue)
            {
                // do nothing (Expense is not assigned to an asset)
                return;
            }
            if (!expense.Odometer.HasValue)
            {
                // do nothing (Expense does not have Odometer Specified)
                return;
            }

            if (expense.TrackGroupId.HasValue)
            {
                // current expense allready have TrackGroup Id. Do we need to update track group?
                var existingTrackGroup = GetTrackGroup(expense.TrackGroupId.Value,false,false);
                // A missing group, or one whose range no longer fits the odometer, falls through
                // to a fresh lookup.
                if (existingTrackGroup != null && OdometerFitsIntoTrackGroup(expense.AssetId.Value, expense.Odometer.Value, existingTrackGroup))
                {
                    // no changes
                    return;
                }
            }

            // should be updated

            // the previous Track Group loses this expense
            var previousTrackGroupId = expense.TrackGroupId;

            // Cleared before the lookup, so when no group covers the odometer the expense is saved
            // with no group at all.
            expense.TrackGroupId = null;
            // find suitable track group and add
            var trackGroupId = BriverenAppRepository.GetTrackGroupForOdometer(expense.AssetId.Value, expense.Odometer.Value);
            if (trackGroupId.HasValue)
            {
                expense.TrackGroupId = trackGroupId.Value;
            }
            // Example: an expense with no group whose odometer falls in group G's range is saved
            // with G, and one event fires for G.
            BriverenAppRepository.UpdateExpense(expense);
            if (previousTrackGroupId != null)
                FireOnTrackGroupExpensesUpdated(previousTrackGroupId.Value);
            if (trackGroupId.HasValue)
                FireOnTrackGroupExpensesUpdated(trackGroupId.Value);
        }
        /// <summary>
        /// Stream must be opened for write
        /// Accountname used for current user (if current user == account.CLientID->firstname will be displayed)
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="distanceUnits"></param>
        /// <param name="moneyNumberFormat"></param>
        /// <param name="currencyFormat"></param>
        /// <param name="currencySymbol"></param>
        /// <param name="accountId"></param>
        /// <param name="expenseType"></param>
        /// <param name="vehicleId"></param>
        /// <param name="fromSutc"></param>
        /// <param name="toSutc"></param>
        public static void ExportExpensesToCsv(Stream stream, MeasurementUnitsEnum distanceUnits, DecimalNumberFormat moneyNumberFormat, CurrencyFormat currencyFormat, string currencySymbol, Guid accountId, ExpenseType expenseType, int? vehicleId, int fromSutc, int toSutc)
        {
            // Runs entirely under `locker`. GetAttributeValue below takes the same lock again,
            // which works because Monitor locks are re-entrant on the same thread.
            lock (locker)
            {
                var exportForAccount = accountId;

                IEnumerable<Expense> expenses;
                expenses = GetExpenses(exportForAccount, null, expenseType, vehicleId, fromSutc, toSutc, true);

                // do not show client ID in account name
                string accountName = string.Empty;
                // A failed name lookup is swallowed and leaves the column empty. The same name
                // fills the Spent by column of every row.
                try
                {
                    accountName = GetAccount(AppEnvironmentService.Instance.CurrentSession.AccounClientId).FirstName;
                }
                catch (Exception)
                {
                }
                // Unit texts are worked out once per export from the given distance units and the
                // fuelling unit in the app settings.
                string assetDistanceUnits = Measurement.GetDistanceUnitText(distanceUnits, UnitLevel.Meter, false);
                var assetFuelUnit = Measurement.ToFuelVolumeUnit(AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.FuelingUnit);
                var assetConsumptionUnit = AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.FuelingUnit.GetText();
                // Disposing the StreamWriter also closes the caller's stream.
                using (var writer = new StreamWriter(stream, Encoding.UTF8)) // UTF8
                {
                    // Spreadsheet programs such as Excel read this line as the field separator;
                    // other CSV readers see it as an ordinary first row.
                    writer.WriteLine("sep=,");
                    // Seventeen columns. Each row below writes exactly seventeen fields in this
                    // order, passing true only on the last one.
                    writer.WriteLine("\"Type\",\"Spent on UTC\",\"Spent on LOCAL\",\"Spent by\",\"Vehicle\",\"Odometer\",\"Odometer unit\",\"Volume\",\"Volume unit\",\"Price per item\",\"Total price\",\"Full Tank\",\"Missed previous\",\"Fuel Consumption\",\"Fuel Consumption unit\",\"Note\",\"Tags\"");

                    foreach (Expense expense in expenses)
                    {
                        string assetName = string.Empty;
                        if (expense.AssetId.HasValue)
                        {
                            var asset = BriverenAppRepository.GetAsset(expense.AssetId.HasValue ? expense.AssetId.Value : 0);
                            if (asset != null)
                                assetName = asset.Name;

                        }

                        // Expense types other than these three get an empty Type cell.
                        switch (expense.ExpenseType)
                        {
                            case ExpenseType.FuelUp:
                                WriteCsvField(writer, "Fuel-up", false);
                                break;
                            case ExpenseType.Expense:
                                WriteCsvField(writer, "Expense", false);
                                break;
                            case ExpenseType.Service:
                                WriteCsvField(writer, "Service", false);
                                break;
                            default:
                                WriteCsvField(writer, string.Empty, false);
                                break;
                        }
                        // Uses the sortable "s" pattern with a literal Z appended.
                        WriteCsvField(writer, string.Format("{0}Z", expense.SpentOnUtc.ToString("s")), false);
                        // Converted with the machine's time zone and formatted with the current
                        // culture's default pattern.
                        WriteCsvField(writer, expense.SpentOnUtc.ToLocalTime().ToString(), false);
                        WriteCsvField(writer, accountName, false);
                        WriteCsvField(writer, assetName, false);
                        // A blank odometer still gets the unit text in the next column.
                        WriteCsvField(writer, !expense.Odometer.HasValue ? string.Empty : GetDistanceString(expense.Odometer.Value, distanceUnits), false);
                        WriteCsvField(writer, assetDistanceUnits, false);
                        if (expense.ExpenseType == ExpenseType.FuelUp)
                        {
                            // The stored volume is treated as litres, converted to the user's fuel
                            // unit and written with one decimal.
                            WriteCsvField(writer, expense.UnitCount.ConvertFuelVolume(FuelVolumeUnit.Liter, assetFuelUnit).ToString("F1"), false);
                            WriteCsvField(writer, assetFuelUnit.GetText(), false);
                            WriteCsvField(writer, expense.CostPerUnitDm.FormatMoney(moneyNumberFormat, currencyFormat, currencySymbol, false), false);
                        }
                        else
                        {
                            WriteCsvField(writer, string.Empty, false);
                            WriteCsvField(writer, string.Empty, false);
                            WriteCsvField(writer, string.Empty, false);
                        }
                        WriteCsvField(writer, expense.TotalCostBm.ToDoubleMoney().FormatMoney(moneyNumberFormat, currencyFormat, currencySymbol, true), false);
                        if (expense.ExpenseType == ExpenseType.FuelUp)
                        {
                            // Full Tank is 1 unless the fill-up was partial; Missed previous is 1
                            // only when a fill-up was missed.
                            WriteCsvField(writer, expense.IsPartialFillUp ? "0" : "1", false);
                            WriteCsvField(writer, expense.MissedPreviousFillUp ? "1" : "0", false);
                            WriteCsvField(writer, !expense.Consuption.HasValue ? string.Empty : expense.Consuption.Value.ToLocalConsumption().ToString("F1"), false);
                            WriteCsvField(writer, assetConsumptionUnit, false);
                        }
                        else
                        {
                            WriteCsvField(writer, string.Empty, false);
                            WriteCsvField(writer, string.Empty, false);
                            WriteCsvField(writer, string.Empty, false);
                            WriteCsvField(writer, string.Empty, false);
                        }
                        WriteCsvField(writer, expense.Note, false);
                        // Tags are joined with "|". Tag-type values contribute their name only,
                        // and any other value contributes "AttributeName:ValueName". For example,
                        // tag T and value V of attribute A give "T|A:V".
                        if (expense.AttributeValueIds != null && expense.AttributeValueIds.Count() > 0)
                        {
                            string tags = string.Empty;

                            int[] avIds = expense.AttributeValueIds.ToArray();

                            for (int ix = 0; ix < avIds.Length; ix++)
                            {
                                // The separator goes before every entry after the first, so there
                                // is no leading or trailing "|".
                                if (ix > 0)
                                    tags += "|";

                                // An id missing from the attribute cache throws
                                // KeyNotFoundException here and stops the export.
                                var av = GetAttributeValue(avIds[ix]);
                                if (av.Attribute.AttributeType == AttributeType.Tag)
                                {
                                    tags += av.Name;
                                    continue;
                                }

                                tags += string.Format("{0}:{1}", av.Attribute.Name, av.Name);
                            }

                            WriteCsvField(writer, tags, true);

                        }
                        else
                        {
                            WriteCsvField(writer, string.Empty, true);
                        }
                    }
                    writer.Flush();
                }
            }
        }

        #region Events
        /// <summary>
        /// Each Fire helper copies the event delegate to a local before the null check, so a
        /// concurrent unsubscribe cannot turn the invocation into a null call.
        /// </summary>
        private static void FireOnExpenseAdded(Expense expense)
        {
            OnExpenseAddedHandler handler = OnExpenseAdded;
            if (handler != null) handler(expense);
        }
        private static void FireOnExpenseMovedToTrash(Guid expenseId)
        {
            OnExpenseUpdatedHandler handler = OnExpenseMovedToTrash;
            if (handler != null) handler(expenseId);
        }

        private static void FireOnFuelUpConsumptionUpdated(Guid expenseId, int assetId)
        {
            OnFuelUpConsumptionUpdatedHandler handler = OnFuelUpConsumptionUpdated;
            if (handler != null) handler(expenseId, assetId);
        }

        /// <summary>
        /// Called by both track group helpers, once for each affected group id.
        /// </summary>
        private static void FireOnTrackGroupExpensesUpdated(Guid trackGroupId)
        {
            OnTrackGroupExpensesUpdatedHandler handler = OnTrackGroupExpensesUpdated;
            if (handler != null) handler(trackGroupId);
        }
        #endregion Events
    }
}
