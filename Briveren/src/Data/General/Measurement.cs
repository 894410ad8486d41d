using System;

namespace Briveren.Data.General
{
  /// <summary>
  /// Measurement.
  /// </summary>
  public static class Measurement
  {
    /// <summary>
    /// Gets text specifying distance unit for specified settings.
    /// </summary>
    /// <param name="measurementUnit">Measurement unit for distance.</param>
    /// <param name="unitLevel">Unit level wanted.</param>
    /// <param name="longString">True to get string like 'miles' instead of 'mil'.</param>
    /// <returns>Text about used distance unit.</returns>
    public static string GetDistanceUnitText(MeasurementUnitsEnum measurementUnit, UnitLevel unitLevel, bool longString = false)
    {
      return GetDistanceUnit(measurementUnit, unitLevel).GetText(longString);
    }

    /// <summary>
    /// Gets distance unit according to unit levels for inner distance elements.
    /// </summary>
    /// <param name="measurementUnit">Which one unit used.</param>
    /// <param name="unitLevel">Requested level of unit.</param>
    /// <returns>Distance unit.</returns>
    public static DistanceUnit GetDistanceUnitFor(this MeasurementUnitsEnum measurementUnit, UnitLevel unitLevel)
    {
      return Measurement.GetDistanceUnit(measurementUnit, unitLevel);
    }

    /// <summary>
    /// Gets distance unit according to unit levels for inner distance elements.
    /// </summary>
    /// <param name="measurementUnit">Which one unit used.</param>
    /// <param name="unitLevel">Requested level of unit.</param>
    /// <returns>Distance unit.</returns>
    public static DistanceUnit GetDistanceUnit(this MeasurementUnitsEnum measurementUnit, UnitLevel unitLevel = UnitLevel.KilometerLike)
    {
      // Unknown systems and unit levels give DistanceUnit.None rather than an exception, and
      // ConvertDistance passes a value through unchanged when None is on either side.
      if (measurementUnit == MeasurementUnitsEnum.Metric)
      {
        switch (unitLevel)
        {
          case UnitLevel.KilometerLike:
            return DistanceUnit.Kilometers;
          case UnitLevel.MeterLike:
            return DistanceUnit.Meters;
          case UnitLevel.CentimeterLike:
            return DistanceUnit.Centimeters;
          default:
            return DistanceUnit.None;
        }
      }
      else if (measurementUnit == MeasurementUnitsEnum.Imperial)
      {
        switch (unitLevel)
        {
          case UnitLevel.KilometerLike:
            return DistanceUnit.Miles;
          case UnitLevel.MeterLike:
            return DistanceUnit.Feets;
          case UnitLevel.CentimeterLike:
            return DistanceUnit.Inch;
          default:
            return DistanceUnit.None;
        }
      }
      else if (measurementUnit == MeasurementUnitsEnum.ImperialYards)
      {
        switch (unitLevel)
        {
          case UnitLevel.KilometerLike:
            return DistanceUnit.Miles;
          case UnitLevel.MeterLike:
            // This is the only difference from Imperial: yards replace feet at the meter level.
            return DistanceUnit.Yards;
          case UnitLevel.CentimeterLike:
            return DistanceUnit.Inch;
          default:
            return DistanceUnit.None;
        }
      }
      else if (measurementUnit == MeasurementUnitsEnum.NauticalMiles)
      {
        switch (unitLevel)
        {
          // The nautical system uses nautical miles at the large level but borrows feet and inches
          // for the smaller levels.
          case UnitLevel.KilometerLike:
            return DistanceUnit.NauticalMiles;
          case UnitLevel.MeterLike:
            return DistanceUnit.Feets;
          case UnitLevel.CentimeterLike:
            return DistanceUnit.Inch;
          default:
            return DistanceUnit.None;
        }
      }
      
      return DistanceUnit.None;
      
    }
    
    /// <summary>
    /// Gets text specifying speed unit for specified settings.
    /// </summary>
    /// <param name="measurementUnit">Measurement unit for speed.</param>
    /// <returns>Text about used speed unit.</returns>
    public static string GetSpeedUnitText(MeasurementUnitsEnum measurementUnit)
    {
      return GetSpeedUnit(measurementUnit).GetText();
    }

