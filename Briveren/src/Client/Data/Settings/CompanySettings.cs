/*
 * Wraps the currency settings. The default builds a new CurrencySettings from that class's own
 * default factory.
 */
namespace Briveren.Client.Data.Settings
{
    public class CompanySettings
    {
        #region Public properties

        public CurrencySettings CurrencySettings { get; set; }	

        #endregion

        #region Public static methods

        public static CompanySettings GetDefaultSettings() {
            return new CompanySettings() {
                                    CurrencySettings = CurrencySettings.GetDefaultSettings(),
            };
        }
        #endregion
    }
}
