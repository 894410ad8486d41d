/*
 * Holds the measurement unit system, language and fueling unit. The defaults are metric units, US
 * fueling units and an Undefined language, and each call to GetDefaultSettings returns a new
 * instance.
 */
using Briveren.Data.General;

namespace Briveren.Client.Data.Settings
{
    public class RegionalSettings
    {
        #region Public properties

        public MeasurementUnitsEnum MeasurementUnit { get; set; }

        public LanguageEnum Language { get; set; }

        public FuelingUnit FuelingUnit { get; set; }
        #endregion

        #region Public static methods

        public static RegionalSettings GetDefaultSettings() {
            return new RegionalSettings() {
                                    MeasurementUnit = MeasurementUnitsEnum.Metric,
                                    Language = LanguageEnum.Undefined,
                                    FuelingUnit = FuelingUnit.US,
            };
        }
        #endregion
    }
}
