/*
 * Groups the communication, regional and company settings. GetDefaultSettings builds each group
 * from that group's own default factory, creating new objects on every call so that changing one
 * result does not affect another.
 */
namespace Briveren.Client.Data.Settings
{
    public class AppSettings
    {
        #region Public properties

        public CommunicationSettings CommunicationSettings { get; set; }

        public RegionalSettings RegionalSettings { get; set; }

        public CompanySettings CompanySettings { get; set; }

        #endregion

        #region Public static methods

        public static AppSettings GetDefaultSettings() {
            var settings = new AppSettings() {
                                    CommunicationSettings = CommunicationSettings.GetDefaultSettings(),
                                    RegionalSettings = RegionalSettings.GetDefaultSettings(),
                                    CompanySettings = CompanySettings.GetDefaultSettings()
                                    };
            return settings;
        }
        #endregion
    }
}
