/*
 * Lists the kinds of task to run after a database upgrade; Unknown is the zero default.
 */
namespace Briveren.Client.Data.Model
{
    public enum AfterDBUpgradeTaskType
    {
        Unknown,
        DownloadExpenses
    }
}
