/*
 * Holds the sync preferences. The defaults are automatic sync mode and syncing on any connection,
 * not only on Wi-Fi.
 */
namespace Briveren.Client.Data.Settings
{
    public class CommunicationSettings
    {
        #region Public properties

        public SyncMode PreferredSyncMode { get; set; }
                
        public bool SyncOnWifiOnly { get; set; }


        #endregion

        #region Public static methods

        public static CommunicationSettings GetDefaultSettings() { 
            return new CommunicationSettings() {
                                    PreferredSyncMode = SyncMode.Auto, 
                                    SyncOnWifiOnly = false,
            };
        }
        #endregion
    }
}
