using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Briveren.Data.General
{
  /// <summary>
  /// Measurement extensions.
  /// </summary>
  public static class MeasurementExtensions
  {
    /// <summary>
    /// Gets (localized) speed from Briveren speed.
    /// </summary>
    /// <param name="speed">Briveren speed.</param>
    /// <param name="measurementUnit">Measurement units setting.</param>
    /// <returns>Speed in the preferred units.</returns>
    public static double GetSpeedFromBriverenSpeed(this UInt16 speed, MeasurementUnitsEnum measurementUnit)
    {
      // Briveren speed is in tenths of km/h. For example, 1234 is 123.4 km/h, about 76.68 mph or
      // about 66.63 kn.
      switch (measurementUnit)
      {
        case MeasurementUnitsEnum.Metric:
          return speed.FromBriverenSpeedToKmph();

        case MeasurementUnitsEnum.Imperial:
          return speed.FromBriverenSpeedToMph();

        case MeasurementUnitsEnum.ImperialYards:
          return speed.FromBriverenSpeedToMph();

        case MeasurementUnitsEnum.NauticalMiles:
          return speed.FromBriverenSpeedToKnots();

        // A value outside the four known systems is rejected, not passed through.
        default:
          throw new ArgumentException("Unknown measurement unit", "measurementUnit");
      }
    }

    /// <summary>
    /// Gets (localized) speed from Briveren speed.
    /// </summary>
    /// <param name="speed">Briveren speed.</param>
    /// <param name="measurementUnit">Measurement units setting.</param>
    /// <returns>Speed in the preferred units.</returns>
    public static double GetSpeedFromBriverenSpeed(this int? speed, MeasurementUnitsEnum measurementUnit)
    {
      // Null gives -1.0 as a sentinel because the return type cannot be null; callers must check
      // for it before showing the value.
      if (speed != null)
      {
        return GetSpeedFromBriverenSpeed((ushort)speed, measurementUnit);
      }

      return -1.0d;
    }

    /// <summary>
    /// Gets speed in km/h from Briveren speed.
    /// </summary>
    /// <param name="speedInCyradex">Speed in Cyradex units.</param>
    /// <returns>Speed in Km/h.</returns>
    public static double FromBriverenSpeedToKmph(this UInt16 speedInCyradex)
    {
      // Dividing by 10.0 keeps the tenths; integer division by 10 would drop them.
      return speedInCyradex / 10.0d;
    }

    /// <summary>
    /// Gets Briveren speed from speed in km/h.
    /// </summary>
    /// <param name="speedInKmph">Speed in Km/h.</param>
    /// <returns>Speed in Briveren Units.</returns>
    public static double FromKmphToBriverenSpeed(this double speedInKmph)
    {
      // The result is not rounded, so callers storing it as UInt16 must round and range-check it
      // themselves.
      return ((double)speedInKmph) * 10;
    }

    /// <summary>
    /// Gets speed in mph from Briveren.
    /// </summary>
    /// <param name="speedInCyradex">Speed in Cyradex units.</param>
    /// <returns>Speed in Mph.</returns>
    public static double FromBriverenSpeedToMph(this UInt16 speedInCyradex)
    {
      // Miles per hour come from km/h, so the tenths resolution of the source carries through.
      return speedInCyradex.FromBriverenSpeedToKmph() * 0.621371;
    }

    /// <summary>
    /// Gets speed in knots from Briveren.
    /// </summary>
    /// <param name="speedInCyradex">Speed in Cyradex units.</param>
    /// <returns>Speed in knots.</returns>
    public static double FromBriverenSpeedToKnots(this UInt16 speedInCyradex)
    {
      return speedInCyradex.FromBriverenSpeedToKmph() * 0.539956803456;
    }

    /// <summary>
    /// Speed format.
    /// </summary>
    /// <param name="speed">Speed.</param>
    /// <returns>Valid formatted speed string.</returns>
    public static string SpeedFormat(this double? speed)
    {
      if (speed != null)
      {
        // Always one decimal with a dot separator, so 12.345 becomes "12.3"; a null speed becomes
        // an empty string.
        return String.Format(CultureInfo.InvariantCulture, "{0:0.0}", speed);
      }
      else
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Odometer formatting.
    /// </summary>
    /// <param name="odometer">Value to format.</param>
    /// <returns>Formatted value.</returns>
    public static string OdometerFormat(this double odometer)
    {
      return String.Format(CultureInfo.InvariantCulture, "{0:0.0}", odometer);
    }

    /// <summary>
    /// Odometer formatting.
    /// </summary>
    /// <param name="odometer">Value to format.</param>
    /// <param name="nullValue">Value to replace null for. Empty string by default.</param>
    /// <returns>Formatted value.</returns>
    public static string OdometerFormat(this double? odometer, string nullValue = "")
    {
      if (odometer.HasValue)
      {
        return odometer.Value.OdometerFormat();
      }
      
      // Null gives the caller's placeholder, which is an empty string by default.
      return nullValue;
    }

    /// <summary>
    /// Gets short formatted fuel volume.
    /// </summary>
    /// <param name="fuelVolume">Fuel- volue.</param>
    /// <param name="fuelVolumeUnit">Fuel volume unit.</param>
    /// <returns>Fuel volume as formatted string.</returns>
    public static string ShortFuelVolumeFormat(this double fuelVolume, FuelVolumeUnit fuelVolumeUnit)
    {
      return String.Format(CultureInfo.InvariantCulture, "{0:0.0}", fuelVolume);
    }

    /// <summary>
    /// Gets formatted fuel volume.
    /// </summary>
    /// <param name="fuelVolume">Fuel- volue.</param>
    /// <param name="fuelVolumeUnit">Fuel volume unit.</param>
    /// <returns>Fuel volume as formatted string.</returns>
    public static string FuelVolumeFormat(this double fuelVolume, FuelVolumeUnit fuelVolumeUnit)
    {
      // Litres show two decimals and gallons three. For example, 12.3456 gives "12.35" in litres
      // and "12.346" in gallons.
      return String.Format(CultureInfo.InvariantCulture, fuelVolumeUnit == FuelVolumeUnit.Litres ? "{0:0.00}" : "{0:0.000}", fuelVolume);
    }

    /// <summary>
    /// To the pretty time span format.
    /// </summary>
    /// <param name="durationInSeconds">Duration in seconds.</param>
    /// <param name="shortenTimeSpanFormat">Crop output.</param>
    /// <returns>Formated duration.</returns>
    public static string ToPrettyTimeSpanFormat(this int? durationInSeconds, bool shortenTimeSpanFormat = true)
    {
      if (durationInSeconds != null)
      {
        return ((int)durationInSeconds).ToPrettyTimeSpanFormat(shortenTimeSpanFormat);
      }
      else
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Converts duration to pretty time span.
    /// </summary>
    /// <param name="durationInSeconds">Duration in seconds.</param>
    /// <param name="shortenTimeSpanFormat">Set true to get shortened units (hours, min, sec).</param>
    /// <returns>Time span.</returns>
    public static string ToPrettyTimeSpanFormat(this int durationInSeconds, bool shortenTimeSpanFormat = true)
    {
      return durationInSeconds.GetTimeSpanFromSeconds().ToPrettyTimeSpanFormat(shortenTimeSpanFormat);
    }

    /// <summary>
    /// To the pretty time span format.
    /// </summary>
    /// <param name="durationInSeconds">Duration in seconds.</param>
    /// <param name="shortenTimeSpanFormat">Crop output.</param>
    /// <returns>Formated duration.</returns>
    public static string ToPrettyTimeSpanFormat(this long? durationInSeconds, bool shortenTimeSpanFormat = true)
    {
      if (durationInSeconds != null)
      {
        return ((long)durationInSeconds).ToPrettyTimeSpanFormat(shortenTimeSpanFormat);
      }
      else
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Converts duration to pretty time span.
    /// </summary>
    /// <param name="durationInSeconds">Duration in seconds.</param>
    /// <param name="shortenTimeSpanFormat">Set true to get shortened units (hours, min, sec).</param>
    /// <returns>Time span.</returns>
    public static string ToPrettyTimeSpanFormat(this long durationInSeconds, bool shortenTimeSpanFormat = true)
    {
      // The long is narrowed to int before building the TimeSpan.
      return ((int)durationInSeconds).GetTimeSpanFromSeconds().ToPrettyTimeSpanFormat(shortenTimeSpanFormat);
    }

    /// <summary>
    /// Gets TimeSpan from seconds.
    /// </summary>
    /// <param name="durationInSeconds">Duration in seconds.</param>
    /// <returns>Time span.</returns>
    public static TimeSpan GetTimeSpanFromSeconds(this int durationInSeconds)
    {
      // Int seconds fit in a TimeSpan, so this constructor cannot overflow for any int.
      return new TimeSpan(0, 0, durationInSeconds);
    }

    /// <summary>
    /// To the pretty time span format.
    /// </summary>
    /// <param name="duration">Duration.</param>
    /// <param name="shortenTimeSpanFormat">Crop output.</param>
    /// <returns>Formated duration.</returns>
    public static string ToPrettyTimeSpanFormat(this TimeSpan? duration, bool shortenTimeSpanFormat = true)
    {
      if (duration != null)
      {
        return ((TimeSpan)duration).ToPrettyTimeSpanFormat(shortenTimeSpanFormat);
      }
      else
      {
        return string.Empty;
      }
    }
    
    /// <summary>
    /// Converts time span to pretty time span.
    /// </summary>
    /// <param name="duration">Duration.</param>
    /// <param name="shortenTimeSpanFormat">Set true to get shortened units (hours, min, sec).</param>
    /// <returns>Time span as formatted string.</returns>
    public static string ToPrettyTimeSpanFormat(this TimeSpan duration, bool shortenTimeSpanFormat = true)
    {
      // The checks run from the largest unit down; reordering them would let a smaller bucket
      // catch longer spans. String.Format ignores the extra arguments that the short formats leave
      // unused.
      if (duration.TotalHours >= 24.0d)
      {
        // In days
        string format = shortenTimeSpanFormat ? "{0}d:{1}h" : "{0} days {1} hours {2} minutes {3} seconds";
        // TotalDays is floored because Days alone is the same here but would not survive a move to
        // fractional output. For example, 90061 s gives "1d:1h".
        return String.Format(CultureInfo.InvariantCulture, format, Math.Floor(duration.TotalDays), duration.Hours, duration.Minutes, duration.Seconds);
      }

      if (duration.TotalHours >= 1.0d)
      {
        // In hours.
        string format = shortenTimeSpanFormat ? "{0}h:{1}m" : "{0} hours {1} minutes {2} seconds";
        // Hours is safe here because spans of 24 hours or more returned above. For example, 3725 s
        // gives "1h:2m".
        return String.Format(CultureInfo.InvariantCulture, format, duration.Hours, duration.Minutes, duration.Seconds);
      }

      // The two minute branches differ only in the long form, where exactly one minute uses the
      // singular "minute".
      if (duration.TotalMinutes >= 2.0d)
      {
        // In many minutes.
        string format = shortenTimeSpanFormat ? "{0} min" : "{0} minutes {1} seconds";
        return String.Format(CultureInfo.InvariantCulture, format, duration.Minutes, duration.Seconds);
      }

      if (duration.TotalMinutes >= 1.0d)
      {
        // In one minute.
        string format = shortenTimeSpanFormat ? "{0} min" : "{0} minute {1} seconds";
        return String.Format(CultureInfo.InvariantCulture, format, duration.Minutes, duration.Seconds);
      }

      // In seconds.
      {
        // Below one minute only the seconds part is shown, so 0 s gives "0 sec".
        string format = shortenTimeSpanFormat ? "{0} sec" : "{0} seconds";
        return String.Format(CultureInfo.InvariantCulture, format, duration.Seconds);
      }
    }

    /// <summary>
    /// Converts seconds to hour:min format.
    /// </summary>
    /// <param name="durationInSeconds">Duration in seconds.</param>
    /// <returns>Formatted string.</returns>
    public static string ToHourMinuteFormat(this int? durationInSeconds)
    {
      if (durationInSeconds != null)
      {
        return ((int)durationInSeconds).ToHourMinuteFormat();
      }
      else
      {
        // Null gives null here, unlike the pretty formats, which give an empty string.
        return null;
      }
    }

    /// <summary>
    /// Converts time span to hour:min format.
    /// </summary>
    /// <param name="durationInSeconds">Duration in seconds.</param>
    /// <returns>Formatted string.</returns>
    public static string ToHourMinuteFormat(this int durationInSeconds)
    {
      return durationInSeconds.GetTimeSpanFromSeconds().ToHourMinuteFormat();
    }

    /// <summary>
    /// Converts time span to hour/min format.
    /// </summary>
    /// <param name="duration">Duration.</param>
    /// <returns>Formatted string.</returns>
    public static string ToHourMinuteFormat(this TimeSpan duration)
    {
      // TotalHours lets the hour count pass 23 instead of wrapping into days. For example, 90000 s
      // gives "25h : 0m".
      return String.Format(CultureInfo.InvariantCulture, "{0}h : {1}m", (int)Math.Floor(duration.TotalHours), duration.Minutes);
    }

    /// <summary>
    /// Converts time span to hour/min format.
    /// </summary>
    /// <param name="durationInSeconds">Duration in seconds.</param>
    /// <returns>Formatted string.</returns>
    public static string ToHourMinuteSecondFormat(this int durationInSeconds)
    {
      return durationInSeconds.GetTimeSpanFromSeconds().ToHourMinuteSecondFormat();
    }

    /// <summary>
    /// Converts time span to hour/min format.
    /// </summary>
    /// <param name="duration">Duration.</param>
    /// <returns>Formatted string.</returns>
    public static string ToHourMinuteSecondFormat(this TimeSpan duration)
    {
      // D2 pads each part to two digits but does not cut longer values, so 3725 s gives "01:02:05"
      // and 100 hours gives "100:00:00".
      return String.Format(CultureInfo.InvariantCulture, "{0:D2}:{1:D2}:{2:D2}", (int)Math.Floor(duration.TotalHours), duration.Minutes, duration.Seconds);
    }

    /// <summary>
    /// Converts general cost per km to localized cost per selected measurement system.
    /// </summary>
    /// <param name="costPerKm">Cost per km.</param>
    /// <param name="measurementSystem">Wanted measurement system.</param>
    /// <returns>Cost per preferred mileage.</returns>
    public static double ToLocalCostPerMileage(this double costPerKm, MeasurementUnitsEnum measurementSystem)
    {
      switch (measurementSystem)
      {
        case MeasurementUnitsEnum.Imperial:
          return costPerKm * Measurement.ConvertDistance(1.0d, DistanceUnit.Miles, DistanceUnit.Kilometers);

        case MeasurementUnitsEnum.Metric:
          return costPerKm;

        case MeasurementUnitsEnum.ImperialYards:
          return costPerKm * Measurement.ConvertDistance(1.0d, DistanceUnit.Miles, DistanceUnit.Kilometers);

        case MeasurementUnitsEnum.NauticalMiles:
          return costPerKm * Measurement.ConvertDistance(1.0d, DistanceUnit.NauticalMiles, DistanceUnit.Kilometers);
      }

      throw new InvalidOperationException("Unknown measurement system.");
    }
    
    /// <summary>
    /// Check equality of the two arrays.
    /// </summary>
    /// <typeparam name="T">Type of array.</typeparam>
    /// <param name="a1">First array.</param>
    /// <param name="a2">Second array.</param>
    /// <returns>True if arrays are equal.</returns>
    public static bool IsEqualTo<T>(this T[] a1, T[] a2)
    {
      // Compare references.
      if (a1 == a2)
      {
        // The reference check also returns true when both arrays are null.
        return true;
      }

      // If one or both privided data are null return false.
      if (((a1 == null) || (a2 == null)))
      {
        // A single null against a non-null array is unequal, and this check comes before Length is
        // read.
        return false;
      }
      
      // Compare length.
      if (a1.Length != a2.Length)
      {
        return false;
      }

      // The default comparer uses IEquatable<T> where T has it and handles null elements, so
      // arrays with null entries compare without throwing.
      EqualityComparer<T> equalityComparer = EqualityComparer<T>.Default;
      for (int index = 0; index < a1.Length; index++)
      {
        if (!equalityComparer.Equals(a1[index], a2[index]))
        {
          return false;
        }
      }

      return true;
    }
  }
}
