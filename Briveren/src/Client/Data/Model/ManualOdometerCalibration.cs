/*
 * Records an asset's odometer reading at a time in three indexed columns with no primary key, so
 * duplicates are allowed. CalibratedOnUtc converts through TimeExtensionsClient and is not stored.
 */
using System;
using Briveren.Cyradex;
using SQLite;

namespace Briveren.Client.Data.Model
{
    public class ManualOdometerCalibration
    {
        [Indexed]
        public int AssetId { get; set; }

        [Indexed]
        public long Odometer { get; set; }

        [Indexed]
        public int CalibratedOnSutc { get; set; }

        [Ignore]
        public DateTime CalibratedOnUtc
        {
            get { return TimeExtensionsClient.FromCyradexTime(CalibratedOnSutc); }
            set { CalibratedOnSutc = TimeExtensionsClient.ToCyradexTime(value); }
        }
    }
}
