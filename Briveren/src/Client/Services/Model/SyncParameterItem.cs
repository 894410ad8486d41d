/*
 * Stores a sync parameter as an integer type id plus an integer value, and the SQLite-ignored
 * SyncParameterType property reads and writes that id as the enum, so only the integer is
 * persisted.
 */
using Briveren.Data.Sync;
using SQLite;

namespace Briveren.Client.Services.Model
{
    public class SyncParameterItem
    {
        public int Identifier { get; set; }
        public int SyncParameterTypeId { get; set; }

        [Ignore]
        public SyncParameterType SyncParameterType
        {
            get
            {
                return (SyncParameterType)this.SyncParameterTypeId;
            }
            set
            {
                this.SyncParameterTypeId = (int)value;
            }
        }

        public int Value { get; set; }
    }
}
