/*
 * Stores a per-asset override for one vehicle service attribute value: optional time and distance
 * intervals, plus the last and next service points by time and odometer. SQLite assigns the id on
 * insert through AutoIncrement. Each nullable time column has a DateTime? property that converts
 * through TimeExtensionsClient.
 */
using System;
using Briveren.Cyradex;
using SQLite;

namespace Briveren.Client.Data.Model
{
    public class VehicleServiceScheduleAndIntervalOverride
    {
        [PrimaryKey]
        [AutoIncrement]
        public int VehicleServiceScheduleAndIntervalOverrideId { get; set; }

        public int VehicleServiceAttributeValueId { get; set; }

        public int AssetId { get; set; }

        /// <summary>
        /// Either interval may be null on its own.
        /// </summary>
        public short? TimeIntervalInMonths { get; set; }

        public int? DistanceIntervalInMeters { get; set; }

        public Guid? LastServiceExpenseId { get; set; }

        public int? LastServiceOnSutc { get; set; }

        [Ignore]
        public DateTime? LastServiceOnUtc
        {
            get
            {
                // Null maps to null in both directions; only a present value is converted.
                return LastServiceOnSutc.HasValue
                    ? TimeExtensionsClient.FromCyradexTime(LastServiceOnSutc.Value)
                    : (DateTime?)null;
            }
            set
            {
                LastServiceOnSutc = value.HasValue
                    ? TimeExtensionsClient.ToCyradexTime(value.Value)
                    : (int?)null;
            }
        }

        public long? LastServiceOnOdometer { get; set; }

        public int? NextServiceOnSutc { get; set; }

        [Ignore]
        public DateTime? NextServiceOnUtc
        {
            get
            {
                // Same null handling as LastServiceOnUtc.
                return NextServiceOnSutc.HasValue
                    ? TimeExtensionsClient.FromCyradexTime(NextServiceOnSutc.Value)
                    : (DateTime?)null;
            }
            set
            {
                NextServiceOnSutc = value.HasValue
                    ? TimeExtensionsClient.ToCyradexTime(value.Value)
                    : (int?)null;
            }
        }

        public long? NextServiceOnOdometer { get; set; }

        public int UpdatedOnSutc { get; set; }

        public bool ScheduleTemporaryPrecalculatedByClient { get; set; }
    }
}
