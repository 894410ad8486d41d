/*
 * Reads and writes an integer sync version stored under an integer key.
 */
namespace Briveren.ServerBase.Main
{
    public interface ISyncParametersProvider
    {
        int GetSyncVersion(int key);
        void UpdateSyncVersion(int key, int version);
    }
}
