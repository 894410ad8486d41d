/*
 * Edits, adds and trashes expenses in the client store under the shared locker, and keeps derived
 * fuel consumption and service schedules in step with each change. Every write follows the same
 * path: change the expense, move the changed field's own UpdatedOnSutc stamp strictly forward, log
 * a trip book change, persist through BriverenAppRepository, then recompute derived data. Events
 * are fired last, after the store holds the new values. For fill-ups,
 * PrecalculateConsumptionColumns rescans one asset's fill-ups on both sides of an odometer reading
 * and rewrites distance, units and cost since the previous fill-up and since the last full tank.
 * That method takes no lock itself, and every shown caller holds locker when calling it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briveren.Client.Data.Model;
using Briveren.Client.Services.Db;
using Briveren.Cyradex;
using Briveren.Client.Services.Model;
using Briveren.Data.General;

namespace Briveren.Client.Services.Services
{
    public partial class BriverenRepositoryService
    {
        /// <summary>
        /// Merges freshExpense into the stored copy field by field: only fields that differ are
        /// copied, stamped, logged to the trip book and announced. The stored expense must exist,
        /// since its members are read without a null check. ExpenseType is never copied from
        /// freshExpense, so the stored type decides every fill-up branch.
        /// </summary>
        public static void UpdateExpense(Expense freshExpense)
        {
            // The lock covers the whole edit, so no other locked repository call runs between the
            // field writes, the save, the recalculations and the events.
            lock (locker)
            {
                // One flag per event fired at the end; they hold back all notifications until the
                // store is updated and recomputed.
                var assetChanged = false;
                var odometerChanged = false;
                var costsChanged = false;
                var spentOnChanged = false;
                var isPartialFillUpChanged = false;
                var missedPreviousFillUpChanged = false;
                var attributesChanged = false;
                var noteChanged = false;
                var trackGroupChanged = false;
                // Asset and odometer pairs around which fill-up consumption is rescanned after
                // saving. The same pair can be added several times, and each duplicate simply runs
                // the scan again.
                List<Tuple<int, long>> fillUpAssetsAroundOdometer = new List<Tuple<int, long>>();

                // The result is edited in place and written back with a single UpdateExpense call
                // after all fields are merged.
                Expense currentExpense = BriverenRepositoryService.GetExpense(freshExpense.ExpenseId, true);

                // Snapshot taken before any field is overwritten, for the cross-asset rescan after
                // saving.
                var oldAssetId = currentExpense.AssetId;
                var oldOdometer = currentExpense.Odometer;
                var newAssetId = freshExpense.AssetId;
                var newOdometer = freshExpense.Odometer;

                Tuple<int, List<AttributeValue>> serviceAttributes = null;

                // Service attributes are captured against the old asset before AssetId is
                // overwritten, so the schedule of the asset the service leaves can be rebuilt.
                // Reading AssetId.Value means a stored service expense must have an asset.
                if (currentExpense.ExpenseType == ExpenseType.VehicleService)
                {
                    var attributes = currentExpense.ServiceAttributeValues == null ? null : currentExpense.ServiceAttributeValues.ToList();
                    serviceAttributes = new Tuple<int, List<AttributeValue>>(currentExpense.AssetId.Value, attributes);
                }
                // An asset or odometer change also sets trackGroupChanged, so the expense is
                // reassigned to a track group after saving.
                if (currentExpense.AssetId != freshExpense.AssetId)
                {
                    trackGroupChanged = true;
                    currentExpense.AssetId = freshExpense.AssetId;
                    var now = Time.Now;
                    // Per-field stamps must strictly grow. With a stored 500 and now 480 the stamp
                    // becomes 501; with a stored 400 and now 480 it becomes 480. The trip book
                    // entry still carries now. Every other field below uses the same rule.
                    currentExpense.AssetUpdatedOnSutc = currentExpense.AssetUpdatedOnSutc < now ? now : currentExpense.AssetUpdatedOnSutc + 1;

                    BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem { ChangeType = TripBookChangeType.ExpenseMoveAssetId, ExpenseId = freshExpense.ExpenseId, UpdatedOnSutc = now });
                    assetChanged = true;
                }
                if (currentExpense.Odometer != freshExpense.Odometer)
                {
                    trackGroupChanged = true;
                    // Records the fill-up's position before the odometer moves, and the next check
                    // records the new one, so both neighbourhoods get rescanned. Because AssetId
                    // was already copied above, both entries use the current asset. The rescan of
                    // the old asset is done by the asset-change block after saving.
                    if (currentExpense.ExpenseType == ExpenseType.FuelUp && currentExpense.Odometer.HasValue)
                        fillUpAssetsAroundOdometer.Add(new Tuple<int, long>(currentExpense.AssetId.Value, currentExpense.Odometer.Value));
                    currentExpense.Odometer = freshExpense.Odometer;
                    if (currentExpense.ExpenseType == ExpenseType.FuelUp && currentExpense.Odometer.HasValue)
                        fillUpAssetsAroundOdometer.Add(new Tuple<int, long>(currentExpense.AssetId.Value, currentExpense.Odometer.Value));

                    var now = Time.Now;
                    currentExpense.OdometerUpdatedOnSutc = currentExpense.OdometerUpdatedOnSutc < now ? now : currentExpense.OdometerUpdatedOnSutc + 1;

                    BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem { ChangeType = TripBookChangeType.ExpenseOdometer, ExpenseId = freshExpense.ExpenseId, UpdatedOnSutc = now });
                    odometerChanged = true;
                }
                // TotalCostBm, CostPerUnitDm and UnitCount share costsChanged, so any mix of them
                // fires one costs event.
                if (currentExpense.TotalCostBm != freshExpense.TotalCostBm)
                {
                    currentExpense.TotalCostBm = freshExpense.TotalCostBm;
                    var now = Time.Now;
                    currentExpense.TotalCostBmUpdatedOnSutc = currentExpense.TotalCostBmUpdatedOnSutc < now ? now : currentExpense.TotalCostBmUpdatedOnSutc + 1;
                    BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem { ChangeType = TripBookChangeType.ExpenseTotalCostBm, ExpenseId = freshExpense.ExpenseId, UpdatedOnSutc = now });
                    costsChanged = true;
                }
                if (currentExpense.CostPerUnitDm != freshExpense.CostPerUnitDm)
                {
                    currentExpense.CostPerUnitDm = freshExpense.CostPerUnitDm;
                    var now = Time.Now;
                    currentExpense.CostPerUnitDmUpdatedOnSutc = currentExpense.CostPerUnitDmUpdatedOnSutc < now ? now : currentExpense.CostPerUnitDmUpdatedOnSutc + 1;
                    BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem { ChangeType = TripBookChangeType.ExpensePricePerUnit, ExpenseId = freshExpense.ExpenseId, UpdatedOnSutc = now });
                    costsChanged = true;
                }
                if (currentExpense.UnitCount != freshExpense.UnitCount)
                {
                    currentExpense.UnitCount = freshExpense.UnitCount;
                    // The unit count feeds the units summed since the last full tank, so the
                    // fill-up's own position is rescanned.
                    if (currentExpense.ExpenseType == ExpenseType.FuelUp && currentExpense.Odometer.HasValue)
                        fillUpAssetsAroundOdometer.Add(new Tuple<int, long>(currentExpense.AssetId.Value, currentExpense.Odometer.Value));
                    var now = Time.Now;
                    currentExpense.UnitCountUpdatedOnSutc = currentExpense.UnitCountUpdatedOnSutc < now ? now : currentExpense.UnitCountUpdatedOnSutc + 1;
                    BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem { ChangeType = TripBookChangeType.ExpenseUnitCount, ExpenseId = freshExpense.ExpenseId, UpdatedOnSutc = now });
                    costsChanged = true;
                }
                if (currentExpense.SpentOnUtc != freshExpense.SpentOnUtc)
                {
                    currentExpense.SpentOnUtc = freshExpense.SpentOnUtc;
                    var now = Time.Now;
                    currentExpense.SpentOnUpdatedOnSutc = currentExpense.SpentOnUpdatedOnSutc < now ? now : currentExpense.SpentOnUpdatedOnSutc + 1;
                    BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem { ChangeType = TripBookChangeType.ExpenseTimeSpent, ExpenseId = freshExpense.ExpenseId, UpdatedOnSutc = now });
                    spentOnChanged = true;
                }
                if (currentExpense.IsPartialFillUp != freshExpense.IsPartialFillUp)
                {
                    currentExpense.IsPartialFillUp = freshExpense.IsPartialFillUp;
                    // Partial or full decides where full-tank runs start and end, so neighbouring
                    // fill-ups need recomputing.
                    if (currentExpense.ExpenseType == ExpenseType.FuelUp && currentExpense.Odometer.HasValue)
                        fillUpAssetsAroundOdometer.Add(new Tuple<int, long>(currentExpense.AssetId.Value, currentExpense.Odometer.Value));
                    var now = Time.Now;
                    currentExpense.IsPartialFillUpUpdatedOnSutc = currentExpense.IsPartialFillUpUpdatedOnSutc < now ? now : currentExpense.IsPartialFillUpUpdatedOnSutc + 1;
                    BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem { ChangeType = TripBookChangeType.ExpenseIsPartialFillUp, ExpenseId = freshExpense.ExpenseId, UpdatedOnSutc = now });
                    isPartialFillUpChanged = true;
                }
                if (currentExpense.MissedPreviousFillUp != freshExpense.MissedPreviousFillUp)
                {
                    currentExpense.MissedPreviousFillUp = freshExpense.MissedPreviousFillUp;
                    // The missed flag decides whether units and cost are kept or cleared up to the
                    // next full tank.
                    if (currentExpense.ExpenseType == ExpenseType.FuelUp && currentExpense.Odometer.HasValue)
                        fillUpAssetsAroundOdometer.Add(new Tuple<int, long>(currentExpense.AssetId.Value, currentExpense.Odometer.Value));
                    var now = Time.Now;
                    currentExpense.MissedPreviousFillUpUpdatedOnSutc = currentExpense.MissedPreviousFillUpUpdatedOnSutc < now ? now : currentExpense.MissedPreviousFillUpUpdatedOnSutc + 1;
                    BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem { ChangeType = TripBookChangeType.ExpenseMissedPreviousFillUp, ExpenseId = freshExpense.ExpenseId, UpdatedOnSutc = now });
                    missedPreviousFillUpChanged = true;
                }
                // When the id sets differ under IsEqualTo, the mapping rows are replaced as a
                // whole. All of the expense's mappings are deleted, then the new set is added, so
                // the order of the two calls matters.
                if (!currentExpense.AttributeValueIds.IsEqualTo(freshExpense.AttributeValueIds))
                {
                    currentExpense.AttributeValueIds = freshExpense.AttributeValueIds;
                    var now = Time.Now;
                    currentExpense.AttributesUpdatedOnSutc = currentExpense.AttributesUpdatedOnSutc < now ? now : currentExpense.AttributesUpdatedOnSutc + 1;
                    BriverenAppRepository.DeleteAllExpenseAttributeValuesMappings(currentExpense.ExpenseId);
                    BriverenAppRepository.AddExpenseAttributeValuesToDb(currentExpense, currentExpense.AttributeValueIds.ToArray());

                    BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem { ChangeType = TripBookChangeType.ExpenseAttributes, ExpenseId = freshExpense.ExpenseId, UpdatedOnSutc = now });
                    attributesChanged = true;
                }
                if (currentExpense.Note != freshExpense.Note)
                {
                    currentExpense.Note = freshExpense.Note;
                    var now = Time.Now;
                    currentExpense.NoteUpdatedOnSutc = currentExpense.NoteUpdatedOnSutc < now ? now : currentExpense.NoteUpdatedOnSutc + 1;
                    BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem { ChangeType = TripBookChangeType.ExpenseNote, ExpenseId = freshExpense.ExpenseId, UpdatedOnSutc = now });
                    noteChanged = true;
                }

                // Saved before any recalculation, because PrecalculateConsumptionColumns reads
                // fill-up segments from BriverenAppRepository and must see the new asset, odometer
                // and flags.
                BriverenAppRepository.UpdateExpense(currentExpense);

                // When the asset changed, the old and the new position are
                // recalculated here, each only if it has both an asset and an odometer.
                if (currentExpense.ExpenseType == ExpenseType.FuelUp
                    && oldAssetId != newAssetId)
                {
                    if (oldAssetId.HasValue && oldOdometer.HasValue)
                    {
                        PrecalculateConsumptionColumns(oldAssetId.Value, oldOdometer.Value);
                    }
                    if (newAssetId.HasValue && newOdometer.HasValue)
                    {
                        PrecalculateConsumptionColumns(newAssetId.Value,newOdometer.Value);
                    }
                }

                // Only asset or odometer changes set trackGroupChanged, so other edits leave the
                // track group assignment as it is.
                if(trackGroupChanged)
                    AssignTrackGroupToExpense(currentExpense);
                if (currentExpense.ExpenseType == ExpenseType.FuelUp)
                {
                    // Each recorded position is rescanned on the asset stored with it, after the
                    // cross-asset pass above.
                    foreach (var fillUpData in fillUpAssetsAroundOdometer)
                    {
                        PrecalculateConsumptionColumns(fillUpData.Item1, fillUpData.Item2);
                    }
                }

                // Depends on the stored expense also being a service, since serviceAttributes is
                // filled only in that case and is read here without a null check.
                if (freshExpense.ExpenseType == ExpenseType.VehicleService)
                {
                    // Same asset: old and new attribute values are merged and rebuilt in one call,
                    // so an attribute the edit removed is also recomputed. For example, old {A,B}
                    // and new {B,C} give A,B,B,C, and Distinct trims repeats as AttributeValue
                    // equality defines them.
                    if (serviceAttributes.Item1 == freshExpense.AssetId.Value)
                    {
                        var mergedAttributes = serviceAttributes.Item2 ?? new List<AttributeValue>();
                        if (freshExpense.ServiceAttributeValues != null)
                            mergedAttributes.AddRange(freshExpense.ServiceAttributeValues);
                        BriverenRepositoryService.RecalculateLastNextServicesSchedule(freshExpense.AssetId.Value, mergedAttributes.Distinct());
                    }
                    else
                    {
                        // Asset changed: the old asset is rebuilt for the attributes the service
                        // had there, and the new asset for its new attributes.
                        BriverenRepositoryService.RecalculateLastNextServicesSchedule(serviceAttributes.Item1, serviceAttributes.Item2);
                        BriverenRepositoryService.RecalculateLastNextServicesSchedule(freshExpense.AssetId.Value, freshExpense.ServiceAttributeValues);
                    }
                }

                // Events fire after saving and all recomputation, in this fixed order. The
                // attributes event carries the new ids and their stamp.
                if (assetChanged)
                    FireOnExpenseUpdatedHandler(OnExpenseAssetUpdated, freshExpense.ExpenseId);
                if (odometerChanged)
                    FireOnExpenseUpdatedHandler(OnExpenseOdometerUpdated, freshExpense.ExpenseId);
                if (costsChanged)
                    FireOnExpenseUpdatedHandler(OnExpenseCostsUpdated, freshExpense.ExpenseId);
                if (spentOnChanged)
                    FireOnExpenseUpdatedHandler(OnExpenseSpentOnUpdated, freshExpense.ExpenseId);
                if (isPartialFillUpChanged)
                    FireOnExpenseUpdatedHandler(OnExpenseIsPartialFillUpUpdated, freshExpense.ExpenseId);
                if (missedPreviousFillUpChanged)
                    FireOnExpenseUpdatedHandler(OnExpenseMissedPreviousFillUpUpdated, freshExpense.ExpenseId);
                if (attributesChanged)
                    FireOnExpenseAttributesUpdated(freshExpense.ExpenseId, currentExpense.AttributeValueIds, currentExpense.AttributesUpdatedOnSutc);
                if (noteChanged)
                    FireOnExpenseUpdatedHandler(OnExpenseNoteUpdated, freshExpense.ExpenseId);
            }
        }

        /// <summary>
        /// Creates an expense of type Other with no fuel data: both flags false, zero units and
        /// unit cost. The caller becomes both creator and spender. It is inserted, given a track
        /// group, logged as added and announced, in that order, and no derived data is recomputed.
        /// </summary>
        public static void AddExpense(Guid accountId, int? assetId, long? odometer, long totalCostBm, Int32 spentOnSutc, string note, int[] attributeValueIds)
        {
            lock (locker)
            {
                // A fresh Guid per call, so repeated calls always add separate expenses.
                var expense = new Briveren.Client.Data.Model.Expense()
                {
                    ExpenseId = Guid.NewGuid(),
                    InstallationId = myInstallationId,
                    ExpenseType = ExpenseType.Other,
                    CreatedByAccountId = accountId,
                    CreatedOnSutc = Time.Now,
                    SpentByAccountId = accountId,
                    SpentOnSutc = spentOnSutc,
                    AssetId = assetId,
                    Odometer = odometer,
                    IsPartialFillUp = false,
                    MissedPreviousFillUp = false,
                    TotalCostBm = totalCostBm,
                    UnitCount = 0,
                    CostPerUnitDm = 0,
                    Note = note,
                    IsInTrash = false,
                    AttributeValueIds = attributeValueIds,
                };
                BriverenAppRepository.InsertExpense(expense);

                AssignTrackGroupToExpense(expense);

                // update trip book
                BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem { ChangeType = TripBookChangeType.ExpenseAdded, ExpenseId = expense.ExpenseId, UpdatedOnSutc = Time.Now });

                // call handlers
                FireOnExpenseAdded(expense);
            }
        }

        /// <summary>
        /// Same flow as AddExpense, but typed FuelUp with the fuel fields from the caller. assetId
        /// and odometer are not nullable here, which lets the rescan read their values directly.
        /// </summary>
        public static void AddFuelUp(Guid accountId, int assetId, long odometer, bool isPartialFuelUp, bool missedPreviousFillUp, long totalCostBm, double unitCount, double costPerUnitDm, Int32 spentOnSutc, string note, int[] attributeValueIds)
        {
            lock (locker)
            {
                var expense = new Briveren.Client.Data.Model.Expense()
                {
                    ExpenseId = Guid.NewGuid(),
                    InstallationId = myInstallationId,
                    ExpenseType = ExpenseType.FuelUp,
                    CreatedByAccountId = accountId,
                    CreatedOnSutc = Time.Now,
                    SpentByAccountId = accountId,
                    SpentOnSutc = spentOnSutc,
                    AssetId = assetId,
                    Odometer = odometer,
                    IsPartialFillUp = isPartialFuelUp,
                    MissedPreviousFillUp = missedPreviousFillUp,
                    TotalCostBm = totalCostBm,
                    UnitCount = unitCount,
                    CostPerUnitDm = costPerUnitDm,
                    Note = note,
                    IsInTrash = false,
                    AttributeValueIds = attributeValueIds,
                };
                BriverenAppRepository.InsertExpense(expense);

                AssignTrackGroupToExpense(expense);

                // update trip book
                BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem { ChangeType = TripBookChangeType.ExpenseAdded, ExpenseId = expense.ExpenseId, UpdatedOnSutc = Time.Now });

                // The type was set to FuelUp just above, so the neighbouring fill-ups are always
                // rescanned around the new odometer. This happens after insertion, since the scan
                // reads fill-ups from the store.
                if (expense.ExpenseType == ExpenseType.FuelUp)
                    BriverenRepositoryService.PrecalculateConsumptionColumns(expense.AssetId.Value, expense.Odometer.Value);
                // call handlers
                FireOnExpenseAdded(expense);
            }
        }

        /// <summary>
        /// Adds a VehicleService expense. The service schedule is rebuilt only when
        /// ServiceAttributeValues, read back from the new expense, is non-empty. That rebuild reads
        /// AssetId.Value, so an asset is required whenever service attribute values are present.
        /// </summary>
        public static void AddVehicleService(Guid accountId, int? assetId, long? odometer, long totalCostBm, Int32 spentOnSutc, string note, int[] attributeValueIds)
        {
            lock (locker)
            {
                var expense = new Briveren.Client.Data.Model.Expense()
                {
                    ExpenseId = Guid.NewGuid(),
                    InstallationId = myInstallationId,
                    ExpenseType = ExpenseType.VehicleService,
                    CreatedByAccountId = accountId,
                    CreatedOnSutc = Time.Now,
                    SpentByAccountId = accountId,
                    SpentOnSutc = spentOnSutc,
                    AssetId = assetId,
                    Odometer = odometer,
                    IsPartialFillUp = false,
                    MissedPreviousFillUp = false,
                    TotalCostBm = totalCostBm,
                    UnitCount = 0,
                    CostPerUnitDm = 0,
                    Note = note,
                    IsInTrash = false,
                    AttributeValueIds = attributeValueIds,
                };
                BriverenAppRepository.InsertExpense(expense);

                AssignTrackGroupToExpense(expense);

                // update trip book
                BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem { ChangeType = TripBookChangeType.ExpenseAdded, ExpenseId = expense.ExpenseId, UpdatedOnSutc = Time.Now });

                if (expense.ServiceAttributeValues != null && expense.ServiceAttributeValues.Count() > 0)
                {
                    BriverenRepositoryService.RecalculateLastNextServicesSchedule(expense.AssetId.Value, expense.ServiceAttributeValues);
                }
                // call handlers
                FireOnExpenseAdded(expense);
            }
        }

        /// <summary>
        /// Trashes an expense by setting its flag rather than deleting the row. An unknown id
        /// returns with no side effects. The flag is saved before the fill-up rescan and the
        /// schedule rebuild around the expense. The trash event fires before the track group event,
        /// which is sent only if the expense had a group.
        /// </summary>
        public static void MoveExpenseToTrash(Guid expenseId)
        {
            lock (locker)
            {
                var expense = GetExpense(expenseId, true);
                if (expense == null)
                {
                    return;
                }

                var now = Time.Now;
                // The same strictly growing stamp rule as in UpdateExpense.
                expense.IsInTrashUpdatedOnSutc = expense.IsInTrashUpdatedOnSutc < now ? now : expense.IsInTrashUpdatedOnSutc + 1;
                expense.IsInTrash = true;
                BriverenAppRepository.UpdateExpense(expense);

                // update trip book
                BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem { ChangeType = TripBookChangeType.ExpenseMovedToTrash, ExpenseId = expenseId, UpdatedOnSutc = now });

                // The rescan needs a position, so a fill-up without an odometer is not rescanned.
                if (expense.ExpenseType == ExpenseType.FuelUp && expense.Odometer.HasValue)
                    PrecalculateConsumptionColumns(expense.AssetId.Value, expense.Odometer.Value);
                if (expense.ExpenseType == ExpenseType.VehicleService)
                    if (expense.ServiceAttributeValues != null && expense.ServiceAttributeValues.Count() > 0)
                    {
                        BriverenRepositoryService.RecalculateLastNextServicesSchedule(expense.AssetId.Value, expense.ServiceAttributeValues);
                    }
                // call handlers
                FireOnExpenseMovedToTrash(expenseId);
                if (expense.TrackGroupId.HasValue)
                {
                    FireOnTrackGroupExpensesUpdated(expense.TrackGroupId.Value);
                }
            }
        }

        /// <summary>
        /// A read passed straight to the repository, under the same lock as the writers.
        /// </summary>
        public static Double? GetAverageConsumption(int assetId)
        {
            lock (locker)
            {
                return BriverenAppRepository.GetAverageConsumption(assetId);
            }
        }

        /// <summary>
        /// Passed straight to the repository under the lock, like GetAverageConsumption.
        /// </summary>
        public static IEnumerable<Briveren.Client.Data.Model.Expense> GetExpensesWithTemporaryConsumptionCalculation()
        {
            lock (locker)
            {
                return BriverenAppRepository.GetExpensesWithTemporaryConsumptionCalculation();
            }
        }
        #region Local methods

        /// <summary>
        /// Recomputes the consumption columns of the asset's fill-ups on both sides of
        /// aroundOdometer and saves only those whose values changed.
        /// </summary>
        private static void PrecalculateConsumptionColumns(int assetId, long aroundOdometer)
        {
            // Collects each changed expense once, so it is saved and announced once even if
            // several of its columns moved.
            var updatedExpensesHashset = new HashSet<Expense>();

            // The down segment is filtered to fill-ups with an odometer before merging, because
            // the loop dereferences Odometer.Value, and to those the up segment lacks: both
            // segments start with the fill-up at aroundOdometer. The up segment is used as returned.
            var fillUpSegmentDown = BriverenAppRepository.GetFillUpSegmentDown(assetId, aroundOdometer);

            var list = BriverenAppRepository.GetFillUpSegmentUp(assetId, aroundOdometer);
            var fillUpSegment = new List<Expense>();
            if (list != null && list.Length > 0)
                fillUpSegment.AddRange(list);
            if (fillUpSegmentDown != null && fillUpSegmentDown.Length > 0)
                fillUpSegment.AddRange(fillUpSegmentDown.Where(f => f.ExpenseType == ExpenseType.FuelUp && f.Odometer.HasValue && !fillUpSegment.Any(u => u.ExpenseId == f.ExpenseId)));

            Expense mostRecentFillUpWithFullTank;
            Expense previousFillUp;
            bool missedPreviousFillUp;
            double litersSinceLastFullTank;
            long totalCostSinceLastFullTank;

            // An empty merged segment leaves nothing to write, and the save loop below then does
            // nothing.
            if (fillUpSegment != null && fillUpSegment.Count > 0)
            {
                if (fillUpSegment != null && fillUpSegment.Count > 0)
                {
                    // Running state of the scan: the last full-tank fill-up, the fill-up just
                    // before the current one, whether a missed fill-up was seen since that full
                    // tank, and the units and cost summed since it.
                    mostRecentFillUpWithFullTank = null;
                    previousFillUp = null;
                    missedPreviousFillUp = false;
                    litersSinceLastFullTank = 0;
                    totalCostSinceLastFullTank = 0;
                    // Reversing yields ascending odometer order, since each distance is the
                    // current odometer minus the previous one. Example: full at 1000, partial at
                    // 1200 with 20 units, full at 1500 with 30 units. This gives distances 200 and
                    // 300, clears the partial's full-tank columns, and gives the full at 1500 a
                    // distance of 500 and 50 units since the last full tank.
                    foreach (var fillUp in fillUpSegment.ToArray().Reverse())
                    {
                        // Stays set until the next full tank resets it, so one missed fill-up
                        // voids units and cost for the whole run.
                        if (fillUp.MissedPreviousFillUp)
                            missedPreviousFillUp = true;

                        // The first fill-up scanned has no predecessor, so the loop writes none of
                        // its columns.
                        if (previousFillUp != null)
                        {
                            // An odometer difference narrowed to int. Every fill-up here needs an
                            // odometer, which the down-segment filter ensures for its part.
                            var distanceSinceLastFillUp = (int)(fillUp.Odometer.Value - previousFillUp.Odometer.Value);
                            if (fillUp.DistanceSinceLastFillUp != distanceSinceLastFillUp)
                            {
                                fillUp.DistanceSinceLastFillUp = distanceSinceLastFillUp;
                                if (!updatedExpensesHashset.Contains(fillUp))
                                    updatedExpensesHashset.Add(fillUp);
                            }

                            // The sums include the current fill-up's own units and cost. Amounts
                            // summed before the first full tank are discarded by the reset below.
                            litersSinceLastFullTank += fillUp.UnitCount;
                            totalCostSinceLastFullTank += fillUp.TotalCostBm;
                        }

                        // Full-tank columns are set only once an earlier full tank exists in the
                        // scan.
                        if (mostRecentFillUpWithFullTank != null)
                        {
                            if (fillUp.IsPartialFillUp == false)
                            {
                                var distanceSinceLastFullTank = (int)(fillUp.Odometer.Value - mostRecentFillUpWithFullTank.Odometer.Value);
                                if (fillUp.DistanceSinceLastFullTank != distanceSinceLastFullTank)
                                {
                                    fillUp.DistanceSinceLastFullTank = distanceSinceLastFullTank;
                                    if (!updatedExpensesHashset.Contains(fillUp))
                                        updatedExpensesHashset.Add(fillUp);
                                }

                                // Units and cost are kept only when no fill-up was marked missed
                                // since the last full tank. Otherwise they are cleared, while the
                                // distance is still stored.
                                if (!missedPreviousFillUp)
                                {
                                    if (litersSinceLastFullTank != fillUp.LitersSinceLastFullTank)
                                    {
                                        fillUp.LitersSinceLastFullTank = litersSinceLastFullTank;
                                        if (!updatedExpensesHashset.Contains(fillUp))
                                        {
                                            updatedExpensesHashset.Add(fillUp);
                                        }
                                    }
                                    if (totalCostSinceLastFullTank != fillUp.TotalCostSinceLastFullTankBm)
                                    {
                                        fillUp.TotalCostSinceLastFullTankBm = totalCostSinceLastFullTank;
                                        if (!updatedExpensesHashset.Contains(fillUp))
                                        {
                                            updatedExpensesHashset.Add(fillUp);
                                        }
                                    }
                                }
                                else
                                {
                                    if (fillUp.LitersSinceLastFullTank.HasValue)
                                    {
                                        fillUp.LitersSinceLastFullTank = null;
                                        if (!updatedExpensesHashset.Contains(fillUp))
                                        {
                                            updatedExpensesHashset.Add(fillUp);
                                        }
                                    }
                                    if (fillUp.TotalCostSinceLastFullTankBm.HasValue)
                                    {
                                        fillUp.TotalCostSinceLastFullTankBm = null;
                                        if (!updatedExpensesHashset.Contains(fillUp))
                                        {
                                            updatedExpensesHashset.Add(fillUp);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A partial fill-up does not close a full-tank run, so all three
                                // full-tank columns are cleared.
                                if (fillUp.DistanceSinceLastFullTank.HasValue)
                                {
                                    fillUp.DistanceSinceLastFullTank = null;
                                    if (!updatedExpensesHashset.Contains(fillUp))
                                    {
                                        updatedExpensesHashset.Add(fillUp);
                                    }
                                }
                                if (fillUp.LitersSinceLastFullTank.HasValue)
                                {
                                    fillUp.LitersSinceLastFullTank = null;
                                    if (!updatedExpensesHashset.Contains(fillUp))
                                    {
                                        updatedExpensesHashset.Add(fillUp);
                                    }
                                }
                                if (fillUp.TotalCostSinceLastFullTankBm.HasValue)
                                {
                                    fillUp.TotalCostSinceLastFullTankBm = null;
                                    if (!updatedExpensesHashset.Contains(fillUp))
                                    {
                                        updatedExpensesHashset.Add(fillUp);
                                    }
                                }
                            }
                        }
                        // A full tank becomes the new anchor only after its own columns were
                        // computed against the previous anchor. Resetting earlier would give it a
                        // zero distance and zero sums.
                        if (fillUp.IsPartialFillUp == false)
                        {
                            mostRecentFillUpWithFullTank = fillUp;
                            missedPreviousFillUp = false;
                            litersSinceLastFullTank = 0;
                            totalCostSinceLastFullTank = 0;
                        }

                        previousFillUp = fillUp;
                    }

                    // When the down segment is empty or has no fill-up exactly at aroundOdometer,
                    // the nearest fill-up above aroundOdometer has its full-tank columns cleared,
                    // whatever the loop computed. In the descending merged order, that fill-up is
                    // the last entry with a higher odometer.
                    if((fillUpSegmentDown == null || fillUpSegmentDown.Length <= 0) || !fillUpSegmentDown.Where(item => item.Odometer == aroundOdometer).Any())
                    {
                        //  down segment doesnt contain fillup before up segment
                        var lastExpense = fillUpSegment.Where(item => item.Odometer > aroundOdometer).LastOrDefault();
                        if (lastExpense != null)
                        {
                            lastExpense.DistanceSinceLastFullTank = null;
                            lastExpense.LitersSinceLastFullTank = null;
                            lastExpense.TotalCostSinceLastFullTankBm = null;
                            if (!updatedExpensesHashset.Contains(lastExpense))
                                updatedExpensesHashset.Add(lastExpense);
                        }
                    }
                    // With no down segment, the lowest fill-up in the merged list has nothing
                    // before it, so its distance since the previous fill-up is cleared.
                    if ((fillUpSegmentDown == null || fillUpSegmentDown.Length <= 0))
                    {
                        // filluo segment doesnt contain fillups before up segment
                        var lastExpense = fillUpSegment.ToArray().LastOrDefault();
                        if (lastExpense != null)
                        {
                            lastExpense.DistanceSinceLastFillUp = null;
                            if (!updatedExpensesHashset.Contains(lastExpense))
                                updatedExpensesHashset.Add(lastExpense);
                        }
                    }
                }
            }

            // Each changed expense is flagged, saved once and announced with its asset id.
            foreach (var expense in updatedExpensesHashset)
            {
                expense.ConsumptionTemporaryPrecalculatedByClient = true;
                BriverenAppRepository.UpdateExpense(expense);
                FireOnFuelUpConsumptionUpdated(expense.ExpenseId, expense.AssetId.Value);
            }
        }

        /// <summary>
        /// Returns TRUE if odometer fits into track group. Track group has always same asset as in <param name="assetId">.
        /// </summary>
        /// <param name="assetId">Asset ID.</param>
        /// <param name="odometer">Odometer.</param>
        /// <param name="trackGroup">Track group.</param>
        /// <returns>Is fitting.</returns>
        private static bool OdometerFitsIntoTrackGroup(int assetId, long odometer, TrackGroup trackGroup)
        {
            // A group on another asset never matches, whatever its range.
            if (trackGroup.AssetId != assetId)
                return false;

            // Both bounds are inclusive: with start 1000 and end 2000, odometers 1000 and 2000 fit
            // and 2001 does not.
            if (trackGroup.OdometerStart <= odometer && trackGroup.OdometerEnd >= odometer)
                return true;

            return false;
        }
        #endregion
    }
}
