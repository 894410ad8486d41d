using System;
using System.Globalization;

namespace Briveren.Data.General
{
  /// <summary>
  /// Distance.
  /// </summary>
  public class Distance
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="Distance"/> class.
    /// </summary>
    public Distance()
      : this(0.0d)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Distance"/> class.
    /// </summary>
    /// <param name="valueInKilometers">Value in kilometers.</param>
    public Distance(double valueInKilometers)
      : this(valueInKilometers, DistanceUnit.Kilometers)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Distance"/> class.
    /// </summary>
    /// <param name="valueInDistanceUnits">Value in km, m or other units.</param>
    /// <param name="units">Units specification.</param>
    public Distance(double valueInDistanceUnits, DistanceUnit units)
    {
      // Only units from None through NauticalMiles are accepted, so a number cast to an undefined
      // enum value is stopped here and never reaches the conversion switches.
      if (units < DistanceUnit.None || units > DistanceUnit.NauticalMiles)
      {
        throw new ArgumentOutOfRangeException("units");
      }

      // The value is kept in the given unit and not normalised; every conversion starts from Value
      // and UnitType together.
      Value = valueInDistanceUnits;
      UnitType = units;
    }

    /// <summary>
    /// Gets or sets value.
    /// </summary>
    public double Value { get; set; }

    /// <summary>
    /// Gets or sets value as int32 using normal rounding.
    /// </summary>
    public int ValueAsInt32
    {
      get
      {
        // Math.Round with no mode rounds half to even, so 2.5 gives 2 and 3.5 gives 4.
        return (int)Math.Round(Value, 0);
      }

      set
      {
        // The setter stores the whole number in the current UnitType; the unit does not change.
        Value = value;
      }
    }

    /// <summary>
    /// Gets or sets value as int64 using normal rounding.
    /// </summary>
    public long ValueAsInt64
    {
      get
      {
        return (long)Math.Round(Value, 0);
      }

      set
      {
        Value = value;
      }
    }

    /// <summary>
    /// Gets or sets the unit type.
    /// </summary>
    public DistanceUnit UnitType { get; set; }

    /// <summary>
    /// Gets a text about distance unit and its plurality.
    /// </summary>
    public string DistanceUnitAsText
    {
      get
      {
        return UnitType.GetText(false);
      }
    }

    /// <summary>
    /// Gets a text about distance unit and its plurality.
    /// </summary>
    public string DistanceUnitAsLongText
    {
      get
      {
        return UnitType.GetText(true);
      }
    }

    /// <summary>
    /// Supposed that value contains km//miles... and value of 'cyradexDistanceValueInMeters' or other unit is in meters. This method takes
    /// that value and convert it to units specified in 'unitTypeToSetTo' value. Unfortunatelly as double can't contain big integers correctly,
    /// this can't be sure way to get distance in meters correctly when value in km. For this there is 'GetInt32ValueIn' method to convert it to meters with correct value.
    /// </summary>
    /// <param name="cyradexDistanceValueInMeters">Cyradex distance value in meters.</param>
    /// <param name="dbUnitTypeToSetTo">Db unit type to set to.</param>
    /// <returns>Instance of Distance class.</returns>
    public static Distance FromCyradexDistance(long cyradexDistanceValueInMeters, int dbUnitTypeToSetTo)
    {
      // The int comes from stored data and a cast to the enum accepts any int, so values outside
      // None..NauticalMiles are rejected before the cast rather than becoming an undefined unit.
      if (dbUnitTypeToSetTo < (int)DistanceUnit.None || dbUnitTypeToSetTo > (int)DistanceUnit.NauticalMiles)
      {
        throw new ArgumentOutOfRangeException("dbUnitTypeToSetTo");
      }

      // Once cast, the value is checked again by the constructor against the None..NauticalMiles
      // range.
      DistanceUnit unit = (DistanceUnit)dbUnitTypeToSetTo;
      return FromCyradexDistance(cyradexDistanceValueInMeters, unit);
    }

