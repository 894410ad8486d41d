/*
 * Records an asset's odometer value with its sync time in three indexed columns with no primary
 * key. SyncOnUtc converts through TimeExtensionsClient and is not stored.
 */
using System;
using Briveren.Cyradex;
using SQLite;

namespace Briveren.Client.Data.Model
{
    public class OdometerSynchronisationSentToServer
    {
        [Indexed]
        public int AssetId { get; set; }

        [Indexed]
        public long Odometer { get; set; }

        [Indexed]
        public int SyncOnSutc { get; set; }

        [Ignore]
        public DateTime SyncOnUtc
        {
            get { return TimeExtensionsClient.FromCyradexTime(SyncOnSutc); }
            set { SyncOnSutc = TimeExtensionsClient.ToCyradexTime(value); }
        }
    }
}