    /// <summary>
    /// Gets speed unit for specified settings.
    /// </summary>
    /// <param name="measurementUnit">Measurement unit for distance.</param>
    /// <returns>Preffered unit for speed.</returns>
    public static SpeedUnit GetSpeedUnit(MeasurementUnitsEnum measurementUnit)
    {
      // Unlike GetDistanceUnit, an unknown system throws here instead of returning a placeholder
      // unit.
      switch (measurementUnit)
      {
        case MeasurementUnitsEnum.Metric:
          return SpeedUnit.KilometersPerHour;

        case MeasurementUnitsEnum.Imperial:
          return SpeedUnit.MilesPerHour;

        case MeasurementUnitsEnum.ImperialYards:
          return SpeedUnit.MilesPerHour;

        case MeasurementUnitsEnum.NauticalMiles:
          return SpeedUnit.Knots;
      }

      throw new InvalidOperationException("Get speed unit failure");
    }

    /// <summary>
    /// This method convert nullable value.
    /// </summary>
    /// <param name="from">Value to convert from.</param>
    /// <param name="fromUnit">Unit to convert value from.</param>
    /// <param name="toUnit">Unit to convert value to.</param>
    /// <returns>Converted value or null if value specified was null.</returns>
    public static double? ConvertDistance(double? from, DistanceUnit fromUnit, DistanceUnit toUnit)
    {
      // Null stays null, so a missing reading is kept apart from a zero distance.
      return from.HasValue ? ConvertDistance(from.Value, fromUnit, toUnit) : (double?)null;
    }

    /// <summary>
    /// Universal converting method for distance.
    /// </summary>
    /// <param name="from">Value to convert from.</param>
    /// <param name="fromUnit">Unit to convert value from.</param>
    /// <param name="toUnit">Unit to convert value to.</param>
    /// <exception cref="System.ArgumentOutOfRangeException">In case of undefined unit specified.</exception>
    /// <returns>Converted value.</returns>
    public static double ConvertDistance(double from, DistanceUnit fromUnit, DistanceUnit toUnit)
    {
      // Equal units return early before either switch, so same-unit calls never throw, even for a
      // value outside the enum.
      if (fromUnit == toUnit)
      {
        return from;
      }
      
      // Convert "from" value to meters first.
      double meters = 0.0d;
      // Every conversion goes through meters. For example, 1 mi is 1609.344 m, which is 1.609344
      // km, and 1000 ft is 1000 / 3.2808399, about 304.8 m.
      switch (fromUnit)
      {
        case DistanceUnit.None:
          // A None source means the value has no unit, so it is returned as given.
          return from;

        case DistanceUnit.Kilometers:
          meters = from * MeasurementConstants.MetersPerKilometer;
          break;

        case DistanceUnit.Miles:
          meters = from * MeasurementConstants.MetersPerMile;
          break;

        // Cyradex distances are plain meters, so they share the Meters case in both directions.
        case DistanceUnit.CyradexDistance:
        case DistanceUnit.Meters:
          meters = from;
          break;

        case DistanceUnit.Feets:
          meters = from / MeasurementConstants.FeetsPerMeter;
          break;

        case DistanceUnit.Centimeters:
          meters = from / MeasurementConstants.CentimetersPerMeter;
          break;

        case DistanceUnit.Inch:
          meters = from / MeasurementConstants.InchesPerMeter;
          break;

        case DistanceUnit.Yards:
          meters = from / MeasurementConstants.YardsPerMeter;
          break;

        case DistanceUnit.NauticalMiles:
          meters = from * MeasurementConstants.MetersPerNauticalMile;
          break;

        default:
          throw new ArgumentOutOfRangeException("fromUnit");
      }

      double result = 0.0d;
      switch (toUnit)
      {
        case DistanceUnit.None:
          // A None target also returns the original input, not the meters value worked out above.
          return from;

        case DistanceUnit.Kilometers:
          result = meters / MeasurementConstants.MetersPerKilometer;
          break;

        case DistanceUnit.Miles:
          result = meters / MeasurementConstants.MetersPerMile;
          break;

        case DistanceUnit.CyradexDistance:
        case DistanceUnit.Meters:
          result = meters;
          break;

        case DistanceUnit.Feets:
          result = meters * MeasurementConstants.FeetsPerMeter;
          break;

        case DistanceUnit.Centimeters:
          result = meters * MeasurementConstants.CentimetersPerMeter;
          break;

        case DistanceUnit.Inch:
          result = meters * MeasurementConstants.InchesPerMeter;
          break;

        case DistanceUnit.Yards:
          result = meters * MeasurementConstants.YardsPerMeter;
          break;

        case DistanceUnit.NauticalMiles:
          result = meters / MeasurementConstants.MetersPerNauticalMile;
          break;

        default:
          throw new ArgumentOutOfRangeException("toUnit");
      }

      return result;
    }