    /// <summary>
    /// Supposed that value contains km//miles... and value of 'cyradexDistanceValueInMeters' or other unit is in meters. This method takes
    /// that value and convert it to units specified in 'unitTypeToSetTo' value. Unfortunatelly as double can't contain big integers correctly,
    /// this can't be sure way to get distance in meters correctly when value in km. For this there is 'GetInt32ValueIn' method to convert it to meters with correct value.
    /// </summary>
    /// <param name="cyradexDistanceValueInMeters">Cyradex distance value in meters.</param>
    /// <param name="unitTypeToSetTo">Unit type to set to.</param>
    /// <returns>Instance of Distance class.</returns>
    public static Distance FromCyradexDistance(long cyradexDistanceValueInMeters, DistanceUnit unitTypeToSetTo)
    {
      // Convert it to kilometers.
      double intermediate = cyradexDistanceValueInMeters / 1000.0d;

      // Convert it to target units and construct distance.
      double convertedToKm = Measurement.ConvertDistance(intermediate, DistanceUnit.Kilometers, unitTypeToSetTo);
      // The result keeps the requested unit, so 2500 m asked for in Miles is stored as about
      // 1.5534 mi, not as meters.
      Distance result = new Distance(convertedToKm, unitTypeToSetTo);
      return result;
    }

    /// <summary>
    /// Gets value in target units.
    /// </summary>
    /// <param name="targetUnit">Target unit.</param>
    /// <returns>Value in target units.</returns>
    public double GetValueIn(DistanceUnit targetUnit)
    {
      // When the target equals UnitType, Value comes back unchanged with no round trip through
      // meters.
      return Measurement.ConvertDistance(Value, UnitType, targetUnit);
    }

    /// <summary>
    /// Gets int32 value in target units with normal rounding.
    /// </summary>
    /// <param name="targetUnit">Target unit.</param>
    /// <returns>Int32 value in target units.</returns>
    public int GetInt32ValueIn(DistanceUnit targetUnit)
    {
      // Rounding happens after conversion, so 1.6 km asked for in Meters gives 1600; rounding
      // first would give 2000.
      return (int)Math.Round(Measurement.ConvertDistance(Value, UnitType, targetUnit), 0);
    }

    /// <summary>
    /// Gets int64 value in target units with normal rounding.
    /// </summary>
    /// <param name="targetUnit">Target unit.</param>
    /// <returns>Int64 value in target units.</returns>
    public long GetInt64ValueIn(DistanceUnit targetUnit)
    {
      return (long)Math.Round(Measurement.ConvertDistance(Value, UnitType, targetUnit), 0);
    }

    /// <summary>
    /// Converts distance to cyradex distanct.
    /// </summary>
    /// <returns>Int32 value.</returns>
    public int ToCyradexDistance()
    {
      long distance = this.ToCyradexLongDistance();

      // An unchecked cast from long to int would silently wrap, so out-of-range distances throw
      // instead.
      if (distance < Int32.MinValue || distance > Int32.MaxValue)
      {
        throw new OverflowException("Distance in Cyradex units is too long and cannot be converted to Int32 data type.");
      }

      return (int)distance;
    }

    /// <summary>
    /// To the cyradex long distance.
    /// </summary>
    /// <returns>Long value.</returns>
    public long ToCyradexLongDistance()
    {
      // Convert it to meters
      double intermediate = Measurement.ConvertDistance(Value, UnitType, DistanceUnit.Meters);
      // CyradexDistance is handled as meters in ConvertDistance, so this is the distance in whole
      // meters, rounded half to even.
      long result = (long)Math.Round(intermediate, 0);
      return result;
    }

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      // The invariant culture always writes a dot as the decimal separator, whatever the device
      // locale.
      return String.Format(CultureInfo.InvariantCulture, "{0} {1}", Value, DistanceUnitAsText);
    }
  }
}
