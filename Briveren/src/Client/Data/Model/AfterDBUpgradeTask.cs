using SQLite;

namespace Briveren.Client.Data.Model
{
    /// <summary>
    /// Used to store a list of tasks that are executed after the DB is upgraded. These task are meant to perform the tasks that can't be done on SQL level.
    /// </summary>
    public class AfterDBUpgradeTask
    {
        [PrimaryKey, AutoIncrement]
        public int AfterDBUpgradeTaskId { get; set; }

        /// <summary>
        /// Ignored by SQLite so only the int column is stored; the enum is cast from that int on
        /// every read and write.
        /// </summary>
        [Ignore]
        public AfterDBUpgradeTaskType AfterDBUpgradeTaskType
        {
            get
            {
                return (AfterDBUpgradeTaskType)AfterDBUpgradeTaskTypeId;
            }
            set
            {
                AfterDBUpgradeTaskTypeId = (int)value;
            }
        }
        /// <summary>
        /// Any int is accepted, including one that names no enum member, and the getter casts it
        /// back unchecked.
        /// </summary>
        public int AfterDBUpgradeTaskTypeId { get; set; }
        public int UpgradedFromVersion { get; set; }
        public int UpgradedToVersion { get; set; }
        /// <summary>
        /// Free text handed to the task; this record sets no format for it.
        /// </summary>
        public string Parameters { get; set; }

        public AfterDBUpgradeTask()
        {
        }
    }
}