    /// <summary>
    /// Gets fuel volume unit for fueling unit param.
    /// </summary>
    /// <param name="fuelingUnit">Fueling unit param.</param>
    /// <returns>Wanted fuel volume unit.</returns>
    public static FuelVolumeUnit GetFuelVolumeUnit(FuelingUnit fuelingUnit)
    {
      // Every other fueling unit, including L100KM and KML, maps to litres.
      if(fuelingUnit == FuelingUnit.US)
      {
        return FuelVolumeUnit.UsGallons;
      }
      else if (fuelingUnit == FuelingUnit.UK)
      {
        return FuelVolumeUnit.UkGallons;
      }
      
      return FuelVolumeUnit.Litres;
    }

    /// <summary>
    /// Gets fuel volume unit for fueling unit param.
    /// </summary>
    /// <param name="fuelingUnit">Fueling unit param.</param>
    /// <returns>Wanted fuel volume unit.</returns>
    public static FuelVolumeUnit ToFuelVolumeUnit(this FuelingUnit fuelingUnit)
    {
      return GetFuelVolumeUnit(fuelingUnit);
    }

    /// <summary>
    /// Converts fuel volume.
    /// </summary>
    /// <param name="from">Value to convert from.</param>
    /// <param name="fromUnit">Unit to convert value from.</param>
    /// <param name="toUnit">Unit to convert value to.</param>
    /// <exception cref="System.ArgumentOutOfRangeException">In case of undefined units specified.</exception>
    /// <returns>Converted value.</returns>
    public static double ConvertFuelVolume(double from, FuelVolumeUnit fromUnit, FuelVolumeUnit toUnit)
    {
      // Cross-gallon conversion goes through litres. For example, 1 US gal is 3.785411784 L, which
      // is 3.785411784 / 4.54609188, about 0.8327 UK gal.
      switch (fromUnit)
      {
        case FuelVolumeUnit.UsGallons:
          double res = 0.0d;
          if(toUnit == FuelVolumeUnit.UsGallons)
          {
            res = from;
          }
          else if(toUnit == FuelVolumeUnit.Litres)
          {
            res = from * MeasurementConstants.LitersPerUsGallons;
          }
          else if(toUnit == FuelVolumeUnit.UkGallons)
          {
            res = from * MeasurementConstants.LitersPerUsGallons / MeasurementConstants.LitersPerUkGallons;
          }

          return res;

        case FuelVolumeUnit.UkGallons:
          double res1 = 0.0d;
          if (toUnit == FuelVolumeUnit.UkGallons)
          {
            res1 = from;
          }
          else if (toUnit == FuelVolumeUnit.Litres)
          {
            res1 = from * MeasurementConstants.LitersPerUkGallons;
          }
          else if (toUnit == FuelVolumeUnit.UsGallons)
          {
            res1 = from * MeasurementConstants.LitersPerUkGallons / MeasurementConstants.LitersPerUsGallons;
          }

          return res1;

        case FuelVolumeUnit.Litres:
          double res2 = 0.0d;
          if (toUnit == FuelVolumeUnit.Litres)
          {
            res2 = from;
          }
          else if (toUnit == FuelVolumeUnit.UsGallons)
          {
            res2 = from / MeasurementConstants.LitersPerUsGallons;
          }
          else if (toUnit == FuelVolumeUnit.UkGallons)
          {
            res2 = from / MeasurementConstants.LitersPerUkGallons;
          }

          return res2;
      }

      // Only a fromUnit outside the three cases throws; an unrecognised toUnit leaves the result
      // at 0.
      throw new ArgumentOutOfRangeException("fromUnit");
    }

