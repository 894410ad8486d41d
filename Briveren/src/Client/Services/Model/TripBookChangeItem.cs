/*
 * Records one trip book change as a SQLite row whose auto-incremented Version key numbers changes
 * in insertion order. ChangeType is an unmapped enum view over the stored ChangeTypeId, and the
 * nullable ids refer to the affected track group, track or expense.
 */
using System;
using Briveren.Data.General;
using SQLite;

namespace Briveren.Client.Services.Model
{
    public class TripBookChangeItem
    {
        [PrimaryKey, AutoIncrement]
        public int Version { get; set; }
        public int ChangeTypeId { get; set; }
        public int UpdatedOnSutc { get; set; }

        [Ignore]
        public TripBookChangeType ChangeType
        {
            get
            {
                return (TripBookChangeType)ChangeTypeId;
            }
            set
            {
                ChangeTypeId = (int) value;
            }
        }

        public Guid? TrackGroupId { get; set; }
        public int? TrackId { get; set; }
        public Guid? ExpenseId { get; set; }
    }
}
