/*
 * Keeps the client's local SQLite database behind one static connection, held in the protected
 * static field `me`. Init opens that connection, closing any earlier one, and Stop closes it.
 * Opening runs the constructor's version chain, which brings an empty or older file forward one
 * step at a time to schema version 8 before any accessor uses it. Most static accessors take the
 * shared `locker` monitor and throw DbNotInitializedException while `me` is null. Many server-sync
 * writers change a field only when the incoming UpdatedOnSutc is not older than the stored one.
 * Track points and tracker position parameters go to a blob store keyed by DbId rather than to
 * tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ProtoBuf;
using Briveren.Data.General;
using Briveren.Client.Data.Model;
using Briveren.Client.PlatformSpecific.Abstract;
using SQLite;
using Briveren.Client.Services.Model;
using Briveren.Client.Services.Logging;
using Briveren.Client.Data.Serializers;
using Briveren.Data.Sync;

namespace Briveren.Client.Services.Db
{
    /// <summary>
    /// The repository is itself the SQLite connection. The constructor is protected, and Init is
    /// the shown path that creates an instance and publishes it in `me`.
    /// </summary>
    public class BriverenAppRepository : SQLiteConnection
    {
        /// <summary>
        /// Holds the single open connection that every static accessor runs against. It is null
        /// before Init and after Stop, which is what makes the accessors throw
        /// DbNotInitializedException. The constructor assigns it before migrating because the
        /// upgrade helpers also go through it.
        /// </summary>
        protected static BriverenAppRepository me = null;
        /// <summary>
        /// Guards `me` and every statement run through it. Monitor locks are reentrant, so a method
        /// already holding it can call other accessors on the same thread without blocking.
        /// InsertExpense calling AddExpenseAttributeValuesToDb and InsertTripBookChange calling
        /// UpdateSyncParameter both rely on this.
        /// </summary>
        static object locker = new object();

        /// <summary>
        /// Schema for an empty file, run by ExecuteComplexNonQuery, which splits it on semicolons,
        /// so none of its statements may contain a semicolon inside a literal. It leaves DbVersion
        /// without a row and has no TrackGroupInfo table; the 0 to 1 step that the constructor runs
        /// next adds both.
        /// </summary>
        private const string initialDbScript = @"CREATE TABLE ""Account""( ""AccountId"" integer primary key not null , ""FirstName"" varchar(140) , ""LastName"" varchar(140) , ""AccountTypeId"" integer , ""AccountsSyncVersion"" integer , ""IsDeleted"" integer ); CREATE TABLE ""Asset""( ""AssetId"" integer primary key not null , ""Name"" varchar(140) , ""Description"" varchar(140) , ""AssetTypeId"" integer , ""Odometer"" bigint , ""AssetSyncVersion"" integer , ""IsDeleted"" integer ); CREATE TABLE ""Attribute""( ""AttributeId"" integer primary key not null , ""Name"" varchar(140) , ""AttributeTypeId"" integer , ""IsDeleted"" integer , ""AttributeValuesCount"" integer , ""AttributeSyncVersion"" integer ); CREATE TABLE ""AttributeValue""( ""AttributeValueId"" integer primary key not null , ""AttributeId"" integer , ""Name"" varchar(140) , ""IsDeleted"" integer ); CREATE TABLE ""ManualOdometerCalibration""( ""AssetId"" integer , ""Odometer"" bigint , ""CalibratedOnSutc"" integer ); CREATE INDEX ""ManualOdometerCalibration_AssetId"" on ""ManualOdometerCalibration""(""AssetId""); CREATE INDEX ""ManualOdometerCalibration_CalibratedOnSutc"" on ""ManualOdometerCalibration""(""CalibratedOnSutc""); CREATE INDEX ""ManualOdometerCalibration_Odometer"" on ""ManualOdometerCalibration""(""Odometer""); CREATE TABLE ""OdometerSynchronisationSentToServer""( ""AssetId"" integer , ""Odometer"" bigint , ""SyncOnSutc"" integer ); CREATE INDEX ""OdometerSynchronisationSentToServer_AssetId"" on ""OdometerSynchronisationSentToServer""(""AssetId""); CREATE INDEX ""OdometerSynchronisationSentToServer_Odometer"" on ""OdometerSynchronisationSentToServer""(""Odometer""); CREATE INDEX ""OdometerSynchronisationSentToServer_SyncOnSutc"" on ""OdometerSynchronisationSentToServer""(""SyncOnSutc""); CREATE TABLE ""Place""( ""PlaceId"" integer primary key not null , ""Name"" varchar(140) , ""X"" integer , ""Y"" integer , ""Address"" varchar(140) , ""RadiusInCm"" integer , ""PlaceSyncVersion"" integer , ""IsDeleted"" integer ); CREATE TABLE ""Track""( ""TrackId"" integer primary key autoincrement not null , ""TrackGroupId"" varchar(36) , ""AssetId"" integer , ""Name"" varchar(140) , ""EndCutReasonId"" integer , ""StartedOnSutc"" integer , ""FinishedOnSutc"" integer , ""OdometerOffset"" integer , ""OdometerStart"" bigint , ""XFrom"" integer , ""YFrom"" integer , ""LongAddressFrom"" varchar(140) , ""ShortAddressFrom"" varchar(140) , ""SerializedReverseGeocodingFrom"" varchar(140) , ""ReverseGeocodingFromOnServer"" integer , ""PlaceIdFrom"" integer , ""OdometerEnd"" bigint , ""XTo"" integer , ""YTo"" integer , ""LongAddressTo"" varchar(140) , ""ShortAddressTo"" varchar(140) , ""SerializedReverseGeocodingTo"" varchar(140) , ""ReverseGeocodingToOnServer"" integer , ""PlaceIdTo"" integer , ""Duration"" integer , ""TrackLength"" integer , ""Speeding"" integer , ""MinSpeed"" integer , ""MaxSpeed"" integer , ""DownAlt"" integer , ""UpAlt"" integer , ""MinAlt"" integer , ""MaxAlt"" integer , ""LeftBoundary"" integer , ""RightBoundary"" integer , ""TopBoundary"" integer , ""BottomBoundary"" integer , ""IsClosed"" integer , ""PermissionId"" integer , ""IsInTrash"" integer , ""NameUpdatedOnSutc"" integer , ""PositionDescriptionFromUpdatedOnSutc"" integer , ""PositionDescriptionToUpdatedOnSutc"" integer , ""PermissionUpdatedOnSutc"" integer , ""ClientAttributesUpdatedOnSutc"" integer , ""IsInTrashUpdatedOnSutc"" integer , ""IsStartOnServer"" integer , ""IsEndOnServer"" integer , ""SumOfSpeedMeasurements"" bigint , ""SumOfAltitudeMeasurements"" bigint , ""NumberOfValidPositions"" integer , ""NumberOfValidAltitudes"" integer ); CREATE INDEX ""Track_TrackGroupId"" on ""Track""(""TrackGroupId""); CREATE INDEX ""Track_XFrom"" on ""Track""(""XFrom""); CREATE INDEX ""Track_XTo"" on ""Track""(""XTo""); CREATE INDEX ""Track_YFrom"" on ""Track""(""YFrom""); CREATE INDEX ""Track_YTo"" on ""Track""(""YTo""); CREATE TABLE ""TrackAttributeValueMapping""( ""TrackId"" integer , ""AttributeValueId"" integer ); CREATE INDEX ""TrackAttributeValueMapping_AttributeValueId"" on ""TrackAttributeValueMapping""(""AttributeValueId""); CREATE INDEX ""TrackAttributeValueMapping_TrackId"" on ""TrackAttributeValueMapping""(""TrackId""); ";

        /// <summary>
        /// Step from version 1 to 2, run as separate statements whose order matters. TrackGroupInfo
        /// gains its columns before they are backfilled from the first matching Track row.
        /// Group-level attribute mappings are copied from the per-track table before that table is
        /// dropped. TripBookChangeItem is created before change items are queued for tracks and
        /// groups whose OnServer flags are 0. Account is dropped and recreated with an integer
        /// client key and a text AccountId, so existing account rows are not carried over.
        /// </summary>
        private const string from1To2Script = @"ALTER TABLE TrackGroupInfo ADD COLUMN ""Name"" varchar(200); ALTER TABLE TrackGroupInfo ADD COLUMN ""NameUpdatedOnSutc"" integer; ALTER TABLE TrackGroupInfo ADD COLUMN ""IsInTrash"" integer; ALTER TABLE TrackGroupInfo ADD COLUMN ""IsInTrashUpdatedOnSutc"" integer; ALTER TABLE TrackGroupInfo ADD COLUMN ""AttributesUpdatedOnSutc"" integer; ALTER TABLE TrackGroupInfo ADD COLUMN ""PermissionId"" integer; ALTER TABLE TrackGroupInfo ADD COLUMN ""PermissionUpdatedOnSutc"" integer; ALTER TABLE TrackGroupInfo ADD COLUMN ""CustomAddressFrom"" varchar(512); ALTER TABLE TrackGroupInfo ADD COLUMN ""CustomAddressFromUpdatedOnSutc"" integer; ALTER TABLE TrackGroupInfo ADD COLUMN ""CustomAddressTo"" varchar(512); ALTER TABLE TrackGroupInfo ADD COLUMN ""CustomAddressToUpdatedOnSutc"" integer; ALTER TABLE TrackGroupInfo ADD COLUMN ""TrackOriginId"" integer; ALTER TABLE TrackGroupInfo ADD COLUMN ""InstallationId"" bigint; ALTER TABLE TrackGroupInfo ADD COLUMN ""PlatformId"" int; ALTER TABLE TrackGroupInfo ADD COLUMN ""ShareToken"" varchar(36); ALTER TABLE TrackGroupInfo ADD COLUMN ""LastShareOnSutc"" int; ALTER TABLE TrackGroupInfo ADD COLUMN ""LastShareByAccountId"" varchar(36); ALTER TABLE TrackGroupInfo ADD COLUMN ""LastUnshareOnSutc"" int; ALTER TABLE TrackGroupInfo ADD COLUMN ""LastUnshareByAccountId"" varchar(36); ALTER TABLE Track ADD COLUMN ""ServerTrackId"" bigint; ALTER TABLE Track ADD COLUMN ""TrackOriginId"" integer; ALTER TABLE Track ADD COLUMN ""InstallationId"" bigint; ALTER TABLE Track ADD COLUMN ""PlatformId"" int; ALTER TABLE Track ADD COLUMN ""AverageSpeedPrecomputed"" int; ALTER TABLE Track ADD COLUMN ""AverageAltPrecomputed"" int; UPDATE TrackGroupInfo SET TrackOriginId = 0; UPDATE TrackGroupInfo SET Name = (SELECT Name From Track WHERE Track.TrackGroupId = TrackGroupInfo.TrackGroupId LIMIT 1); UPDATE TrackGroupInfo SET NameUpdatedOnSutc = 0; UPDATE TrackGroupInfo SET IsInTrash = 0; UPDATE TrackGroupInfo SET IsInTrashUpdatedOnSutc = 0; UPDATE TrackGroupInfo SET AttributesUpdatedOnSutc = 0; UPDATE TrackGroupInfo SET ""PermissionId"" = (SELECT PermissionId From Track WHERE Track.TrackGroupId = TrackGroupInfo.TrackGroupId LIMIT 1); UPDATE TrackGroupInfo SET ""PermissionUpdatedOnSutc"" = 0; UPDATE TRACK SET TrackOriginId = 0; UPDATE TRACK SET ServerTrackId = NULL; UPDATE Track SET AssetId = NULL WHERE AssetId = 0; CREATE TABLE ""TrackGroupAttributeValueMapping""( ""TrackGroupId"" varchar(36), ""AttributeValueId"" integer ); CREATE INDEX ""TrackGroupAttributeValueMapping_AttributeValueId"" on ""TrackGroupAttributeValueMapping""(""AttributeValueId""); CREATE INDEX ""TrackGroupAttributeValueMapping_TrackGroupId"" on ""TrackGroupAttributeValueMapping""(""TrackGroupId""); INSERT INTO [TrackGroupAttributeValueMapping] ([TrackGroupId], [AttributeValueId])  SELECT DISTINCT  [Track].[TrackgroupId]  ,[AttributeValueId]  FROM [TrackAttributeValueMapping]  JOIN Track on Track.Trackid = [TrackAttributeValueMapping].Trackid; DROP TABLE TrackAttributeValueMapping; CREATE TABLE ""TripBookChangeItem"" (""Version"" integer primary key autoincrement not null, ""UpdatedOnSutc"" integer NOT NULL, ""ChangeTypeId"" integer NOT NULL, ""TrackGroupId"" varchar(36) NULL, ""TrackId"" integer NULL); CREATE INDEX ""TripBookChangeItem_Version"" on ""TripBookChangeItem""(""Version"");CREATE TABLE ""SyncParameterItem"" (""Identifier"" integer NOT NULL, ""SyncParameterTypeId"" integer NOT NULL, ""Value"" integer NOT NULL); INSERT INTO TripBookChangeItem (UpdatedOnSutc,ChangeTypeId,TrackGroupId,TrackId) SELECT StartedOnSutc, 9, null, TrackId FROM Track WHERE ReverseGeocodingFromOnServer = 0 AND SerializedReverseGeocodingFrom <> ''; INSERT INTO TripBookChangeItem (UpdatedOnSutc,ChangeTypeId,TrackGroupId,TrackId) SELECT StartedOnSutc, 10, null, TrackId FROM Track WHERE ReverseGeocodingToOnServer = 0 AND SerializedReverseGeocodingTo <> ''; INSERT INTO TripBookChangeItem (UpdatedOnSutc,ChangeTypeId,TrackGroupId,TrackId) SELECT 150, 7, TrackGroupId, null FROM TrackGroupInfo WHERE OdometerStartAdjustmentOnServer = 0 AND OdometerStartAdjustment IS NOT null; INSERT INTO TripBookChangeItem (UpdatedOnSutc,ChangeTypeId,TrackGroupId,TrackId) SELECT 150, 8, TrackGroupId, null FROM TrackGroupInfo WHERE OdometerEndAdjustmentOnServer = 0 AND OdometerEndAdjustment is not null; DROP TABLE Account; CREATE TABLE ""Account""( ""AccountClientId"" integer primary key not null , ""AccountId"" varchar(36) , ""FirstName"" varchar(140) , ""LastName"" varchar(140) , ""AccountTypeId"" integer , ""AccountsSyncVersion"" integer , ""IsDeleted"" integer ); ";

        /// <summary>
        /// Step from 5 to 6. It creates the Expense table keyed by a text id, its attribute mapping
        /// table and the AfterDBUpgradeTask table, and adds an ExpenseId column to
        /// TripBookChangeItem. The per-field UpdatedOnSutc columns created here are the ones the
        /// ExpenseXUpdatedFromServer methods compare against.
        /// </summary>
        private const string from5To6Script = @"CREATE TABLE ""Expense""( ""ExpenseId"" varchar(36) primary key not null , ""InstallationId"" bigint , ""ExpenseTypeId"" integer , ""CreatedByAccountId"" varchar(36) , ""CreatedOnSutc"" integer , ""SpentByAccountId"" varchar(36) , ""SpentByAccountIdUpdatedOnSutc"" integer , ""SpentOnSutc"" integer , ""SpentOnUpdatedOnSutc"" integer , ""TrackGroupId"" varchar(36) , ""AssetId"" integer , ""AssetUpdatedOnSutc"" integer , ""Odometer"" bigint , ""OdometerUpdatedOnSutc"" integer , ""IsPartialFillUp"" integer , ""IsPartialFillUpUpdatedOnSutc"" integer , ""MissedPreviousFillUp"" integer , ""MissedPreviousFillUpUpdatedOnSutc"" integer , ""TotalCostBm"" bigint , ""TotalCostBmUpdatedOnSutc"" integer , ""UnitCount"" float , ""UnitCountUpdatedOnSutc"" integer , ""CostPerUnitDm"" float , ""CostPerUnitDmUpdatedOnSutc"" integer , ""Note"" varchar(20480) , ""NoteUpdatedOnSutc"" integer, ""IsInTrash"" integer , ""IsInTrashUpdatedOnSutc"" integer,""AttributesUpdatedOnSutc"" integer,""LitersSinceLastFullTank"" float , ""DistanceSinceLastFullTank"" integer ,""DistanceSinceLastFillUp"" integer ,""TotalCostSinceLastFullTankBm"" integer ,""PrecalculatedConsumptionColumnsUpdatedOnSutc"" integer , ""ConsumptionTemporaryPrecalculatedByClient"" integer ); CREATE INDEX ""Expense_AssetId"" on ""Expense""(""AssetId""); CREATE INDEX ""Expense_SpentOnSutc"" on ""Expense""(""SpentOnSutc""); CREATE INDEX ""Expense_Odometer"" on ""Expense""(""Odometer""); CREATE INDEX ""Expense_TrackGroupId"" on ""Expense""(""TrackGroupId"");  ALTER TABLE TripBookChangeItem ADD COLUMN ""ExpenseId"" varchar(36) NULL; CREATE TABLE ""ExpenseAttributeValueMapping""( ""ExpenseId"" varchar(36), ""AttributeValueId"" integer ); CREATE INDEX ""ExpenseAttributeValueMapping_AttributeValueId"" on ""ExpenseAttributeValueMapping""(""AttributeValueId""); CREATE INDEX ""ExpenseAttributeValueMapping_ExpenseId"" on ""ExpenseAttributeValueMapping""(""ExpenseId""); CREATE TABLE ""AfterDBUpgradeTask""( ""AfterDBUpgradeTaskId"" integer primary key autoincrement not null, ""AfterDBUpgradeTaskTypeId"" integer, ""UpgradedFromVersion"" integer, ""UpgradedToVersion"" integer, ""Parameters"" varchar(140) ); ";

        /// <summary>
        /// Step from 6 to 7. The table's primary key is AttributeValueId, so the lookup in
        /// AddOrUpdatePurposeVisibilityMapping finds at most one row.
        /// </summary>
        private const string from6To7Script = @"CREATE TABLE ""PurposeVisibilityMapping""( ""AttributeValueId"" integer primary key not null, ""PermissionId"" integer not null, ""UpdatedOnSutc"" integer not null ); ";

        /// <summary>
        /// Step from 7 to 8. It adds a company-wide interval per service attribute value and a
        /// per-asset override table. The override table's key is autoincrement, so
        /// AddOrUpdateVehicleServiceScheduleAndIntervalOverride looks rows up by the pair of
        /// service attribute value and asset instead.
        /// </summary>
        private const string from7To8Script = @"CREATE TABLE ""CompanyDefaultVehicleServiceInterval""( ""VehicleServiceAttributeValueId"" integer primary key not null, ""TimeIntervalInMonths"" integer null, ""DistanceIntervalInMeters"" integer null, ""UpdatedOnSutc"" integer not null ); CREATE TABLE ""VehicleServiceScheduleAndIntervalOverride""( ""VehicleServiceScheduleAndIntervalOverrideId"" integer primary key autoincrement not null, ""VehicleServiceAttributeValueId"" integer not null, ""AssetId"" integer not null, ""TimeIntervalInMonths"" integer null, ""DistanceIntervalInMeters"" integer null, ""LastServiceExpenseId"" varchar(36) null, ""LastServiceOnSutc"" integer null, ""LastServiceOnOdometer"" bigint null, ""NextServiceOnSutc"" int null, ""NextServiceOnOdometer"" bigint null, ""UpdatedOnSutc"" integer not null, ""ScheduleTemporaryPrecalculatedByClient"" integer not null); CREATE INDEX ""VehicleServiceScheduleAndIntervalOverride_AttributeValueId"" on ""VehicleServiceScheduleAndIntervalOverride""(""VehicleServiceAttributeValueId""); CREATE INDEX ""VehicleServiceScheduleAndIntervalOverride_AssetId"" on ""VehicleServiceScheduleAndIntervalOverride""(""AssetId""); ";

        /// <summary>
        /// Applies one server change to one expense field, with the last writer winning. The WHERE
        /// clause matches only when the stored CostPerUnitDmUpdatedOnSutc is not newer than
        /// updatedOnSutc. With a stored 200, an incoming 150 changes nothing, while 200 or 250
        /// overwrites. The return value is the affected row count: 0 when the expense is missing or
        /// the local value is newer. A NULL stored timestamp also fails the &lt;= test. The
        /// ExpenseXUpdatedFromServer methods below follow this same pattern, each on its own
        /// column.
        /// </summary>
        public static int ExpenseCostPerUnitUpdatedFromServer(Guid expenseId, double costPerUnit, int updatedOnSutc)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE Expense SET CostPerUnitDm = ?, CostPerUnitDmUpdatedOnSutc = ? WHERE ExpenseId = ? AND CostPerUnitDmUpdatedOnSutc <= ?",costPerUnit,updatedOnSutc,expenseId.ToString(),updatedOnSutc);
            }
        }

        /// <summary>
        /// Guarded by UnitCountUpdatedOnSutc. The Guid is bound in its string form, which matches
        /// the text ExpenseId column.
        /// </summary>
        public static int ExpenseUnitCountUpdatedFromServer(Guid expenseId, double unitCount, int updatedOnSutc)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE Expense SET UnitCount = ?, UnitCountUpdatedOnSutc = ? WHERE ExpenseId = ? AND UnitCountUpdatedOnSutc <= ?", unitCount, updatedOnSutc, expenseId.ToString(), updatedOnSutc);
            }
        }

        /// <summary>
        /// Writes the four consumption figures together under one timestamp,
        /// PrecalculatedConsumptionColumnsUpdatedOnSutc. It also resets
        /// ConsumptionTemporaryPrecalculatedByClient to 0, so an updated row drops out of
        /// GetExpensesWithTemporaryConsumptionCalculation. Null arguments store NULL in their
        /// columns.
        /// </summary>
        public static int ExpensePrecalculatedConsumptionUpdated(Guid expenseId, double? litersSinceLastFullTank, int? distanceSinceLastFullTank, int? distanceSinceLastFillUp, long? totalCostSinceLastFullTankBm, int updatedOnSutc)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE Expense SET LitersSinceLastFullTank = ?, DistanceSinceLastFullTank = ? , DistanceSinceLastFillUp = ?, TotalCostSinceLastFullTankBm = ?, PrecalculatedConsumptionColumnsUpdatedOnSutc = ?, ConsumptionTemporaryPrecalculatedByClient = 0 WHERE ExpenseId = ? AND PrecalculatedConsumptionColumnsUpdatedOnSutc <= ?",
                    litersSinceLastFullTank, distanceSinceLastFullTank, distanceSinceLastFillUp, totalCostSinceLastFullTankBm, updatedOnSutc,
                    expenseId.ToString(), updatedOnSutc);
            }
        }

        /// <summary>
        /// Guarded by TotalCostBmUpdatedOnSutc. The cost is a long, stored in a bigint column.
        /// </summary>
        public static int ExpenseTotalCostUpdatedFromServer(Guid expenseId, long totalCostBm, int updatedOnSutc)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE Expense SET TotalCostBm = ?, TotalCostBmUpdatedOnSutc = ? WHERE ExpenseId = ? AND TotalCostBmUpdatedOnSutc <= ?", totalCostBm, updatedOnSutc, expenseId.ToString(), updatedOnSutc);
            }
        }

        /// <summary>
        /// A null odometer stores NULL. That row then fails the odometer comparisons in the fill-up
        /// segment and odometer-range queries.
        /// </summary>
        public static int ExpenseOdometerUpdatedFromServer(Guid expenseId, long? odometer, int updatedOnSutc)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE Expense SET Odometer = ?, OdometerUpdatedOnSutc = ? WHERE ExpenseId = ? AND OdometerUpdatedOnSutc <= ?", odometer, updatedOnSutc, expenseId.ToString(), updatedOnSutc);
            }
        }

        /// <summary>
        /// A null assetId detaches the expense from any vehicle. AssetUpdatedOnSutc is the guard
        /// column.
        /// </summary>
        public static int ExpenseAssetUpdatedFromServer(Guid expenseId, int? assetId, int updatedOnSutc)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE Expense SET AssetId = ?, AssetUpdatedOnSutc = ? WHERE ExpenseId = ? AND AssetUpdatedOnSutc <= ?", assetId, updatedOnSutc, expenseId.ToString(), updatedOnSutc);
            }
        }

        /// <summary>
        /// The guard column is SpentOnUpdatedOnSutc, separate from the SpentOnSutc value it
        /// protects.
        /// </summary>
        public static int ExpenseSpentOnSutcUpdatedFromServer(Guid expenseId, int spentOnSutc, int updatedOnSutc)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE Expense SET SpentOnSutc = ?, SpentOnUpdatedOnSutc = ? WHERE ExpenseId = ? AND SpentOnUpdatedOnSutc <= ?", spentOnSutc, updatedOnSutc, expenseId.ToString(), updatedOnSutc);
            }
        }

        /// <summary>
        /// The bool is written as 1 or 0 because the column is an integer.
        /// </summary>
        public static int ExpenseMissedPreviousFillUpUpdatedFromServer(Guid expenseId, bool missedPreviousFillUp, int updatedOnSutc)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE Expense SET MissedPreviousFillUp = ?, MissedPreviousFillUpUpdatedOnSutc = ? WHERE ExpenseId = ? AND MissedPreviousFillUpUpdatedOnSutc <= ?", (missedPreviousFillUp ? 1 : 0), updatedOnSutc, expenseId.ToString(), updatedOnSutc);
            }
        }

        /// <summary>
        /// Stored as 1 or 0. IsPartialFillUp is what decides where GetFillUpSegmentUp and
        /// GetFillUpSegmentDown stop.
        /// </summary>
        public static int ExpenseIsPartialFillUpUpdatedFromServer(Guid expenseId, bool isPartialFillUp, int updatedOnSutc)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE Expense SET IsPartialFillUp = ?, IsPartialFillUpUpdatedOnSutc = ? WHERE ExpenseId = ? AND IsPartialFillUpUpdatedOnSutc <= ?", (isPartialFillUp ? 1 : 0), updatedOnSutc, expenseId.ToString(), updatedOnSutc);
            }
        }

        /// <summary>
        /// Both Guids are bound as text, matching the varchar columns.
        /// </summary>
        public static int ExpenseSpentByUpdatedFromServer(Guid expenseId, Guid spentByAccountId, int updatedOnSutc)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE Expense SET SpentByAccountId = ?, SpentByAccountIdUpdatedOnSutc = ? WHERE ExpenseId = ? AND SpentByAccountIdUpdatedOnSutc <= ?", spentByAccountId.ToString(), updatedOnSutc, expenseId.ToString(), updatedOnSutc);
            }
        }

        /// <summary>
        /// Guarded by NoteUpdatedOnSutc. A null note stores NULL.
        /// </summary>
        public static int ExpenseNoteUpdatedFromServer(Guid expenseId, string note, int updatedOnSutc)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE Expense SET Note = ?, NoteUpdatedOnSutc = ? WHERE ExpenseId = ? AND NoteUpdatedOnSutc <= ?", note, updatedOnSutc, expenseId.ToString(), updatedOnSutc);
            }
        }

        /// <summary>
        /// The flag is stored as 1 or 0. Trashed expenses are skipped by GetExpenses,
        /// GetAverageConsumption and both fill-up segment queries.
        /// </summary>
        public static int ExpenseIsInTrashUpdatedFromServer(Guid expenseId, bool isInTrash, int updatedOnSutc)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE Expense SET IsInTrash = ?, IsInTrashUpdatedOnSutc = ? WHERE ExpenseId = ? AND IsInTrashUpdatedOnSutc <= ?", (isInTrash ? 1 : 0), updatedOnSutc, expenseId.ToString(), updatedOnSutc);
            }
        }

        /// <summary>
        /// Removes every attribute mapping of one expense. AddExpenseAttributeValuesToDb only
        /// appends, so replacing an expense's attributes means calling this first.
        /// </summary>
        internal static void DeleteAllExpenseAttributeValuesMappings(Guid expenseId)
        {
	        lock(locker)
            {
                 if(me == null)
                    throw new DbNotInitializedException();
                me.Execute("DELETE FROM ExpenseAttributeValueMapping WHERE ExpenseId =?",expenseId.ToString());
            }
        }

        /// <summary>
        /// Streams one account's non-trashed expenses newest first, with SpentOnSutc between toSutc
        /// and fromSutc inclusive. fromSutc is the upper bound and toSutc the lower one, so the
        /// defaults cover all times. A default expenseType or a null vehicleId drops that filter,
        /// which is how one of the four queries gets chosen. Because this is an iterator, the lock
        /// is taken on the first MoveNext and held until enumeration ends or the enumerator is
        /// disposed.
        /// </summary>
        public static IEnumerable<Expense> GetExpenses(Guid accountId, int? count = null, ExpenseType expenseType = default(ExpenseType), int? vehicleId = null, int fromSutc = Int32.MaxValue, int toSutc = 0, bool includeAttributeValues = false)
        {
            // Remembers the last yielded SpentOnSutc, so the count limit does not cut through a
            // run of expenses that share one time.
            int? previous = null;
            lock (locker)
            {
                int c = 0;
                if (me == null)
                    throw new DbNotInitializedException();
                IEnumerable<Expense> expenses;
                // The four branches differ only in whether the type and vehicle filters are added.
                // ExpenseType values are compared as ints inside the query.
                if (vehicleId == null && expenseType == default(ExpenseType))
                    expenses = me.Table<Expense>().Where(a => a.IsInTrash != true && a.SpentByAccountId == accountId && a.SpentOnSutc <= fromSutc && a.SpentOnSutc >= toSutc).OrderByDescending(a => a.SpentOnSutc);
                else if (vehicleId != null && expenseType == default(ExpenseType))
                    expenses = me.Table<Expense>().Where(a => a.IsInTrash != true && a.SpentByAccountId == accountId && a.SpentOnSutc <= fromSutc && a.SpentOnSutc >= toSutc && a.AssetId == vehicleId).OrderByDescending(a => a.SpentOnSutc);
                else if (vehicleId == null && expenseType != default(ExpenseType))
                    expenses = me.Table<Expense>().Where(a => a.IsInTrash != true && a.SpentByAccountId == accountId && a.SpentOnSutc <= fromSutc && a.SpentOnSutc >= toSutc && (int)a.ExpenseTypeId == (int)expenseType).OrderByDescending(a => a.SpentOnSutc);
                else
                    expenses = me.Table<Expense>().Where(a => a.IsInTrash != true && a.SpentByAccountId == accountId && a.SpentOnSutc <= fromSutc && a.SpentOnSutc >= toSutc && (int)a.ExpenseTypeId == (int)expenseType && a.AssetId == vehicleId).OrderByDescending(a => a.SpentOnSutc);

                foreach (Expense e in expenses)
                {
                    // Stops once count items have been yielded, unless the next one shares the
                    // last yielded SpentOnSutc. With count 2 and times 100, 90, 90, 80: 100 and
                    // the first 90 are yielded, the second 90 passes because previous is 90, and
                    // 80 stops the loop, so three items come back. A null count never stops early.
                    // A count of 0 stops at the first item, since previous is still null then.
                    if (count != null && count.Value <= c && (previous == null || previous.Value != e.SpentOnSutc))
                        yield break;
                    c++;
                    // Attribute ids are loaded per expense through GetExpenseAttributeValues,
                    // which re-enters the lock already held. The property becomes null for an
                    // expense without mappings.
                    if (includeAttributeValues)
                        e.AttributeValueIds = GetExpenseAttributeValues(e.ExpenseId);
                    yield return e;
                    previous = e.SpentOnSutc;
                }
             }
        }

        /// <summary>
        /// Returns the first expense with that id, or null.
        /// </summary>
        public static Expense GetExpense(Guid expenseId)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Table<Expense>().Where(a => a.ExpenseId == expenseId).FirstOrDefault();
            }
        }

        /// <summary>
        /// Rewrites the whole row by primary key. Attribute mappings are untouched, so changed
        /// attributes need DeleteAllExpenseAttributeValuesMappings followed by
        /// AddExpenseAttributeValuesToDb.
        /// </summary>
        public static void UpdateExpense(Expense expense)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Update(expense);
            }
        }

        /// <summary>
        /// Inserts the row and then the mappings from expense.AttributeValueIds, all within one
        /// hold of the lock. A null or empty array adds no mappings.
        /// </summary>
        public static void InsertExpense(Expense expense)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Insert(expense);
                AddExpenseAttributeValuesToDb(expense, expense.AttributeValueIds);
            }
        }

        /// <summary>
        /// Builds one mapping per id and inserts them all in one transaction; the second InsertAll
        /// argument asks for the transaction. The mapping table has no key, so a repeated id
        /// produces a repeated row. On null or empty input it returns before touching
        /// expense.AttributeValueIds. Otherwise it stores the array on the expense, so the object
        /// mirrors what was added.
        /// </summary>
        internal static void AddExpenseAttributeValuesToDb(Expense expense, int[] attributeValueIds)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                if (attributeValueIds == null || attributeValueIds.Length == 0)
                {
                    return;
                }
                ExpenseAttributeValueMapping[] avmList = new ExpenseAttributeValueMapping[attributeValueIds.Length];
                for (int i = 0; i < attributeValueIds.Length; i++)
                {
                    avmList[i] = new ExpenseAttributeValueMapping()
                    {
                        AttributeValueId = attributeValueIds[i],
                        ExpenseId = expense.ExpenseId
                    };
                }
                me.InsertAll(avmList, true);
                expense.AttributeValueIds = attributeValueIds;
            }
        }

        /// <summary>
        /// Gets attributeValueIds for specified ExpenseId
        /// </summary>
        /// <param name="expenseId"></param>
        /// <returns>int[] array or null if not data is found</returns>
        public static int[] GetExpenseAttributeValues(Guid expenseId)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                // Rows come back in whatever order SQLite returns them, because the query has no
                // ORDER BY.
                List<ExpenseAttributeValueMapping> avmList = me.Query<ExpenseAttributeValueMapping>("SELECT * FROM ExpenseAttributeValueMapping WHERE ExpenseId=?", expenseId.ToString());
                if (avmList != null && avmList.Count > 0)
                {
                    return avmList.Select(m => m.AttributeValueId).ToArray();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns expenses whose consumption figures were computed locally and not yet replaced by
        /// server values; ExpensePrecalculatedConsumptionUpdated clears that flag. The returned
        /// query is lazy: rows are read when the caller enumerates it, not while this method holds
        /// the lock.
        /// </summary>
        public static IEnumerable<Expense> GetExpensesWithTemporaryConsumptionCalculation()
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Table<Expense>().Where(e => e.ConsumptionTemporaryPrecalculatedByClient == true);
            }
        }

        /// <summary>
        /// Pools all non-trashed fuel expenses of one vehicle. Grouping by the constant 1 puts
        /// every matching row into a single group. The group's summed LitersSinceLastFullTank is
        /// multiplied by 100000 and divided by its summed DistanceSinceLastFullTank, so sums of 40
        /// and 500000 give 8. With no matching rows there is no group, and FirstOrDefault returns
        /// null.
        /// </summary>
        public static double? GetAverageConsumption(int assetId)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return (from t in me.Table<Expense>()
                        where t.AssetId == assetId && 
                            (int)t.ExpenseTypeId == (int)ExpenseType.Fuel && t.IsInTrash == false
                        group t by 1
                           into g
                           select ((double?)(g.Sum(s => s.LitersSinceLastFullTank) * 100000) / ((double?)g.Sum(s => s.DistanceSinceLastFullTank)))).FirstOrDefault();
            }
        }

        /// <summary>
        /// Collects fuel expenses from the given odometer upward, up to and including the first
        /// full (non-partial) fill-up after the starting row, and returns them highest odometer
        /// first. The first row never closes the segment. The closing row is still included because
        /// r is computed before haveFullTank changes.
        /// </summary>
        internal static Expense[] GetFillUpSegmentUp(int assetId, long odometer)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                bool haveFullTank = false;
                bool first = true;
                IEnumerable<Expense> expenses = me.Table<Expense>().Where(e => e.AssetId == assetId && (int)e.ExpenseTypeId == (int)ExpenseType.Fuel && e.IsInTrash == false && e.Odometer >= odometer).OrderBy(e => e.Odometer).AsEnumerable<Expense>();
                // Take odometers 1000 full, 1200 partial, 1400 full and 1600 full. 1000 is taken
                // as the first row, 1200 is taken, 1400 is taken and sets haveFullTank, and 1600
                // is refused. After the descending sort the result is 1400, 1200, 1000. The
                // lambdas share haveFullTank and first, and ToArray runs the sequence once, inside
                // the lock.
                var expensesToSelect = expenses.TakeWhile(x =>
                {
                    bool r = !haveFullTank;
                    if (!x.IsPartialFillUp && !first)
                        haveFullTank = true;
                    first = false;
                    return r;
                }).OrderByDescending(e =>
                    {
                        if (e.Odometer.HasValue)
                            return e.Odometer.Value;
                        else
                            return default(long);             
                    }).ToArray();
                return expensesToSelect;
            }
        }

        /// <summary>
        /// Mirrors GetFillUpSegmentUp but walks downward from the odometer; the rows are already in
        /// descending order, so there is no re-sort. Take 1600 full, 1400 partial, 1200 full and
        /// 1000: 1600 is taken as the first row, 1400 is taken, 1200 is taken and closes the
        /// segment, and 1000 is refused.
        /// </summary>
        internal static Expense[] GetFillUpSegmentDown(int assetId, long odometer)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                bool haveFullTank = false;
                bool first = true;
                IEnumerable<Expense> expenses = me.Table<Expense>().Where(e => e.AssetId == assetId && (int)e.ExpenseTypeId == (int)ExpenseType.Fuel && e.IsInTrash == false && e.Odometer <= odometer).OrderByDescending(e => e.Odometer).AsEnumerable<Expense>();
                var expensesToSelect = expenses.TakeWhile(x =>
                {
                    bool r = !haveFullTank;
                    if (!x.IsPartialFillUp && !first)
                        haveFullTank = true;
                    first = false;
                    return r;
                }).ToArray();
                return expensesToSelect;
            }
        }
 
        /// <summary>
        /// Returns expenses of one vehicle whose odometer lies in [odometerStart, odometerEnd],
        /// leaving out those tied to notForTrackGroupId. The explicit TrackGroupId == null test
        /// keeps unlinked expenses, which an SQL inequality against NULL would drop. The result is
        /// a lazy query, read on enumeration.
        /// </summary>
        internal static IEnumerable<Expense> GetExpensesWithinOdometerRange(int assetId, long odometerStart, long odometerEnd, Guid notForTrackGroupId)
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Table<Expense>().Where(e => e.AssetId == assetId && (e.TrackGroupId != notForTrackGroupId||e.TrackGroupId ==null) && e.Odometer >= odometerStart && e.Odometer <= odometerEnd);
            }            
        }

        /// <summary>
        /// Returns the non-trashed expenses linked to one track group, as a lazy query like the
        /// other TableQuery results.
        /// </summary>
        internal static IEnumerable<Expense> GetExpensesForTrackGroup(Guid trackGroupId)
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Table<Expense>().Where(e => e.TrackGroupId == trackGroupId && e.IsInTrash == false);
            }            
        }

        /// <summary>
        /// Unlinks rather than deletes: every expense of the group stays in the table with
        /// TrackGroupId set to NULL.
        /// </summary>
        internal static void DisconnectTrackGroupExpenses(Guid trackGroupId)
        {
	        lock(locker)
            {
                 if(me == null)
                    throw new DbNotInitializedException();
                me.Execute(@"UPDATE Expense SET TrackGroupId = null WHERE TrackGroupId = ?",trackGroupId);
            }            
        }

        /// <summary>
        /// Returns the newest non-trashed expense of the asset that carries the given service
        /// attribute, ordered by SpentOnSutc. Only expenses with that mapping qualify, because of
        /// the join. Returns null when there is none.
        /// </summary>
        internal static Expense GetLastExpenseWithService(int assetId, int vehicleServiceAttributeValueId)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                List<Expense> l = me.Query<Expense>(@"SELECT * FROM Expense 
JOIN ExpenseAttributeValueMapping ON ExpenseAttributeValueMapping.ExpenseId = Expense.ExpenseId
WHERE Expense.IsInTrash = 0 AND AssetId = ? AND AttributeValueId = ?
ORDER BY SpentOnSutc DESC LIMIT 1", assetId, vehicleServiceAttributeValueId);
                if (l != null && l.Count > 0)
                {
                    return l[0];
                }
                return null;
            }
        }

        /// <summary>
        /// Upserts the attribute's values first and then the attribute itself, each by looking up
        /// its id. Values are only visited when AttributeValuesCount is above 0. Values that exist
        /// in the table but are absent from attr.AttributeValues are left as they are.
        /// </summary>
        internal static void InsertOrUpdateAttribute(Briveren.Client.Data.Model.Attribute attr)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                if (attr.AttributeValuesCount > 0)
                {
                    foreach (AttributeValue av in attr.AttributeValues)
                    {
                        // GetAttributeValue re-enters the held lock. A null result chooses Insert;
                        // anything else chooses Update.
                        AttributeValue avInDb = GetAttributeValue(av.AttributeValueId);
                        if (avInDb == null)
                        {
                            me.Insert(av);
                        }
                        else
                        {
                            me.Update(av);
                        }
                    }
                }
                Briveren.Client.Data.Model.Attribute attrInDb = GetAttribute(attr.AttributeId);
                if (attrInDb == null)
                {
                    me.Insert(attr);
                }
                else
                {
                    me.Update(attr);
                }
            }
        }

        /// <summary>
        /// Returns the first value with the id, or null; InsertOrUpdateAttribute uses this to
        /// choose between insert and update.
        /// </summary>
        public static AttributeValue GetAttributeValue(int attributeValueId)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Table<AttributeValue>().Where(v => v.AttributeValueId == attributeValueId).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the first attribute with the id, or null. The fully qualified type name keeps it
        /// apart from System.Attribute, which the using System directive brings into scope.
        /// </summary>
        public static Briveren.Client.Data.Model.Attribute GetAttribute(Int32 attributeId)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Table<Briveren.Client.Data.Model.Attribute>().Where(a => a.AttributeId == attributeId).FirstOrDefault();
            }
        }
        /// <summary>
        /// Every attribute row, including rows flagged IsDeleted, read into an array inside the
        /// lock.
        /// </summary>
        public static Briveren.Client.Data.Model.Attribute[] GetAllAttributes()
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Table<Briveren.Client.Data.Model.Attribute>().Select(a => a).ToArray<Briveren.Client.Data.Model.Attribute>();
            }
        }
        /// <summary>
        /// All values of one attribute, deleted ones included, read into an array inside the lock.
        /// </summary>
        public static AttributeValue[] GetAllAttributeValues(Int32 attributeId)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Table<AttributeValue>().Where(a => a.AttributeId == attributeId).ToArray();
            }
        }

        /// <summary>
        /// Removes all attribute mappings of a track group. Pair it with
        /// AddTrackGroupAttributeValuesToDb to replace the set.
        /// </summary>
        internal static void DeleteAllTrackGroupAttributeValuesMappings(Guid trackGroupId)
        {
	        lock(locker)
            {
                 if(me == null)
                    throw new DbNotInitializedException();
                me.Execute("DELETE FROM TrackGroupAttributeValueMapping WHERE TrackGroupId =?",trackGroupId.ToString());
            }
        }

        /// <summary>
        /// Same pattern as AddExpenseAttributeValuesToDb, for track groups. It inserts one mapping
        /// per id in a single transaction and then stores the array on tgInfo. Null or empty input
        /// leaves tgInfo untouched.
        /// </summary>
        internal static void AddTrackGroupAttributeValuesToDb(TrackGroupInfo tgInfo, int[] attributeValueIds)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                if (attributeValueIds == null || attributeValueIds.Length == 0)
                {
                    return;
                }
                TrackGroupAttributeValueMapping[] avmList = new TrackGroupAttributeValueMapping[attributeValueIds.Length];
                for (int i = 0; i < attributeValueIds.Length; i++)
                {
                    avmList[i] = new TrackGroupAttributeValueMapping()
                    {
                        AttributeValueId = attributeValueIds[i],
                        TrackGroupId = tgInfo.TrackGroupId
                    };
                }
                me.InsertAll(avmList, true);
                tgInfo.AttributeValueIds = attributeValueIds;
            }
        }

        /// <summary>
        /// Gets attributeValueIds for specified TrackGroupId
        /// </summary>
        /// <param name="trackGroupId"></param>
        /// <returns>int[] array or null if no data is found</returns>
        public static int[] GetTrackGroupAttributeValues(Guid trackGroupId)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                // The returned ids follow SQLite's row order, because the query has no ORDER BY.
                List<TrackGroupAttributeValueMapping> avmList = me.Query<TrackGroupAttributeValueMapping>("SELECT * FROM TrackGroupAttributeValueMapping WHERE TrackGroupId=?", trackGroupId.ToString());
                if (avmList != null && avmList.Count > 0)
                {
                    return avmList.Select(m => m.AttributeValueId).ToArray();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Plain insert; SQLite assigns the autoincrement key.
        /// AddOrUpdateVehicleServiceScheduleAndIntervalOverride is the method that looks up the
        /// asset and service pair before writing.
        /// </summary>
        internal static void InsertVehicleServiceScheduleAndIntervalOverride(VehicleServiceScheduleAndIntervalOverride vehicleServiceScheduleAndIntervalOverride)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Insert(vehicleServiceScheduleAndIntervalOverride);
            }
        }

        /// <summary>
        /// Rewrites the row by its key with no UpdatedOnSutc comparison, unlike
        /// VehicleServiceScheduleUpdated.
        /// </summary>
        internal static void UpdateVehicleServiceScheduleAndIntervalOverride(VehicleServiceScheduleAndIntervalOverride vehicleServiceScheduleAndIntervalOverride)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Update(vehicleServiceScheduleAndIntervalOverride);
            }
        }

        /// <summary>
        /// Upserts the override for the pair of service attribute value and asset, with no
        /// timestamp guard: every field is replaced. ScheduleTemporaryPrecalculatedByClient is set
        /// to false, so the row drops out of GetTemporaryPrecalculatedVehicleServiceSchedules.
        /// </summary>
        internal static void AddOrUpdateVehicleServiceScheduleAndIntervalOverride(int attributeValueId, int assetId, short? timeIntervalInMonths, int? distanceIntervalInMeters, Guid? lastExpenseId, int? lastServiceOnSutc, long? lastServiceOnOdometer, int? nextServiceOnSutc, long? nextServiceOnOdometer, int updatedOnSutc)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();                
                VehicleServiceScheduleAndIntervalOverride vs = me.Table<VehicleServiceScheduleAndIntervalOverride>().Where(a => a.VehicleServiceAttributeValueId == attributeValueId && a.AssetId == assetId).FirstOrDefault();
                if (vs == null)
                {
                    me.Insert(new VehicleServiceScheduleAndIntervalOverride()
                    {
                        AssetId = assetId,
                        VehicleServiceAttributeValueId = attributeValueId,
                        DistanceIntervalInMeters = distanceIntervalInMeters,
                        TimeIntervalInMonths = timeIntervalInMonths,
                        LastServiceExpenseId = lastExpenseId,
                        LastServiceOnSutc = lastServiceOnSutc,
                        LastServiceOnOdometer = lastServiceOnOdometer,
                        NextServiceOnSutc = nextServiceOnSutc,
                        NextServiceOnOdometer = nextServiceOnOdometer,
                        UpdatedOnSutc = updatedOnSutc,
                        ScheduleTemporaryPrecalculatedByClient = false //mark as updated on server
                    });
                }
                else
                {
                    vs.DistanceIntervalInMeters = distanceIntervalInMeters;
                    vs.TimeIntervalInMonths = timeIntervalInMonths;
                    vs.LastServiceExpenseId = lastExpenseId;
                    vs.LastServiceOnSutc = lastServiceOnSutc;
                    vs.LastServiceOnOdometer = lastServiceOnOdometer;
                    vs.NextServiceOnSutc = nextServiceOnSutc;
                    vs.NextServiceOnOdometer = nextServiceOnOdometer;
                    vs.UpdatedOnSutc = updatedOnSutc;
                    vs.ScheduleTemporaryPrecalculatedByClient = false; //mark as updated on server
                    me.Update(vs);
                }
            }
        }

        /// <summary>
        /// Upserts the company default for one service attribute value, overwriting both intervals
        /// and the timestamp without comparing against the stored timestamp.
        /// </summary>
        internal static void AddOrUpdateCompanyDefaultVehicleServiceInterval(int attributeValueId, short? timeIntervalInMonths, int? distanceIntervalInMeters, int updatedOnSutc)
        {
            lock (locker)
            {
                if(me == null)
                    throw new DbNotInitializedException();
                CompanyDefaultVehicleServiceInterval vs = me.Table<CompanyDefaultVehicleServiceInterval>().Where(a=>a.VehicleServiceAttributeValueId==attributeValueId).FirstOrDefault();
                if (vs == null)
                {
                    me.Insert(new CompanyDefaultVehicleServiceInterval() { 
                        VehicleServiceAttributeValueId = attributeValueId,
                        DistanceIntervalInMeters = distanceIntervalInMeters, 
                        TimeIntervalInMonths = timeIntervalInMonths,
                        UpdatedOnSutc = updatedOnSutc
                    });
                }
                else
                {
                    vs.DistanceIntervalInMeters = distanceIntervalInMeters;
                    vs.TimeIntervalInMonths = timeIntervalInMonths;
                    vs.UpdatedOnSutc = updatedOnSutc;
                    me.Update(vs);
                }
            }
        }

        /// <summary>
        /// Upserts the permission for one attribute value. AttributeValueId is the primary key, so
        /// at most one row exists per value.
        /// </summary>
        internal static void AddOrUpdatePurposeVisibilityMapping(int attributeValueId, Permission permission, int updatedOnSutc)
        {
            lock (locker)
            {
                if(me == null)
                    throw new DbNotInitializedException();
                PurposeVisibilityMapping pvm = me.Table<PurposeVisibilityMapping>().Where(a=>a.AttributeValueId==attributeValueId).FirstOrDefault();
                if (pvm == null)
                {
                    me.Insert(new PurposeVisibilityMapping() { 
                        AttributeValueId = attributeValueId,
                        Permission = permission,
                        UpdatedOnSutc = updatedOnSutc
                    });
                }
                else
                {
                    pvm.Permission = permission;
                    pvm.UpdatedOnSutc = updatedOnSutc;
                    me.Update(pvm);
                }
            }
        }

        /// <summary>
        /// Returns the highest UpdatedOnSutc across all overrides. The ?? 0 turns a missing result
        /// into 0, so an empty table reports 0.
        /// </summary>
        public static int GetVehicleServiceScheduleAndIntervalOverrideUpdatedOnSutc()
        {
            lock (locker)
            {
                if(me == null)
                    throw new DbNotInitializedException();
                return me.ExecuteScalarInt32("SELECT MAX (UpdatedOnSutc) AS Value FROM VehicleServiceScheduleAndIntervalOverride") ?? 0;
            }
        }

        /// <summary>
        /// Highest UpdatedOnSutc among company defaults; 0 when there is no value.
        /// </summary>
        public static int GetCompanyDefaultVehicleServiceIntervalUpdatedOnSutc()
        {
            lock (locker)
            {
                if(me == null)
                    throw new DbNotInitializedException();
                return me.ExecuteScalarInt32("SELECT MAX (UpdatedOnSutc) AS Value FROM CompanyDefaultVehicleServiceInterval") ?? 0;
            }
        }

        /// <summary>
        /// Highest UpdatedOnSutc among purpose visibility rows; 0 when there is no value.
        /// </summary>
        public static int GetPurposeVisibilityMappingUpdatedOnSutc()
        {
            lock (locker)
            {
                if(me == null)
                    throw new DbNotInitializedException();
                return me.ExecuteScalarInt32("SELECT MAX (UpdatedOnSutc) AS Value FROM PurposeVisibilityMapping") ?? 0;
            }
        }

        /// <summary>
        /// Returns the mapping for the attribute value, or null.
        /// </summary>
        public static PurposeVisibilityMapping GetPurposeVisibilityMapping(int attributeValueId)
        {
            lock (locker)
            {
                if(me == null)
                    throw new DbNotInitializedException();
                return me.Table<PurposeVisibilityMapping>().Where(a=>a.AttributeValueId==attributeValueId).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the company default for one service, or null.
        /// </summary>
        public static CompanyDefaultVehicleServiceInterval GetCompanyDefaultVehicleServiceInterval(int vehicleServiceAttributeValueId)
        {
            lock (locker)
            {
                if(me == null)
                    throw new DbNotInitializedException();
                return me.Table<CompanyDefaultVehicleServiceInterval>().Where(a=>a.VehicleServiceAttributeValueId==vehicleServiceAttributeValueId).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the override for one asset and service pair, or null.
        /// </summary>
        public static VehicleServiceScheduleAndIntervalOverride GetVehicleServiceScheduleAndIntervalOverride(int assetId, int vehicleServiceAttributeValueIdattributeValueId)
        {
            lock (locker)
            {
                if(me == null)
                    throw new DbNotInitializedException();
                return me.Table<VehicleServiceScheduleAndIntervalOverride>().Where(a=>a.VehicleServiceAttributeValueId==vehicleServiceAttributeValueIdattributeValueId && a.AssetId==assetId).FirstOrDefault();
            }
        }

        /// <summary>
        /// Schedule-only update from the server, guarded by UpdatedOnSutc &lt;= incoming. It leaves
        /// the interval columns alone and clears ScheduleTemporaryPrecalculatedByClient. The Guid
        /// is bound as text, or as NULL when absent. It never inserts, so it returns 0 when no row
        /// exists for the pair or when the stored row is newer.
        /// </summary>
        public static int VehicleServiceScheduleUpdated(int assetId, int vehicleServiceAttributeValueId, Guid? lastServiceExpenseId, int? lastServiceOnSutc, long? lastServiceOnOdometer, int? nextServiceOnSutc, long? nextServiceOnOdometer, int updatedOnSutc)
        {
            lock (locker)
            {
                if(me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE VehicleServiceScheduleAndIntervalOverride SET LastServiceExpenseId = ?, LastServiceOnSutc = ? , LastServiceOnOdometer = ?, NextServiceOnSutc = ?, NextServiceOnOdometer = ?, UpdatedOnSutc = ?, ScheduleTemporaryPrecalculatedByClient = 0 WHERE VehicleServiceAttributeValueId = ? AND AssetId = ? AND UpdatedOnSutc <= ?",
                                                             lastServiceExpenseId != null ? lastServiceExpenseId.ToString() : null,
                                                             lastServiceOnSutc,
                                                             lastServiceOnOdometer,
                                                             nextServiceOnSutc,
                                                             nextServiceOnOdometer,
                                                             updatedOnSutc,
                                                             vehicleServiceAttributeValueId,
                                                             assetId,
                                                             updatedOnSutc);
            }
        }

        /// <summary>
        /// Returns rows whose schedule was computed locally and not yet replaced from the server,
        /// as a lazy query read on enumeration.
        /// </summary>
        public static IEnumerable<VehicleServiceScheduleAndIntervalOverride> GetTemporaryPrecalculatedVehicleServiceSchedules()
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Table<VehicleServiceScheduleAndIntervalOverride>().Where(e => e.ScheduleTemporaryPrecalculatedByClient == true);
            }
        }

        /// <summary>
        /// Returns the first place with the id, or null.
        /// </summary>
        public static Briveren.Client.Data.Model.Place GetPlace(int placeId)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Table<Place>().Where(a => a.PlaceId == placeId).FirstOrDefault();
            }
        }

        /// <summary>
        /// Places not flagged deleted, read into an array inside the lock.
        /// </summary>
        public static Place[] GetAvailablePlaces()
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Table<Place>().Where(p => p.IsDeleted == false).ToArray<Place>();
            }
        }

        /// <summary>
        /// Highest PlaceSyncVersion; 0 when there is no value.
        /// </summary>
        public static int GetPlaceSyncVersion()
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.ExecuteScalarInt32("SELECT MAX (PlaceSyncVersion) AS Value FROM Place") ?? 0;
            }
        }

        public static void UpdatePlace(Place place)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Update(place);
            }
        }

        public static void InsertPlace(Place place)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Insert(place);
            }
        }

        /// <summary>
        /// Signature of listeners that are told about every UpdateSyncParameter call.
        /// </summary>
        public delegate void OnSyncParameterUpdatedHandler(SyncParametersIdentifiers identifier, SyncParameterType parameterType, int value);

        /// <summary>
        /// Raised by UpdateSyncParameter while it still holds the lock, so handlers run inside it.
        /// </summary>
        public static event OnSyncParameterUpdatedHandler OnSyncParameterUpdated;

        /// <summary>
        /// Keeps one value per pair of identifier and type that only ever rises: the UPDATE
        /// succeeds only when the new value exceeds the stored one. If nothing changed, a COUNT
        /// tells an existing equal-or-higher row apart from a missing row, and only a missing row
        /// leads to an insert. With a stored 10 and a value of 7, the UPDATE touches nothing, the
        /// COUNT is 1, nothing is inserted, and 10 stays.
        /// </summary>
        public static void UpdateSyncParameter(SyncParametersIdentifiers identifier, SyncParameterType parameterType, int value)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();

                int rowsAffected = Convert.ToInt32(me.Execute("UPDATE SyncParameterItem SET Value = ? WHERE Identifier = ? AND SyncParameterTypeId = ? AND Value < ?", value, (int)identifier, (int)parameterType, value));

                if (rowsAffected == 0)
                {
                    // few possibilities
                    // 1. value is lower than existing value -> without where claws it would update to lower value
                    // 2. value if higher, but row is missing -> add it to db
                    rowsAffected = Convert.ToInt32(me.ExecuteScalarInt32("SELECT COUNT(*) AS Value FROM SyncParameterItem WHERE Identifier = " + ((int)identifier).ToString() + " AND SyncParameterTypeId = " + ((int)parameterType)));

                    if (rowsAffected == 0)
                    {
                        me.Execute("INSERT INTO SyncParameterItem (Identifier, SyncParameterTypeId, Value) VALUES (?,?,?)", (int)identifier, (int)parameterType, value);
                    }
                }

                // notify
                OnSyncParameterUpdatedHandler del = OnSyncParameterUpdated;
                // The handler is copied to a local first, so an unsubscribe between the null test
                // and the call cannot leave it null. It fires on every call, even when the stored
                // value did not change, and it receives the passed value rather than the stored
                // one: in the example above, listeners get 7.
                if (del != null)
                {
                    del(identifier, parameterType, value);
                }

            }
        }

        /// <summary>
        /// Returns the first row for the pair, or null. The enum values are written into the SQL
        /// text as integers.
        /// </summary>
        public static SyncParameterItem GetSyncParameterValue(SyncParametersIdentifiers identifier, SyncParameterType parameterType)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();

                IEnumerable<SyncParameterItem> items = me.DeferredQuery<SyncParameterItem>("SELECT * FROM SyncParameterItem WHERE Identifier = " + ((int)identifier).ToString() + " AND SyncParameterTypeId = " + ((int)parameterType).ToString());

                return items.FirstOrDefault();

            }
        }

        /// <summary>
        /// Insert fills the autoincrement Version into changeItem. That new version then raises the
        /// MyHighest parameter for LastTripBookChangeVersion through UpdateSyncParameter, within
        /// the same hold of the lock.
        /// </summary>
        public static void InsertTripBookChange(TripBookChangeItem changeItem)
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Insert(changeItem);
                UpdateSyncParameter(SyncParametersIdentifiers.LastTripBookChangeVersion, SyncParameterType.MyHighest, changeItem.Version);
            }
        }

        /// <summary>
        /// Returns change items strictly after versionFrom, so passing the last version already
        /// handled yields only newer items.
        /// </summary>
        public static TripBookChangeItem[] GetTripBookChangeItems(Int32 versionFrom)
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Table<TripBookChangeItem>().Where(t => t.Version > versionFrom).ToArray<TripBookChangeItem>();
            }        
        }

        /// <summary>
        /// Records the server id of a client track. The affected row count is discarded, so an
        /// unknown TrackId passes silently.
        /// </summary>
        public static void UpdateTrackWithServerId(Int32 clientTrackId, Int64 serverTrackId)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Execute("UPDATE Track SET ServerTrackId = ? WHERE TrackId = ?", serverTrackId, clientTrackId);
            }
        }

        /// <summary>
        /// Only ever sets IsInTrash to 1, under the usual timestamp guard; it never clears the
        /// flag. Returns the affected row count.
        /// </summary>
        public static int MoveTrackGroupToTrashFromServer(Guid trackGroupId, int updatedOnSutc)
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE TrackGroupInfo SET IsInTrash = 1, IsInTrashUpdatedOnSutc = ? WHERE TrackGroupId = ?  AND IsInTrashUpdatedOnSutc <= ?", updatedOnSutc,trackGroupId.ToString(),updatedOnSutc);
            }
        }

        /// <summary>
        /// Overwrites every sharing column unconditionally. There is no timestamp guard, so
        /// whichever call runs last wins.
        /// </summary>
        public static int TrackGroupSharingChangeFromServer(Guid trackGroupId, Guid? shareToken, Guid? lastShareByAccountId, int? lastShareOnSutc, Guid? lastUnshareByAccountId, int? lastUnshareOnSutc)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE TrackGroupInfo SET ShareToken = ?, LastShareByAccountId = ?, LastShareOnSutc = ?, LastUnshareByAccountId = ?, LastUnshareOnSutc = ? WHERE TrackGroupId = ?",
                    shareToken, lastShareByAccountId, lastShareOnSutc, lastUnshareByAccountId, lastUnshareOnSutc, trackGroupId);
            }
        }

        /// <summary>
        /// Renames under the NameUpdatedOnSutc guard and returns the affected row count.
        /// </summary>
        public static int TrackGroupRenameFromServer(Guid trackGroupId, string name, int updatedOnSutc)
        {
	        lock(locker)
            {
                 if(me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE TrackGroupInfo SET Name = ?, NameUpdatedOnSutc = ? WHERE TrackGroupId = ? AND NameUpdatedOnSutc <= ?", name, updatedOnSutc, trackGroupId.ToString(), updatedOnSutc);
            }
        }

        /// <summary>
        /// The permission enum is cast to byte before binding, and the usual
        /// PermissionUpdatedOnSutc guard applies.
        /// </summary>
        internal static int TrackGroupPermissionChangeFromServer(Guid trackGroupId, Permission permission, int updatedOnSutc)
        {	
	        lock(locker)
            {
                 if(me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE TrackGroupInfo SET PermissionId = ?, PermissionUpdatedOnSutc = ? WHERE TrackGroupId = ? AND PermissionUpdatedOnSutc <= ?", (byte)permission, updatedOnSutc, trackGroupId.ToString(), updatedOnSutc);
            }
        }

        /// <summary>
        /// Unlike the expense guards, this one also accepts a NULL stored timestamp. That lets the
        /// first server value land on rows whose DistanceAdjustmentUpdatedOnSutc was never set;
        /// columns added by ALTER TABLE start as NULL in existing rows. A null distanceAdjustment
        /// clears the column.
        /// </summary>
        internal static int TrackGroupDistanceAdjustmentFromServer(Guid trackGroupId, int? distanceAdjustment, int updatedOnSutc)
        {
            	        lock(locker)
            {
                 if(me == null)
                     throw new DbNotInitializedException();
                return me.Execute("UPDATE TrackGroupInfo SET DistanceAdjustment = ?, DistanceAdjustmentUpdatedOnSutc = ? WHERE TrackGroupId = ? AND (DistanceAdjustmentUpdatedOnSutc <= ? OR DistanceAdjustmentUpdatedOnSutc is NULL)", distanceAdjustment, updatedOnSutc, trackGroupId.ToString(), updatedOnSutc);
            }
        }

        /// <summary>
        /// Same NULL-accepting guard, applied to the start odometer adjustment.
        /// </summary>
        internal static int TrackGroupOdometerStartAdjustmentFromServer(Guid trackGroupId, long odometer, int updatedOnSutc)
        {
            	        lock(locker)
            {
                if(me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE TrackGroupInfo SET OdometerStartAdjustment = ?, OdometerStartAdjustmentUpdatedOnSutc = ? WHERE TrackGroupId = ? AND (OdometerStartAdjustmentUpdatedOnSutc <= ? OR OdometerStartAdjustmentUpdatedOnSutc is NULL)", odometer, updatedOnSutc, trackGroupId.ToString(), updatedOnSutc);
            }
        }

        /// <summary>
        /// Same NULL-accepting guard, applied to the end odometer adjustment.
        /// </summary>
        internal static int TrackGroupOdometerEndAdjustmentFromServer(Guid trackGroupId, long odometer, int updatedOnSutc)
        {
            	        lock(locker)
            {
                 if(me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE TrackGroupInfo SET OdometerEndAdjustment = ?, OdometerEndAdjustmentUpdatedOnSutc = ? WHERE TrackGroupId = ? AND (OdometerEndAdjustmentUpdatedOnSutc <= ? OR OdometerEndAdjustmentUpdatedOnSutc is NULL)", odometer, updatedOnSutc, trackGroupId.ToString(), updatedOnSutc);
            }
        }

        /// <summary>
        /// Same NULL-accepting guard, applied to the custom start address. A null string clears it.
        /// </summary>
        internal static int TrackGroupCustomAddressFromChangeFromServer(Guid trackGroupId, String customAddress, int updatedOnSutc)
        {
             	        lock(locker)
            {
                if(me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE TrackGroupInfo SET CustomAddressFrom = ?, CustomAddressFromUpdatedOnSutc = ? WHERE TrackGroupId = ? AND (CustomAddressFromUpdatedOnSutc <= ? OR CustomAddressFromUpdatedOnSutc IS NULL)", customAddress, updatedOnSutc, trackGroupId.ToString(), updatedOnSutc);
            }
        }

        /// <summary>
        /// Same NULL-accepting guard, applied to the custom end address.
        /// </summary>
        internal static int TrackGroupCustomAddressToChangeFromServer(Guid trackGroupId, String customAddress, int updatedOnSutc)
        {
                    	        lock(locker)
            {
                 if(me == null)
                    throw new DbNotInitializedException();
                return me.Execute("UPDATE TrackGroupInfo SET CustomAddressTo = ?, CustomAddressToUpdatedOnSutc = ? WHERE TrackGroupId = ? AND (CustomAddressToUpdatedOnSutc <= ? OR CustomAddressToUpdatedOnSutc IS NULL)", customAddress, updatedOnSutc, trackGroupId.ToString(), updatedOnSutc);
            }
        }

        /// <summary>
        /// Looks up by AccountClientId, the integer key introduced when Account was recreated in
        /// the 1 to 2 step, not by the text AccountId.
        /// </summary>
        public static Account GetAccount(int accountId)
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Table<Account>().Where(a => a.AccountClientId == accountId).FirstOrDefault();
            }
        }

        /// <summary>
        /// Accounts not flagged deleted.
        /// </summary>
        public static Account[] GetAvailableAccounts()
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Table<Account>().Where(a => a.IsDeleted == false).ToArray<Account>();
            }        
        }

        /// <summary>
        /// Highest AccountsSyncVersion; 0 when there is no value.
        /// </summary>
        public static int GetAccountSyncVersion()
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.ExecuteScalarInt32("SELECT MAX (AccountsSyncVersion) AS Value FROM Account") ?? 0;
            }
        }

        public static void UpdateAccount(Account account)
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Update(account);
            }        
        }

        public static void InsertAccount(Account account)
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Insert(account);
            }
        }


        /// <summary>
        /// Parameterless notification raised by InsertAsset and UpdateAsset.
        /// </summary>
        public delegate void OnAssetsUpdatedHandler();

        public static event OnAssetsUpdatedHandler OnAssetsUpdated;

        /// <summary>
        /// Returns true when any asset has a negative AssetId. The count runs in SQL, and only
        /// whether it is above zero is used.
        /// </summary>
        public static bool HasLocalAssets()
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                int count = me.Table<Asset>().Where(a => a.AssetId < 0).Count();

                if (count > 0)
                    return true;
                return false;

            }        

        }

        /// <summary>
        /// Assets not flagged deleted, read into an array inside the lock.
        /// </summary>
        public static Asset[] GetAvailableAssets()
        {
	        lock(locker)
            {
                 if(me == null)
                    throw new DbNotInitializedException();
                return me.Table<Asset>().Where(a => a.IsDeleted == false).ToArray<Asset>();
            }            
        }

        public static Asset GetAsset(Int32 assetId)
        {
 	        lock(locker)
            {
                 if(me == null)
                    throw new DbNotInitializedException();
                return me.Table<Asset>().Where(a => a.AssetId == assetId).FirstOrDefault();
            }           
        }

        /// <summary>
        /// Highest AssetSyncVersion; 0 when there is no value.
        /// </summary>
        public static int GetAssetSyncVersion()
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.ExecuteScalarInt32("SELECT MAX (AssetSyncVersion) AS Value FROM Asset") ?? 0;
            }
        }

        /// <summary>
        /// Sets only the Odometer column and, unlike UpdateAsset, raises no OnAssetsUpdated.
        /// </summary>
        public static void UpdateAssetOdometer(int assetId, long odometerValue)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Execute("UPDATE Asset SET Odometer=? WHERE AssetId=?", odometerValue, assetId);
            }
        }

        /// <summary>
        /// OnAssetsUpdated fires after the lock block ends. An Update that throws leaves the method
        /// before the event is raised.
        /// </summary>
        public static void UpdateAsset(Asset asset)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Update(asset);
            }
            FireOnAssetsUpdated();
        }

        /// <summary>
        /// As in UpdateAsset, the event is raised after the insert, outside the lock block.
        /// </summary>
        public static void InsertAsset(Asset asset)
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Insert(asset);
            }
            FireOnAssetsUpdated();
        }

        /// <summary>
        /// All calibrations for all assets.
        /// </summary>
        public static ManualOdometerCalibration[] GetManualCalibrations()
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Table<ManualOdometerCalibration>().Select(a => a).ToArray<ManualOdometerCalibration>();
            }
        }


        public static void InsertManualCalibration(ManualOdometerCalibration calibration)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Insert(calibration);
            }
        }

        /// <summary>
        /// The calibration table has no key, so every row matching all three values is removed,
        /// duplicates included. The values are formatted into the SQL text as numbers.
        /// </summary>
        public static void DeleteManualOdometerCalibration(int assetId, long odometerValue, int calibratedOnSutc)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Execute(String.Format("DELETE FROM ManualOdometerCalibration WHERE AssetId = {0} AND Odometer = {1} AND CalibratedOnSutc = {2}", assetId, odometerValue, calibratedOnSutc));
            }
        }

        /// <summary>
        /// Removes every calibration of one asset.
        /// </summary>
        public static void DeleteManualOdometerCalibrations(int assetId)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
	            me.Execute(String.Format("DELETE FROM ManualOdometerCalibration WHERE AssetId = {0}", assetId));
            }
        }

        /// <summary>
        /// Returns the first sync record with exactly this asset and odometer, or null.
        /// </summary>
        public static OdometerSynchronisationSentToServer GetOdometerSynchronisationSentToServer(int assetId, long odometerValue)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Table<OdometerSynchronisationSentToServer>().Where(s => s.AssetId == assetId && s.Odometer == odometerValue).FirstOrDefault();
            }

        }

        /// <summary>
        /// timeFrom is an upper bound: rows with SyncOnSutc at or before it are removed.
        /// </summary>
        public static void DeleteOdometerSynchronisations(int assetId, int timeFrom)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Execute(String.Format("DELETE FROM OdometerSynchronisationSentToServer WHERE AssetId = {0} AND SyncOnSutc <= {1}", assetId, timeFrom));
            }
        }

        internal static void InsertOdometerSynchronisationSentToServer(OdometerSynchronisationSentToServer sync)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Insert(sync);
            }
        }

        /// <summary>
        /// Copies the delegate before the null test, so an unsubscribe between the test and the
        /// call cannot leave it null.
        /// </summary>
        private static void FireOnAssetsUpdated()
        {
            OnAssetsUpdatedHandler del = OnAssetsUpdated;
            if (del != null)
            {
                del();
            }
        }

        /// <summary>
        /// Names the blob container used for this database's track points and parameters. Init sets
        /// it.
        /// </summary>
        public static Guid DbId { get; set; }

        /// <summary>
        /// Init sets this before the connection opens. UpgradeFrom1to2 stamps it on existing rows,
        /// and the "my" track queries filter on it.
        /// </summary>
        public static long InstallationId { get; set; }

        /// <summary>
        /// The storage is resolved on first use and cached in blobStorage. None of the blob methods
        /// take the lock.
        /// </summary>
        public static IBlobStorage BlobStorage
        {
            get
            {
                if (blobStorage == null)
                {
                    blobStorage = SimpleDependencyResolver.Resolve<IBlobStorage>();
                }
                return blobStorage;
            }
        }

        protected static string dbLocation;
        /// <summary>
        /// Prefix of the database file name: Init names the file "db_" followed by the DbId.
        /// </summary>
        private const string dbPrefix = "db_";

        /// <summary>
        /// Opens the file and migrates it. `me` is set first because GetDbVersion,
        /// ExecuteComplexNonQuery and the scalar helpers all work through the static field. Each if
        /// falls through to the next. A file at version 3 therefore runs every step from 3 to 4 up
        /// to 7 to 8 in one pass. An empty file, reported as -1, runs the initial script and then
        /// every step.
        /// </summary>
        protected BriverenAppRepository(string path)
            : base(path, true)
        {
            lock (locker)
            {
                me = this;
                // Creates DbVersion if it is missing, so GetDbVersion can query it even on a new
                // file or one from before version tracking.
                CreateTable<DbVersion>();
                int dbVersion = GetDbVersion();
                // Keeps the version found at open, which becomes the from-version of the
                // after-upgrade task.
                int prevVersion = dbVersion;
                if (dbVersion == -1)
                {
                    ExecuteComplexNonQuery(initialDbScript);
                    dbVersion = 0;
                }
                if (dbVersion == 0)
                {
                    UpgradeFrom0to1();
                    dbVersion = 1;
                }
                if (dbVersion == 1)
                {
                    UpgradeFrom1to2();
                    dbVersion = 2;
                }
                if (dbVersion == 2)
                {
                    UpgradeFrom2to3();
                    dbVersion = 3;
                }
                if (dbVersion == 3)
                {
                    UpgradeFrom3to4();
                    dbVersion = 4;
                }
                if (dbVersion == 4)
                {
                    UpgradeFrom4to5();
                    dbVersion = 5;
                }
                if (dbVersion == 5)
                {
                    UpgradeFrom5to6();
                    dbVersion = 6;
                    // Only the 5 to 6 step queues a task, recording DownloadExpenses with the
                    // version found at open. A file opened at 3 gets a task from 3 to 6; an empty
                    // file gets one from -1 to 6. The call follows UpgradeFrom5to6 because the
                    // AfterDBUpgradeTask table is created by that script.
                    InsertAfterDBUpgradeTask(Briveren.Client.Data.Model.AfterDBUpgradeTaskType.DownloadExpenses, prevVersion, dbVersion, null);
                }
                if (dbVersion == 6)
                {
                    UpgradeFrom6to7();
                    dbVersion = 7;
                }
                if (dbVersion == 7)
                {
                    UpgradeFrom7to8();
                    dbVersion = 8;
                }
            }
        }

        /// <summary>
        /// Adds one task row. The key is autoincrement, so repeated calls for the same type add
        /// more rows, and GetAfterDBUpgradeTask returns only the first.
        /// </summary>
        public static void InsertAfterDBUpgradeTask(Briveren.Client.Data.Model.AfterDBUpgradeTaskType taskType, int upgradedFromVersion, int upgradedToVersion, string parameters)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                AfterDBUpgradeTask task = new AfterDBUpgradeTask()
                {
                    AfterDBUpgradeTaskType = taskType,
                    UpgradedFromVersion = upgradedFromVersion,
                    UpgradedToVersion = upgradedToVersion,
                    Parameters = parameters
                };
                me.Insert(task);
            }
        }

        public static AfterDBUpgradeTask GetAfterDBUpgradeTask(Briveren.Client.Data.Model.AfterDBUpgradeTaskType taskType)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                // Returns the first task of the type, or null when none is pending.
                return me.Table<AfterDBUpgradeTask>().Where(a => a.AfterDBUpgradeTaskTypeId==(int)taskType).FirstOrDefault();
            }
        }

        /// <summary>
        /// Removes every pending task of the type.
        /// </summary>
        public static void DeleteAfterUpgradeTask(Briveren.Client.Data.Model.AfterDBUpgradeTaskType taskType)
        {
            lock (locker)
            {
                 if(me == null)
                    throw new DbNotInitializedException();
                me.Execute(String.Format("DELETE FROM AfterDBUpgradeTask WHERE AfterDBUpgradeTaskTypeId = {0}", (int)taskType));
            }        
        }

        /// <summary>
        /// Adds TrackGroupInfo with one row per distinct TrackGroupId already in Track. Adjustments
        /// and their timestamps are set to 0.
        /// </summary>
        private void UpgradeFrom0to1()
        {
            // Create tables 
            Execute(@"CREATE TABLE ""TrackGroupInfo""( ""TrackGroupId"" varchar(36) primary key not null , ""OdometerStartAdjustmentUpdatedOnSutc"" integer , ""OdometerStartAdjustment"" bigint , ""OdometerStartAdjustmentOnServer"" integer ,""OdometerEndAdjustmentUpdatedOnSutc"" integer ,""OdometerEndAdjustment"" bigint, ""OdometerEndAdjustmentOnServer"" integer  )");
            Execute(@"insert into trackgroupinfo  (TrackGroupId, OdometerStartAdjustmentUpdatedOnSutc, OdometerStartAdjustment, OdometerEndAdjustmentUpdatedOnSutc, OdometerEndAdjustment)  SELECT distinct TrackGroupId,0,0,0,0 from Track");
            // Version 1 is the first time DbVersion receives a row, so UpdateDbVersion inserts
            // here and updates on every later step.
            UpdateDbVersion(1);
        }

        private void UpgradeFrom1to2()
        {
            ExecuteComplexNonQuery(from1To2Script);
            // Reads InstallationId, which Init assigns before constructing the repository.
            Execute("UPDATE TrackGroupInfo SET InstallationId = ?", InstallationId.ToString());
            Execute("UPDATE Track SET InstallationId = ?", InstallationId.ToString());
            // Every existing track and group row gets the same fixed PlatformId value.
            Execute("UPDATE Track SET PlatformId = ?", 5);
            Execute("UPDATE TrackGroupInfo SET PlatformId = ?", 5);
            // Seeds a SyncParameterItem row with the highest change version only when queued
            // change items exist. An empty queue yields no usable MAX, and the ?? 0 skips the
            // insert.
            if ((ExecuteScalarInt32("SELECT MAX(Version) as Value FROM TripBookChangeItem") ?? 0) != 0)
            {
                Execute("INSERT INTO SyncParameterItem(Identifier,SyncParameterTypeId,Value) VALUES(1007,1,(SELECT MAX(Version) as Value FROM TripBookChangeItem)) ");
            }

            UpdateDbVersion(2);
        }

        /// <summary>
        /// Both columns start as NULL in existing rows, which is why the distance adjustment guard
        /// also accepts NULL.
        /// </summary>
        private void UpgradeFrom2to3()
        {
            Execute("ALTER TABLE TrackGroupInfo ADD COLUMN DistanceAdjustment integer");
            Execute("ALTER TABLE TrackGroupInfo ADD COLUMN DistanceAdjustmentUpdatedOnSutc integer");
            UpdateDbVersion(3);
        }

        /// <summary>
        /// The four added timestamp columns start as NULL in existing rows.
        /// </summary>
        private void UpgradeFrom3to4()
        {
            Execute("ALTER TABLE TrackGroupInfo ADD COLUMN NonGpsTrackGroupStartPositionUpdatedOnSutc integer");
            Execute("ALTER TABLE TrackGroupInfo ADD COLUMN NonGpsTrackGroupEndPositionUpdatedOnSutc integer");
            Execute("ALTER TABLE TrackGroupInfo ADD COLUMN NonGpsTrackGroupStartGeocodingUpdatedOnSutc integer");
            Execute("ALTER TABLE TrackGroupInfo ADD COLUMN NonGpsTrackGroupEndGeocodingUpdatedOnSutc integer");
            UpdateDbVersion(4);
        }

        /// <summary>
        /// Adds the start and stop reason columns; existing rows hold NULL.
        /// </summary>
        private void UpgradeFrom4to5()
        {
            Execute("ALTER TABLE TrackGroupInfo ADD COLUMN StartReasonId integer");
            Execute("ALTER TABLE TrackGroupInfo ADD COLUMN StopReasonId integer");
            Execute("ALTER TABLE TrackGroupInfo ADD COLUMN StartReasonInfo varchar(500)");
            Execute("ALTER TABLE TrackGroupInfo ADD COLUMN StopReasonInfo varchar(500)");
            UpdateDbVersion(5);
        }

        /// <summary>
        /// Runs the expense script and then records version 6, before the constructor queues its
        /// after-upgrade task.
        /// </summary>
        private void UpgradeFrom5to6()
        {
            ExecuteComplexNonQuery(from5To6Script);
            UpdateDbVersion(6);
        }

        private void UpgradeFrom6to7()
        {
            ExecuteComplexNonQuery(from6To7Script);
            UpdateDbVersion(7);
        }

        private void UpgradeFrom7to8()
        {
            ExecuteComplexNonQuery(from7To8Script);
            UpdateDbVersion(8);
        }

        /// <summary>
        /// Version 1 inserts the single row; later versions update it in place.
        /// </summary>
        private void UpdateDbVersion(int version)
        {
            if (version == 1)
                Execute("INSERT INTO DbVersion (Version) VALUES (1)");
            else
                Execute("UPDATE DbVersion SET Version = " + version.ToString());
        }

        /// <summary>
        /// Returns the stored version. A file with a Track table but no version row gives 0, and a
        /// file without Track gives -1, which the constructor treats as empty. It expects `me` to
        /// be set and, unlike the other accessors, does not check it.
        /// </summary>
        public static int GetDbVersion()
        {
            lock (locker)
            {
                int version = 0;
                version = me.ExecuteScalarInt32("select Version AS Value from DbVersion") ?? 0;

                if (version == 0)
                {
                    //first version 1 didn't have version table
                    int result = me.ExecuteScalarInt32("SELECT count(name) as Value FROM sqlite_master WHERE type='table' AND name='Track';") ?? 0;

                    if (result != 1)
                    {
                        // empty db need to by initialized to version 0
                        version = -1;
                    }
                }
                return version;
            }
        }

        /// <summary>
        /// Any open database is stopped first. InstallationId and DbId are set before the
        /// constructor runs, because migrations and blob names read them. Stop and the constructor
        /// take the same reentrant lock, so the whole switch happens in one hold.
        /// </summary>
        public static void Init(Guid dbId, long installationId)
        {
            lock (locker)
            {
                if (me != null)
                {
                    Stop();
                }
                // The path is the device's EnvironmentFolder plus "db_" and the DbId, so each DbId
                // gets its own file.
                IDeviceInformation device = SimpleDependencyResolver.Resolve<IDeviceInformation>();
                string path = Path.Combine(device.EnvironmentFolder, string.Format("{0}{1}", dbPrefix, dbId.ToString()));
                InstallationId = installationId;
                DbId = dbId;
                me = new BriverenAppRepository(path);
                Log.Information("Db initialized to id:{0}", dbId);
            }
        }

        /// <summary>
        /// Closes and disposes the connection and clears `me`, after which accessor calls throw
        /// DbNotInitializedException. With nothing open it only logs.
        /// </summary>
        public static void Stop()
        {
            lock (locker)
            {
                Log.Information("Db stopping");
                if (me == null)
                {
                    return;
                }
                me.Close();
                me.Dispose();
                me = null;
            }
        }

        /// <summary>
        /// Splits a script on semicolons and runs each non-blank piece through `me`. A trailing
        /// semicolon leaves a blank piece, which is skipped. The split is purely textual, so
        /// statements must not contain a semicolon inside a literal.
        /// </summary>
        protected void ExecuteComplexNonQuery(string query)
        {
            foreach (string str in query.Split(';'))
            {
                if (str.Trim().Equals(String.Empty))
                    continue;
                me.Execute(str);
            }
        }

        /// <summary>
        /// Maps the first row's Value column, which is why the scalar queries alias their result AS
        /// Value. Returns null when no row comes back.
        /// </summary>
        protected int? ExecuteScalarInt32(string query)
        {
            List<ScalarValueInt32> s = me.Query<ScalarValueInt32>(query);
            if (s != null && s.Count > 0)
                return s[0].Value;
            else
                return null;
        }

        /// <summary>
        /// Same as ExecuteScalarInt32, for a long Value column.
        /// </summary>
        protected long? ExecuteScalarInt64(string query)
        {
            List<ScalarValueInt64> s = me.Query<ScalarValueInt64>(query);
            if (s != null && s.Count > 0)
                return s[0].Value;
            else
                return null;
        }

        /// <summary>
        /// Same as ExecuteScalarInt32, for a Guid Value column; GetTrackGroupForOdometer uses it.
        /// </summary>
        protected Guid? ExecuteScalarGuid(string query)
        {
            List<ScalarValueGuid> s = me.Query<ScalarValueGuid>(query);
            if (s != null && s.Count > 0)
                return s[0].Value;
            else
                return null;
        }


        /// <summary>
        /// Takes up to 100 of the most recent non-empty group names by rowid, then removes
        /// duplicates. With the filter "work", the bound pattern is "%work%". Duplicates are
        /// removed after the limit, so repeated names leave fewer than 100 results.
        /// </summary>
        internal static string[] GetTripNamesForAutocomplete(string filter)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                string query = "select distinct (Name) as Name from (select rowid, Name from TrackGroupInfo WHERE NAME <> '' AND NAME IS NOT NULL";
                List<object> args = new List<object>();
                if (!String.IsNullOrEmpty(filter))
                {
                    query += " AND Name Like ?";
                    args.Add("%" + filter + "%");
                }
                query += " order by rowid desc limit 100)";
                List<NameAutocompleteItem> l = me.Query<NameAutocompleteItem>(query, args.ToArray());
                if (l == null)
                    return null;
                return l.Select(x => x.Name).ToArray();
            }
        }

        /// <summary>
        /// Returns the first track with the id, or null.
        /// </summary>
        public static Track GetTrack(Int32 trackId)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Table<Track>().Where(t => t.TrackId == trackId).FirstOrDefault();
            }
        }
        /// <summary>
        /// Estimates an odometer reading near recordedOnSutc from the closest track within seven
        /// days on either side. The candidates are the latest track finishing before the time and
        /// the earliest track starting after it. The nearer one wins, with the left one winning a
        /// tie, and vehicleId gets that track's asset. At 1000000, a finish at 999000 (gap 1000)
        /// against a start at 1000500 (gap 500) gives the later track's OdometerStart.
        /// </summary>
        public static long? GetOdometer(Int32 recordedOnSutc, out int? vehicleId)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                vehicleId = null;
                int timeFrame = 60 * 60 * 24 * 7; // 7days
                int timefrom = recordedOnSutc - timeFrame;
                int timeTo = recordedOnSutc + timeFrame;

                // The strict inequalities exclude a track that finishes exactly at recordedOnSutc.
                // Tracks without an asset and tracks in trash are skipped.
                var speedAdjustment = me.Table<Track>().Where(t => t.AssetId != null && t.FinishedOnSutc > timefrom && t.FinishedOnSutc < recordedOnSutc && t.IsInTrash == false).OrderByDescending(s => s.FinishedOnSutc).FirstOrDefault();

                // The tracks are sorted oldest first, so the candidate on the right is the nearest
                // start in the window.
                var rightSpeedAdjustment = me.Table<Track>().Where(t => t.AssetId != null && t.StartedOnSutc < timeTo && t.StartedOnSutc > recordedOnSutc && t.IsInTrash == false).OrderBy(t => t.StartedOnSutc).FirstOrDefault();


                long? odometerValue = null;

                long? distanceLeft = null;
                // A found track whose OdometerEnd is null is treated below as if there were no
                // left candidate.
                if (speedAdjustment != null)
                {
                    distanceLeft = speedAdjustment.OdometerEnd;
                }
                long? distanceRight = null;
                if (rightSpeedAdjustment != null)
                {
                    distanceRight = rightSpeedAdjustment.OdometerStart;
                }

                if (distanceLeft != null && distanceRight == null)
                {
                    odometerValue = distanceLeft.Value;
                    vehicleId = speedAdjustment.AssetId;
                }
                else if (distanceLeft == null && distanceRight != null)
                {
                    odometerValue = distanceRight.Value;
                    vehicleId = rightSpeedAdjustment.AssetId;
                }
                else if (distanceLeft != null && distanceRight != null)
                {
                    int left = recordedOnSutc - speedAdjustment.FinishedOnSutc;
                    int right = rightSpeedAdjustment.StartedOnSutc - recordedOnSutc;
                    if ((left) <= (right))
                    {
                        odometerValue = distanceLeft;
                        vehicleId = speedAdjustment.AssetId;
                    }
                    else
                    {
                        odometerValue = distanceRight;
                        vehicleId = rightSpeedAdjustment.AssetId;
                    }
                }
                else
                {
                    // With no candidate, the result is null and vehicleId stays null.
                    odometerValue = null;
                }
                return odometerValue;
            }
        }

        /// <summary>
        /// Returns the first track with that server id, or null.
        /// </summary>
        public static Track GetTrackByServerId(Int64 serverTrackId)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                Track track = null;
                List<Track> trackList = me.Query<Track>("SELECT * FROM Track WHERE ServerTrackId = ?", serverTrackId);
                if (trackList != null && trackList.Count > 0)
                {
                    track = trackList[0];
                    return track;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns up to count tracks of this installation from trackId upward in ascending order,
        /// limited to origin ids 1 and 4.
        /// </summary>
        public static List<Track> GetMeasuredTracksFromId(Int32 trackId, Int32 count)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                var results = me.Query<Track>("SELECT * FROM Track WHERE TrackId >= ? AND InstallationId = ? AND (TrackOriginId = 1 OR TrackOriginId = 4) ORDER BY TrackId ASC LIMIT ? ", trackId, InstallationId, count);
                return results;
            }
        }

        /// <summary>
        /// Joins tracks to groups and returns the group of the most recently started closed track
        /// recorded by this installation, or null.
        /// </summary>
        public static Guid? GetMyLastClosedTrackGroupId()
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                List<TrackGroupInfo> l = me.Query<TrackGroupInfo>("select * from TrackGroupInfo join Track on Track.TrackGroupId = TrackGroupInfo.TrackGroupId  WHERE IsClosed = 1 AND TrackGroupInfo.InstallationId = ?  ORDER BY StartedOnSutc DESC LIMIT 1", InstallationId);
                if (l != null && l.Count > 0)
                {
                    TrackGroupInfo info = l[0];
                    return info.TrackGroupId;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the track with the highest TrackId that has origin 1 or 4 and belongs to this
        /// installation, or null.
        /// </summary>
        public static Track GetMyLastMeasuredTrack()
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                List<Track> l = me.Query<Track>("SELECT * FROM Track WHERE InstallationId = ? AND (TrackOriginId = 1 OR TrackOriginId = 4) ORDER BY TrackId DESC LIMIT 1", InstallationId);
                if (l != null && l.Count > 0)
                {
                    Track result = l[0];
                    return result;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// A null tgInfo is ignored. Otherwise AttributeValueIds is replaced, and it becomes null
        /// when the group has no mappings.
        /// </summary>
        public static void RetrieveTrackGroupAttributeValues(TrackGroupInfo tgInfo)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                if (tgInfo != null)
                {
                    tgInfo.AttributeValueIds = GetTrackGroupAttributeValues(tgInfo.TrackGroupId);
                }
            }
        }

        /// <summary>
        /// All tracks in a group, in SQLite's row order.
        /// </summary>
        public static List<Track> GetTracks(Guid trackGroupId)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Query<Track>("Select * from Track where TrackGroupId = ?", trackGroupId.ToString());
            }
        }

        public static void UpdateTrack(Track track)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Update(track);
            }
        }

        public static void UpdateTrackGroupInfo(TrackGroupInfo trackGroupInfo)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Update(trackGroupInfo);
            }
        }

        /// <summary>
        /// The deferred query is read once by FirstOrDefault inside the lock. Returns null when
        /// there is no row.
        /// </summary>
        public static TrackGroupInfo GetTrackGroupInfo(Guid trackGroupInfoId)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                var list = me.DeferredQuery<TrackGroupInfo>("SELECT * FROM TrackGroupInfo WHERE TrackGroupId=? LIMIT 1", trackGroupInfoId.ToString());
                return list.FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the newest track groups not in trash, ordered by each group's earliest track
        /// start at or before toTime. The WHERE applies to tracks before grouping, so later tracks
        /// do not count toward that minimum. A group without a TrackGroupInfo row gets NULL for
        /// TrackGroupIsInTrash, fails the = 0 test, and is excluded.
        /// </summary>
        public static List<Guid> GetNotDeletedTrackGroupIds(Int32 toTime, Int32 count)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                // name TrackGroupIsInTrash is important as is it binded to TrackGroupQueryListItem
                var trackGroups = me.Query<TrackGroupQueryListItem>("SELECT TrackGroupId, min(StartedOnSutc) AS StartedOnSutc  , (SELECT IsInTrash From TrackGroupInfo WHERE TrackGroupInfo.TrackGroupId = Track.TrackGroupId) as TrackGroupIsInTrash FROM Track WHERE StartedOnSutc <= ? AND TrackGroupIsInTrash = 0 GROUP BY TrackGroupId ORDER BY StartedOnSutc DESC LIMIT ?", toTime, count);
                if (trackGroups == null)
                    return null;
                return trackGroups.Select(x => x.TrackGroupId).ToList();

            }
        }

        /// <summary>
        /// Insert fills the autoincrement TrackId into track, and that id is what GetTrackBlobName
        /// uses for the track's points.
        /// </summary>
        public static void InsertTrack(Track track)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Insert(track);
            }
        }

        public static void InsertTrackGroupInfo(TrackGroupInfo trackGroupInfo)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Insert(trackGroupInfo);
            }
        }

        /// <summary>
        /// Reads a track's points from its blob in the DbId container. A missing blob returns null,
        /// while a blob with no data returns an empty dataset, so "never stored" and "empty" stay
        /// distinguishable.
        /// </summary>
        public static TrackPointsDataSet GetTrackPoints(Int32 trackId)
        {
            string blobName = GetTrackBlobName(trackId);
            if (!BlobStorage.Exists(DbId.ToString(), blobName))
            {
                return null;
            }
            byte[] data = BlobStorage.GetBlobData(DbId.ToString(), blobName);
            if (data == null)
            {
                return new TrackPointsDataSet();
            }

            TrackPointsDataSet result;
            using (MemoryStream ms = new MemoryStream(data))
            {
                result = briverenClientDataSerializer.Deserialize(ms, null, typeof(TrackPointsDataSet)) as TrackPointsDataSet;
            }
            return result;
        }

        /// <summary>
        /// Serializes the dataset into memory and writes it under the same blob name that
        /// GetTrackPoints reads.
        /// </summary>
        public static void PutTrackPoints(Int32 trackId, TrackPointsDataSet points)
        {
            string blobName = GetTrackBlobName(trackId);
            byte[] data;
            using (MemoryStream ms = new MemoryStream())
            {
                briverenClientDataSerializer.Serialize(ms, points);
                data = ms.ToArray();
            }
            BlobStorage.PutBlobData(DbId.ToString(), blobName, data);
        }

        /// <summary>
        /// Returns one coordinate pair, from a start or an end, of any track whose matching long
        /// address is NULL or empty. The LIMIT 1 applies to the whole UNION, and the result is null
        /// when nothing is left. GetTracksWithoutReverseGeocodingWithCoords then finds every track
        /// at that point.
        /// </summary>
        public static Data.Model.CyradexCoordinates GetNextPositionWithoutReverseGeocoding()
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                List<Data.Model.CyradexCoordinates> l = me.Query<Data.Model.CyradexCoordinates>(@"SELECT DISTINCT XFrom as X, YFrom as Y FROM Track WHERE XFrom IS NOT NULL AND (LongAddressFrom IS NULL OR LongAddressFrom == '') 
UNION 
SELECT DISTINCT XTo as X, YTo as Y 
FROM Track WHERE XTo IS NOT NULL AND (LongAddressTo IS NULL OR LongAddressTo == '') LIMIT 1");
                return l.FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the tracks whose start or end lies exactly at (x, y) while that end's long
        /// address is missing, so one geocoding result can fill all of them.
        /// </summary>
        public static Track[] GetTracksWithoutReverseGeocodingWithCoords(Int32 x, Int32 y)
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                return me.Table<Track>().Where(t => ((t.LongAddressFrom == null || t.LongAddressFrom == "") && t.XFrom == x && t.YFrom == y) || ((t.LongAddressTo == null || t.LongAddressTo == "") && t.XTo == x && t.YTo == y)).ToArray();
            }            
        }

        /// <summary>
        /// Flags only the given track's end geocoding as present on the server.
        /// </summary>
        internal static void SetTrackReverseGeocodingToOnServer(int trackId)
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Execute("UPDATE Track SET ReverseGeocodingToOnServer=1 WHERE TrackID=?", trackId);
            }            
        }

        /// <summary>
        /// Flags only the given track's start geocoding as present on the server.
        /// </summary>
        internal static void SetTrackReverseGeocodingFromOnServer(int trackId)
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Execute("UPDATE Track SET ReverseGeocodingFromOnServer=1 WHERE TrackID=?", trackId);
            }            
        }

        /// <summary>
        /// Marks cumulatively: the starts of all tracks up to and including trackId, but the ends
        /// only of tracks before it. For trackId 5, starts 1 to 5 and ends 1 to 4 are set. The "=
        /// 0" conditions skip rows that are already marked.
        /// </summary>
        internal static void SetTrackStartOnServer(int trackId)
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Execute("UPDATE Track SET IsStartOnServer=1 WHERE TrackID <= ? AND IsStartOnServer=0", trackId);
                me.Execute("UPDATE Track SET IsEndOnServer=1 WHERE TrackID < ? AND IsEndOnServer=0", trackId);
            }
        }

        /// <summary>
        /// Like SetTrackStartOnServer, but the given track's end is included: for trackId 5, both
        /// starts and ends 1 to 5 are set.
        /// </summary>
        internal static void SetTrackEndOnServer(int trackId)
        {
	        lock(locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                me.Execute("UPDATE Track SET IsStartOnServer=1 WHERE TrackID <= ? AND IsStartOnServer=0", trackId);
                me.Execute("UPDATE Track SET IsEndOnServer=1 WHERE TrackID <= ? AND IsEndOnServer=0", trackId);
            }
        }

        /// <summary>
        /// Shared serializer for the blob payloads, created once for the type.
        /// </summary>
        private static BriverenClientDataSerializer briverenClientDataSerializer = new BriverenClientDataSerializer();

        /// <summary>
        /// Blob name of a track: "track_" followed by the id, for example track_42.
        /// </summary>
        internal static string GetTrackBlobName(int trackId)
        {
            return String.Format("track_{0}", trackId);
        }


        /// <summary>
        /// Reads the single blob "endPositionParameters". Returns null when there is no data or
        /// when deserialization throws, since the catch swallows every exception.
        /// </summary>
        public static Briveren.Client.Data.General.TrackerStartEndPositionParameters? GetTrackerStartEndPositionParameters()
        {
            byte[] data = BlobStorage.GetBlobData(DbId.ToString(), "endPositionParameters");
            if (data == null)
            {
                return null;
            }

            Briveren.Client.Data.General.TrackerStartEndPositionParameters? result = null;
            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    result = (Briveren.Client.Data.General.TrackerStartEndPositionParameters)briverenClientDataSerializer.Deserialize(ms, null, typeof(Briveren.Client.Data.General.TrackerStartEndPositionParameters));
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// A value is serialized into the blob; null deletes the blob if it exists.
        /// </summary>
        public static void PutTrackerEndPositionParameters(Briveren.Client.Data.General.TrackerStartEndPositionParameters? value)
        {
            if (value.HasValue)
            {
                byte[] data;
                using (MemoryStream ms = new MemoryStream())
                {
                    briverenClientDataSerializer.Serialize(ms, value);
                    data = ms.ToArray();
                }

                BlobStorage.PutBlobData(DbId.ToString(), "endPositionParameters", data);
            }
            else
            {
                BlobStorage.DeleteBlobIfExist(DbId.ToString(), "endPositionParameters");
            }
        }

        /// <summary>
        /// Finds a track group of the asset whose odometer span contains the given odometer. The
        /// start is OdometerStartAdjustment when set, otherwise the group's lowest track
        /// OdometerStart; the end likewise uses OdometerEndAdjustment or the highest OdometerEnd.
        /// With no adjustments, tracks spanning 1000 to 1400 and 1500 to 2000 give 1000 to 2000, so
        /// 1700 matches. The join yields one row per track, only the first row's Value is returned,
        /// and the result is null when nothing matches.
        /// </summary>
        public static Guid? GetTrackGroupForOdometer(Int32 assetId, Int64 odometer)
        {
            lock (locker)
            {
                if (me == null)
                    throw new DbNotInitializedException();
                // Return guid to trackgroup for score
                string sql = String.Format("select TrackGroupInfo.TrackGroupId as Value, case when OdometerStartAdjustment  is not null then OdometerStartAdjustment else (select min(OdometerStart) from Track Where Track.TrackGroupId = TrackGroupInfo.TrackGroupId) end as OdometerStartCombined, case when OdometerEndAdjustment  is not null then OdometerEndAdjustment else (select max(OdometerEnd) from Track Where Track.TrackGroupId = TrackGroupInfo.TrackGroupId) end as OdometerEndCombined from TrackGroupInfo join Track on Track.TrackGroupId = TrackGroupInfo.TrackGroupId Where OdometerStartCombined <= {1} and OdometerEndCombined >= {1} and Track.AssetId = {0}", assetId, odometer);
                Guid? result = me.ExecuteScalarGuid(sql);
                return result;
            }
        }

        /// <summary>
        /// Cache behind the BlobStorage property, filled on first access.
        /// </summary>
        private static IBlobStorage blobStorage;

        public static object DbLock = new object();
    }

    /// <summary>
    /// Thrown by the accessors while `me` is null, that is, before Init or after Stop.
    /// </summary>
    public class DbNotInitializedException : Exception
    {
        public DbNotInitializedException()
            : base("Db no initialized")
        {
        }
    }
}
