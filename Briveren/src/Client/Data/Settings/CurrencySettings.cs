using Briveren.Data.General;

namespace Briveren.Client.Data.Settings
{
    public class CurrencySettings
    {
        #region Public properties
        //Money
        public DecimalNumberFormat MoneyNumberFormat { get; set; }

        #region Currency settings

        public CurrencyFormat CurrencyFormat { get; set; }
        public string CurrencySymbol { get; set; }
        /// <summary>
        /// A Cyradex time in seconds from 2001-01-01 UTC. Zero is the default and means the
        /// settings were never changed.
        /// </summary>
        public int CurrencySettingsChangedOnSutc { get; set; }

        #endregion Currency settings

        #endregion

        #region Public static methods

        public static CurrencySettings GetDefaultSettings() {
            return new CurrencySettings() {
						MoneyNumberFormat = DecimalNumberFormat.SpaceDot,
                        CurrencyFormat = CurrencyFormat.ValueSpaceSymbol,
                        CurrencySymbol = "$",
                        CurrencySettingsChangedOnSutc = 0,
            };
        }

        /// <summary>
        /// Each call leaves the stamp strictly greater than before. If the stored value is already
        /// at or past Cyradex.Time.Now, it is raised by one second rather than set to Now.
        /// </summary>
        public void UpdateCurrencySettingsChangedOnSutc(int? updatedOnSutc = null)
        {
            if (CurrencySettingsChangedOnSutc < Cyradex.Time.Now)
            {
                CurrencySettingsChangedOnSutc = Cyradex.Time.Now;
            }
            else
            {
                CurrencySettingsChangedOnSutc++;
            }
        } 

        #endregion
    }
}
