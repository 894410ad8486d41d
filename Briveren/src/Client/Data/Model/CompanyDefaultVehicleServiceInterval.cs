using System;
using Briveren.ServerBase.Messages;
using SQLite;

namespace Briveren.Client.Data.Model
{
    /// <summary>
    /// Database table used locally to store the default vehicle service intervals created by the merchant
    /// </summary>
    public class CompanyDefaultVehicleServiceInterval
    {
        /// <summary>
        /// Service type ID
        /// It's a foreign key of AttributeValue
        /// </summary>
        [PrimaryKey]
        public int VehicleServiceAttributeValueId { get; set; }

        //
        // Default length
        //

        public Int16? TimeIntervalInMonths { get; set; } // in months
        /// <summary>
        /// Null leaves the interval with no distance limit; a set value is a count of meters, so
        /// 15000 km is 15000000.
        /// </summary>
        public int? DistanceIntervalInMeters { get; set; }

        /// <summary>
        /// Stored in the same Sutc int form that the sync messages use for their update stamps.
        /// </summary>
        public int UpdatedOnSutc { get; set; }

        public CompanyDefaultVehicleServiceInterval()
        {
        }
    }
}