    /// <summary>
    /// Converts fuel item price. Converts price per gallon/liter.
    /// </summary>
    /// <param name="fromFuelItemPrice">Fuel item price.</param>
    /// <param name="fromUnit">Fuel volume unit for fuel item price.</param>
    /// <param name="toUnit">Fuel volume unit to convert fuel item price to.</param>
    /// <returns>Converted fuel item price.</returns>
    public static double ConvertFuelItemPrice(double fromFuelItemPrice, FuelVolumeUnit fromUnit, FuelVolumeUnit toUnit)
    {
      // A price per volume scales inversely to the volume. For example, 3.785411784 per US gallon
      // is 1.00 per litre.
      switch (fromUnit)
      {
        case FuelVolumeUnit.UsGallons:
          return toUnit == FuelVolumeUnit.UsGallons
            ? fromFuelItemPrice
            : toUnit == FuelVolumeUnit.UkGallons
              ? fromFuelItemPrice / MeasurementConstants.LitersPerUsGallons * MeasurementConstants.LitersPerUkGallons
              : fromFuelItemPrice / MeasurementConstants.LitersPerUsGallons;

        case FuelVolumeUnit.UkGallons:
          return toUnit == FuelVolumeUnit.UkGallons
            ? fromFuelItemPrice
            : toUnit == FuelVolumeUnit.UsGallons
              ? fromFuelItemPrice / MeasurementConstants.LitersPerUkGallons * MeasurementConstants.LitersPerUsGallons
              : fromFuelItemPrice / MeasurementConstants.LitersPerUkGallons;

        case FuelVolumeUnit.Litres:
          return toUnit == FuelVolumeUnit.Litres
            ? fromFuelItemPrice
            : toUnit == FuelVolumeUnit.UkGallons
              ? fromFuelItemPrice * MeasurementConstants.LitersPerUkGallons
              : fromFuelItemPrice * MeasurementConstants.LitersPerUsGallons;
      }

      throw new ArgumentOutOfRangeException("fromUnit");
    }

    /// <summary>
    /// Converts consumption.
    /// </summary>
    /// <param name="from">Value to convert from.</param>
    /// <param name="fromUnit">Unit to convert value from.</param>
    /// <param name="toUnit">Unit to convert value to.</param>
    /// <returns>Converted consumption.</returns>
    public static double ConvertConsumption(double from, FuelingUnit fromUnit, FuelingUnit toUnit)
    {
      // Same units return at once, so even a zero input comes back as given without a division.
      if (fromUnit == toUnit)
      {
        return from;
      }
      
      double convertedValue = 0.0d;

      // Converting to l/100km
      switch (fromUnit)
      {
        case FuelingUnit.US:
          convertedValue = 235.2145833333333 / from;
          break;
        
        case FuelingUnit.UK:
          convertedValue = 282.4810531496063 / from;
          break;
        
        case FuelingUnit.L100KM:
          convertedValue = from;
          break;
        
        case FuelingUnit.KML:
          // This is double division, so a zero input gives infinity rather than an exception.
          convertedValue = 100.0 / from;
          break;
      }

      // Conversion from l/100 km to target units.
      double result = 0.0d;
      // The reciprocal is applied again. For example, 5 l/100km is 100 / 5 = 20 km/l.
      switch (toUnit)
      {
        case FuelingUnit.US:
          result = 235.2145833333333 / convertedValue;
          break;

        case FuelingUnit.UK:
          result = 282.4810531496063 / convertedValue;
          break;

        case FuelingUnit.L100KM:
          result = convertedValue;
          break;

        case FuelingUnit.KML:
          result = 100.0 / convertedValue;
          break;
      }
      
      return result;
    }
  }
}
