using System;
using System.Globalization;
using Briveren.Client.Data.Settings;
using Briveren.Data.General;

namespace Briveren.Client.Services.Core
{
    /// <summary>
    /// Conversions between the units the data is kept in (meters, liters, liters per 100 km, cost
    /// per liter) and the local units of the current regional settings.
    /// </summary>
    public static class LocalUnitExtensions
    {
        private static RegionalSettings RegionalSettings
        {
            get { return AppEnvironmentService.Instance.GetAppSettings().RegionalSettings; }
        }

        private static DistanceUnit LocalDistanceUnit
        {
            get { return Measurement.GetDistanceUnit(RegionalSettings.MeasurementUnit, UnitLevel.KilometerLike); }
        }

        private static FuelVolumeUnit LocalFuelVolumeUnit
        {
            get { return Measurement.GetFuelVolumeUnit(RegionalSettings.FuelingUnit); }
        }

        /// <summary>
        /// Odometer in meters to local kilometers or miles.
        /// </summary>
        public static double ToLocalOdometerValue(this long odometer)
        {
            return Measurement.ConvertDistance(odometer, DistanceUnit.Meters, LocalDistanceUnit);
        }

        /// <summary>
        /// Odometer in local kilometers or miles to meters.
        /// </summary>
        public static long ToBriverenOdometerValue(this double odometer)
        {
            return (long)Math.Round(Measurement.ConvertDistance(odometer, LocalDistanceUnit, DistanceUnit.Meters));
        }

        /// <summary>
        /// Distance in meters to local kilometers or miles.
        /// </summary>
        public static double ToLocalDistanceValue(this double distance)
        {
            return Measurement.ConvertDistance(distance, DistanceUnit.Meters, LocalDistanceUnit);
        }

        public static double ToLocalFuelVolume(this double liters)
        {
            return Measurement.ConvertFuelVolume(liters, FuelVolumeUnit.Litres, LocalFuelVolumeUnit);
        }

        public static double ToBriverenFuelVolume(this double volume)
        {
            return Measurement.ConvertFuelVolume(volume, LocalFuelVolumeUnit, FuelVolumeUnit.Litres);
        }

        public static double ConvertFuelVolume(this double volume, FuelVolumeUnit fromUnit, FuelVolumeUnit toUnit)
        {
            return Measurement.ConvertFuelVolume(volume, fromUnit, toUnit);
        }

        /// <summary>
        /// Price per liter to price per local volume unit.
        /// </summary>
        public static double ToLocalCostPerUnit(this double costPerLiter)
        {
            return Measurement.ConvertFuelItemPrice(costPerLiter, FuelVolumeUnit.Litres, LocalFuelVolumeUnit);
        }

        /// <summary>
        /// Price per local volume unit to price per liter.
        /// </summary>
        public static double ToBriverenCostPerUnit(this double costPerUnit)
        {
            return Measurement.ConvertFuelItemPrice(costPerUnit, LocalFuelVolumeUnit, FuelVolumeUnit.Litres);
        }

        /// <summary>
        /// Consumption in liters per 100 km to the local fueling unit.
        /// </summary>
        public static double ToLocalConsumption(this double consumption)
        {
            return Measurement.ConvertConsumption(consumption, FuelingUnit.L100KM, RegionalSettings.FuelingUnit);
        }

        /// <summary>
        /// Cost per kilometer to cost per local distance unit.
        /// </summary>
        public static double ToLocalCostPerMileage(this double costPerKm)
        {
            return costPerKm.ToLocalCostPerMileage(RegionalSettings.MeasurementUnit);
        }

        /// <summary>
        /// Number text with a dot as the decimal separator.
        /// </summary>
        public static string ToDotString(this string number)
        {
            return number == null ? null : number.Replace(',', '.');
        }

        /// <summary>
        /// Parses a number typed with a dot or a comma as the decimal separator; 0 when it is no
        /// number.
        /// </summary>
        public static double ToDouble(this string number)
        {
            double value;
            return double.TryParse(number.ToDotString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }
}
