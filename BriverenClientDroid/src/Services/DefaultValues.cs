/*
 * Supplies initial values for settings; the measurement system is chosen from the default locale's
 * country code.
 */
using Android.Content;
using Briveren.Data.General;
using Java.Util;

namespace Briveren.Client.Droid.Services
{
    public class DefaultValues
    {
        public static string GetEmail(Context context)
        {
            return null;
        }

        public static MeasurementUnitsEnum GetMeasurementSystem()
        {
			Locale locale = Locale.Default;

            var measurementSystem = MeasurementUnitsEnum.Metric;

            // US, LR and MM map to US units, GB to UK units, and every other or empty country code
            // stays metric.
            switch (locale.Country)
            {
                case "US" :
                case "LR" :
                case "MM" :
                    measurementSystem = MeasurementUnitsEnum.Us;
                    break;
                case "GB":
                    measurementSystem = MeasurementUnitsEnum.UK;
                    break;
            }

            return measurementSystem;
        }
    }
}
