/*
 * Holds one expense as a SQLite row keyed by ExpenseId, and most editable fields have their own
 * UpdatedOnSutc column. Attribute-value ids are not mapped, so they must be set through
 * AttributeValueIds before Tags, Category or ServiceAttributeValues is read. Those three
 * properties resolve the ids against attributes fetched from BriverenRepositoryService, under
 * attributeLock. Consuption and CostPerKmBm derive fill-up figures from the stored
 * since-last-full-tank columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briveren.Client.Services.Services;
using Briveren.Data.General;
using Briveren.Cyradex;
using SQLite;

namespace Briveren.Client.Data.Model
{
    public class Expense
    {
        /// <summary>
        /// C# locks are reentrant, so the Category setter can call the Category getter, which reads
        /// AttributeValueIds, on the same thread without deadlocking.
        /// </summary>
        private object attributeLock = new object();
        /// <summary>
        /// The setter raises this flag even when it is given null, so loaded-but-empty ids are told
        /// apart from ids that were never loaded.
        /// </summary>
        private bool attributeValueIdsRetrieved = false;

        [PrimaryKey]
        public Guid ExpenseId { get; set; }

        public long InstallationId { get; set; }

        public byte ExpenseTypeId { get; set; }

        [Ignore]
        public ExpenseType ExpenseType
        {
            get { return (ExpenseType)ExpenseTypeId; }
            set { ExpenseTypeId = (byte)value; }
        }

        public Guid CreatedByAccountId { get; set; }

        public int CreatedOnSutc { get; set; }

        /// <summary>
        /// From here on, most fields are followed by an int column with an UpdatedOnSutc suffix,
        /// and nothing in this class sets those columns.
        /// </summary>
        public Guid SpentByAccountId { get; set; }

        public int SpentByAccountIdUpdatedOnSutc { get; set; }

        [Indexed]
        public int SpentOnSutc { get; set; }

        [Ignore]
        public DateTime SpentOnUtc
        {
            // Converts through TimeExtensionsClient both ways; only the int column is stored and
            // indexed.
            get { return TimeExtensionsClient.FromCyradexTime(SpentOnSutc); }
            set { SpentOnSutc = TimeExtensionsClient.ToCyradexTime(value); }
        }

        public int SpentOnUpdatedOnSutc { get; set; }

        [Indexed]
        public Guid? TrackGroupId { get; set; }

        [Indexed]
        public int? AssetId { get; set; }

        public int AssetUpdatedOnSutc { get; set; }

        [Indexed]
        public long? Odometer { get; set; }

        public int OdometerUpdatedOnSutc { get; set; }

        public bool IsPartialFillUp { get; set; }

        public int IsPartialFillUpUpdatedOnSutc { get; set; }

        public bool MissedPreviousFillUp { get; set; }

        public int MissedPreviousFillUpUpdatedOnSutc { get; set; }

        public long TotalCostBm { get; set; }

        public int TotalCostBmUpdatedOnSutc { get; set; }

        public double UnitCount { get; set; }

        public int UnitCountUpdatedOnSutc { get; set; }

        public double CostPerUnitDm { get; set; }

        public int CostPerUnitDmUpdatedOnSutc { get; set; }

        public string Note { get; set; }

        public int NoteUpdatedOnSutc { get; set; }

        public bool IsInTrash { get; set; }

        public int IsInTrashUpdatedOnSutc { get; set; }

        public int AttributesUpdatedOnSutc { get; set; }

        [Ignore]
        private int[] attributeValueIds { get; set; }

        [Ignore]
        public int[] AttributeValueIds
        {
            get
            {
                lock (attributeLock)
                {
                    // Throws until the setter has run once, so ids that were never loaded cannot
                    // pass as an empty set.
                    if (!attributeValueIdsRetrieved)
                        throw new InvalidOperationException("AttributeValueIds have not been retreived yet.");
                    return attributeValueIds;
                }
            }
            set
            {
                lock (attributeLock)
                {
                    attributeValueIdsRetrieved = true;
                    attributeValueIds = value;
                }
            }
        }

        public double? LitersSinceLastFullTank { get; set; }

        public int? DistanceSinceLastFullTank { get; set; }

        public int? DistanceSinceLastFillUp { get; set; }

        public long? TotalCostSinceLastFullTankBm { get; set; }

        public int PrecalculatedConsumptionColumnsUpdatedOnSutc { get; set; }

        public bool ConsumptionTemporaryPrecalculatedByClient { get; set; }

        [Ignore]
        public double? Consuption
        {
            get
            {
                // Yields null unless this is a fill-up with both values stored and a nonzero
                // distance.
                if (ExpenseType != ExpenseType.FillUp)
                    return null;
                if (!LitersSinceLastFullTank.HasValue || !DistanceSinceLastFullTank.HasValue)
                    return null;
                if (DistanceSinceLastFullTank.Value == 0)
                    return null;
                // Example: LitersSinceLastFullTank 40 and DistanceSinceLastFullTank 500000 give
                // 100000 * 40 / 500000 = 8.
                return 100000d * LitersSinceLastFullTank.Value / DistanceSinceLastFullTank.Value;
            }
        }

        [Ignore]
        public long? CostPerKmBm
        {
            get
            {
                if (ExpenseType != ExpenseType.FillUp)
                    return null;
                if (!TotalCostSinceLastFullTankBm.HasValue || !DistanceSinceLastFullTank.HasValue)
                    return null;
                if (DistanceSinceLastFullTank.Value == 0)
                    return null;
                // Divides the cost by the distance over 1000, then truncates toward zero: 6000
                // over 500000 gives 6000 / 500 = 12.
                return (long)(TotalCostSinceLastFullTankBm.Value / (DistanceSinceLastFullTank.Value / 1000d));
            }
        }

        [Ignore]
        public IEnumerable<AttributeValue> Tags
        {
            get
            {
                lock (attributeLock)
                {
                    // Reading through the getter throws if the ids were never loaded, and returns
                    // null rather than an empty sequence when no ids are set.
                    if (AttributeValueIds == null || AttributeValueIds.Length == 0)
                        return null;
                    IEnumerable<Attribute> tagAttributes = BriverenRepositoryService.GetAvailableTagAttributes();
                    // Searches non-deleted values of every available tag attribute, then copies
                    // the matches with ToList while the lock is still held.
                    return tagAttributes
                        .SelectMany(a => a.AvailableAttributeValues)
                        .Where(av => AttributeValueIds.Contains(av.AttributeValueId))
                        .ToList();
                }
            }
        }

        [Ignore]
        public AttributeValue Category
        {
            get
            {
                lock (attributeLock)
                {
                    // Same null and not-loaded rules as Tags.
                    if (AttributeValueIds == null || AttributeValueIds.Length == 0)
                        return null;
                    Attribute categoryAttribute = BriverenRepositoryService.GetGeneralExpenseCategoryAttribute();
                    // Only the general expense category attribute is searched, and the first match
                    // wins.
                    return categoryAttribute.AvailableAttributeValues
                        .Where(av => AttributeValueIds.Contains(av.AttributeValueId))
                        .FirstOrDefault();
                }
            }
            set
            {
                lock (attributeLock)
                {
                    if (!attributeValueIdsRetrieved)
                        throw new InvalidOperationException("AttributeValueIds have not been retreived yet.");
                    // A non-null value must come from an ExpenseCategory attribute; null just
                    // clears the category.
                    if (value != null && value.Attribute.AttributeType != AttributeType.ExpenseCategory)
                        throw new InvalidOperationException("AttributeValueIds have not been retreived yet.");
                    // Builds a new array rather than changing the old one, so arrays already
                    // returned stay unchanged.
                    var ids = attributeValueIds == null ? new List<int>() : new List<int>(attributeValueIds);
                    // Example: ids [3, 7] with current category 7, when set to 9, become [3, 9].
                    AttributeValue currentCategory = Category;
                    if (currentCategory != null)
                    {
                        // List.Remove drops only the first occurrence.
                        ids.Remove(currentCategory.AttributeValueId);
                    }
                    if (value != null)
                    {
                        ids.Add(value.AttributeValueId);
                    }
                    attributeValueIds = ids.ToArray();
                }
            }
        }

        [Ignore]
        public IEnumerable<AttributeValue> ServiceAttributeValues
        {
            get
            {
                lock (attributeLock)
                {
                    // Same null and not-loaded rules as Tags.
                    if (AttributeValueIds == null || AttributeValueIds.Length == 0)
                        return null;
                    Attribute serviceAttribute = BriverenRepositoryService.GetVehicleServiceAttribute();
                    // Unlike Tags, this returns a deferred query that runs outside the lock, and
                    // each Contains check reads AttributeValueIds again at enumeration time.
                    return serviceAttribute.AvailableAttributeValues
                        .Where(av => AttributeValueIds.Contains(av.AttributeValueId));
                }
            }
        }
    }
}
