/*
 * Extension methods that map the shared enums to display labels, unit abbreviations and two-letter
 * language codes, and that turn doubles into number and money text. Each mapping is a switch with
 * a fallback such as n/a, unknown or an empty string, so a value without a case, including an
 * out-of-range cast, still gets text. FormatMoney chains ToDecimalNumberString, which picks
 * separators for a DecimalNumberFormat, with ToFormatingString, which places the currency symbol
 * for a CurrencyFormat. GetPlatformDescriptionText builds on GetText(PlatformInfo), and
 * GetLanguageEnum reverses GetText(LanguageEnum).
 */
using Briveren.Client.Data.General;
using Briveren.CloudPlatform;
using Briveren.Data.General;
using System.Globalization;

namespace Briveren.Data.General
{
    public static class SharedEnumExtensions
    {
        /// <summary>
        /// Aliases such as UK or Nautical land on the same cases as their base members. Zero or any
        /// value above 4 gives n/a.
        /// </summary>
        public static string GetText(this MeasurementUnitsEnum measurementUnit)
        {
            switch (measurementUnit)
            {
                case MeasurementUnitsEnum.Metric: return "Kilometers";
                case MeasurementUnitsEnum.Imperial: return "Miles / feet";
                case MeasurementUnitsEnum.ImperialYards: return "Miles / yards";
                case MeasurementUnitsEnum.NauticalMiles: return "Nautical miles";
                default: return "n/a";
            }
        }

        /// <summary>
        /// CyradexDistance has no case and falls to the default, so it shows as "n/a" or "unknown
        /// unit".
        /// </summary>
        public static string GetText(this DistanceUnit distanceUnit, bool longString = false)
        {
            // longString picks the full plural name over the abbreviation, so Feets gives feet or
            // ft. Singular aliases such as Mile reach the same cases.
            switch (distanceUnit)
            {
                case DistanceUnit.None: return "-- Choose distance unit --";
                case DistanceUnit.Kilometers: return longString ? "kilometers" : "km";
                case DistanceUnit.Miles: return longString ? "miles" : "mi";
                case DistanceUnit.Meters: return longString ? "meters" : "m";
                case DistanceUnit.Feets: return longString ? "feet" : "ft";
                case DistanceUnit.Centimeters: return longString ? "centimeters" : "cm";
                case DistanceUnit.Inch: return longString ? "inches" : "in";
                case DistanceUnit.Yards: return longString ? "yards" : "yd";
                case DistanceUnit.NauticalMiles: return longString ? "nautical miles" : "nmi";

                default: return longString ? "unknown unit" : "n/a";
            }
        }

        /// <summary>
        /// US and UK gallons share the label Gal, so the label alone does not tell them apart. The
        /// Liter alias reaches the Litres case.
        /// </summary>
        public static string GetText(this FuelVolumeUnit fuelVolumeUnit)
        {
            switch (fuelVolumeUnit)
            {
                case FuelVolumeUnit.UsGallons: return "Gal";
                case FuelVolumeUnit.UkGallons: return "Gal";
                case FuelVolumeUnit.Litres: return "L";
                default: return "unknown";
            }
        }

        /// <summary>
        /// Undefined, also named Default, gives unknown. US_Gallon equals US and gives MPG.
        /// </summary>
        public static string GetText(this FuelingUnit fuelingUnit)
        {
            switch (fuelingUnit)
            {
                case FuelingUnit.US: return "MPG";
                case FuelingUnit.UK: return "UK MPG";
                case FuelingUnit.L100KM: return "L/100km";
                case FuelingUnit.KML: return "km/L";
                default: return "unknown";
            }
        }

        /// <summary>
        /// BriverenSpeed (3) and any value outside 1–4 fall through to n/a.
        /// </summary>
        public static string GetText(this SpeedUnit speedUnit)
        {
            // NOTE BriverenSpeed is not selectable by a user and does not have it's own enum value because it is (re)calculated in client code everywhere,
            // so changing it is breaking nothing.
            switch (speedUnit)
            {
                case SpeedUnit.KilometersPerHour: return "km/h";
                case SpeedUnit.MilesPerHour: return "mph";
                case SpeedUnit.Knots: return "knots";
                default: return "n/a";
            }
        }

        /// <summary>
        /// Only seven platforms get a named label. Unknown, the older platforms and undefined
        /// values all read Unknown App.
        /// </summary>
        public static string GetText(this PlatformInfo platformInfo)
        {
            switch (platformInfo)
            {
                case PlatformInfo.Android:
                    return "Android App";
                case PlatformInfo.MacOS:
                    return "MacOS";
                case PlatformInfo.WinPhone:
                    return "Windows Phone App";
                case PlatformInfo.WinPhone8:
                    return "Windos Phone 8 App";
                case PlatformInfo.IOS:
                    return "iPhone or iPad";
                case PlatformInfo.Web:
                    return "Web";
                case PlatformInfo.VezmaKey:
                    return "VEZMA Key";
                case PlatformInfo.Unknown:
                case PlatformInfo.Win32:
                case PlatformInfo.WinCE:
                case PlatformInfo.PocketPC:
                case PlatformInfo.Linux:
                case PlatformInfo.Symbian:
                case PlatformInfo.Bada:
                default:
                    return "Unknown App";
            }
        }

        public static string GetPlatformDescriptionText(this PlatformInfo platformInfo, string swVersion, TrackOrigin origin)
        {
            // With a null or empty version the text ends in a space, e.g. Android App followed by
            // a blank.
            swVersion = swVersion ?? string.Empty;
            string text;
            // Aliases reach these cases through their values, so GPS and TrackerGpsLive hit
            // MobileAppGpsTracking, while Unknown and values from 6 up take the default. For
            // example, Android with 3.2 and GPS gives Android App 3.2, and the same with Gpx gives
            // Unknown (Android App 3.2).
            switch (origin)
            {
                default:
                    text = string.Format("Unknown ({0} {1})", platformInfo.GetText(), swVersion);
                    break;
                case TrackOrigin.MobileAppGpsTracking:
                    text = string.Format("{0} {1}", platformInfo.GetText(), swVersion);
                    break;
                case TrackOrigin.MobileAppManuallyAdded:
                    text = string.Format("Manual ({0} {1})", platformInfo.GetText(), swVersion);
                    break;
                // The web-manual and key origins ignore both the platform and the version.
                case TrackOrigin.WebManuallyAdded:
                    text = "Manual from web";
                    break;
                case TrackOrigin.MobileAppNonGpsTracking:
                    text = string.Format("Non-GPS {0} {1}", platformInfo.GetText(), swVersion);
                    break;
                case TrackOrigin.VezmaKeyTracking:
                    text = "VEZMA Key";
                    break;
            }

            return text;
        }

        /// <summary>
        /// Both manual origins share one label. Values other than 1–5 give an empty string rather
        /// than a placeholder.
        /// </summary>
        public static string GetText(this TrackOrigin trackOrigin)
        {
            switch (trackOrigin)
            {
                case TrackOrigin.MobileAppGpsTracking: return "Location (GPS on)";
                case TrackOrigin.MobileAppManuallyAdded: return "Manual trip entry";
                case TrackOrigin.WebManuallyAdded: return "Manual trip entry";
                case TrackOrigin.MobileAppNonGpsTracking: return "Duration (GPS off)";
                case TrackOrigin.VezmaKeyTracking: return "VEZMA Key";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Gives two-letter codes for the fifteen languages with codes 1–15. Undefined and codes
        /// 16–21 give n/a, which GetLanguageEnum maps back to Undefined.
        /// </summary>
        public static string GetText(this LanguageEnum language)
        {
            switch (language)
            {
                case LanguageEnum.English: return "en";
                case LanguageEnum.Slovak: return "sk";
                case LanguageEnum.Czech: return "cs";
                case LanguageEnum.German: return "de";
                case LanguageEnum.Portuguese: return "pt";
                case LanguageEnum.Spanish: return "es";
                case LanguageEnum.Russian: return "ru";
                case LanguageEnum.Danish: return "da";
                case LanguageEnum.Italian: return "it";
                case LanguageEnum.French: return "fr";
                case LanguageEnum.Polish: return "pl";
                case LanguageEnum.Indonesian: return "id";
                case LanguageEnum.Greek: return "el";
                case LanguageEnum.Norwegian: return "no";
                case LanguageEnum.Swedish: return "sv";
                default: return "n/a";
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive, so EN or en-US give Undefined, as does a null
        /// string, which matches no case. Both nb and no map to Norwegian, which GetText writes
        /// back as no.
        /// </summary>
        public static LanguageEnum GetLanguageEnum(this string languageCode)
        {
            switch (languageCode)
            {
                case "en": return LanguageEnum.English;
                case "sk": return LanguageEnum.Slovak;
                case "cs": return LanguageEnum.Czech;
                case "de": return LanguageEnum.German;
                case "pt": return LanguageEnum.Portuguese;
                case "es": return LanguageEnum.Spanish;
                case "ru": return LanguageEnum.Russian;
                case "da": return LanguageEnum.Danish;
                case "it": return LanguageEnum.Italian;
                case "fr": return LanguageEnum.French;
                case "pl": return LanguageEnum.Polish;
                case "id": return LanguageEnum.Indonesian;
                case "el": return LanguageEnum.Greek;
                case "no":
                case "nb": return LanguageEnum.Norwegian;
                case "sv": return LanguageEnum.Swedish;
                default: return LanguageEnum.Undefined;
            }
        }

        /// <summary>
        /// isTotalPrice is passed as twoDecimalPlaces, so totals get two decimals and other prices
        /// three. For example, 1234.5 with SpaceComma, ValueSpaceSymbol and € gives 1 234,50 € as a
        /// total and 1 234,500 € otherwise.
        /// </summary>
        public static string FormatMoney(this double doubleMoneyValue, DecimalNumberFormat moneyNumberFormat, CurrencyFormat currencyFormat, string currencySymbol, bool isTotalPrice = false)
        {
            var stringValue = ToDecimalNumberString(doubleMoneyValue, moneyNumberFormat, isTotalPrice);

            var formattedVariablePrice = string.Format(ToFormatingString(currencyFormat), stringValue, currencySymbol);

            return formattedVariablePrice;
        }

        public static string ToFormatingString(this CurrencyFormat format)
        {
            switch (format)
            {
                case CurrencyFormat.ValueSpaceSymbol:
                    return "{0} {1}";
                case CurrencyFormat.ValueSymbol:
                    return "{0}{1}";
                case CurrencyFormat.SymbolValue:
                    return "{1}{0}";
                case CurrencyFormat.SymbolSpaceValue:
                    return "{1} {0}";
            }

            // Unmatched values, including 0, fall back to the same pattern as ValueSpaceSymbol. In
            // every pattern {0} is the number and {1} the symbol.
            return "{0} {1}";
        }

        /// <summary>
        /// Formats with N and a fresh NumberFormatInfo, whose other settings are the invariant
        /// defaults, such as groups of three digits and a leading minus sign. The default here is
        /// two decimals, whereas FormatMoney defaults to three.
        /// </summary>
        public static string ToDecimalNumberString(this double value, DecimalNumberFormat format, bool twoDecimalPlaces = true)
        {
            var numberFormatInfo = new NumberFormatInfo();
            numberFormatInfo.NumberDecimalDigits = twoDecimalPlaces ? 2 : 3;

            // A format without a case keeps the default separators, comma for groups and dot for
            // decimals, so 1234.5 prints as 1,234.50, the same as CommaDot.
            switch (format)
            {
                case DecimalNumberFormat.NoneComma:
                    // An empty group separator leaves the digits ungrouped: 1234567.5 →
                    // 1234567,50.
                    numberFormatInfo.NumberGroupSeparator = "";
                    numberFormatInfo.NumberDecimalSeparator = ",";
                    break;

                case DecimalNumberFormat.SpaceComma:
                    numberFormatInfo.NumberGroupSeparator = " ";
                    numberFormatInfo.NumberDecimalSeparator = ",";
                    break;

                case DecimalNumberFormat.QuoteComma:
                    numberFormatInfo.NumberGroupSeparator = "'";
                    numberFormatInfo.NumberDecimalSeparator = ",";
                    break;

                case DecimalNumberFormat.DotComma:
                    numberFormatInfo.NumberGroupSeparator = ".";
                    numberFormatInfo.NumberDecimalSeparator = ",";
                    break;

                case DecimalNumberFormat.NoneDot:
                    numberFormatInfo.NumberGroupSeparator = "";
                    numberFormatInfo.NumberDecimalSeparator = ".";
                    break;

                case DecimalNumberFormat.SpaceDot:
                    numberFormatInfo.NumberGroupSeparator = " ";
                    numberFormatInfo.NumberDecimalSeparator = ".";
                    break;

                case DecimalNumberFormat.QuoteDot:
                    numberFormatInfo.NumberGroupSeparator = "'";
                    numberFormatInfo.NumberDecimalSeparator = ".";
                    break;

                case DecimalNumberFormat.CommaDot:
                    numberFormatInfo.NumberGroupSeparator = ",";
                    numberFormatInfo.NumberDecimalSeparator = ".";
                    break;
            }

            return value.ToString("N", numberFormatInfo);
        }

        /// <summary>
        /// Matches the decimal separators chosen in ToDecimalNumberString. For unmatched formats it
        /// gives ? where ToDecimalNumberString would print a dot.
        /// </summary>
        public static string GetDecimalSeparator(this DecimalNumberFormat format)
        {
            switch (format)
            {
                case DecimalNumberFormat.NoneComma:
                    return ",";
                case DecimalNumberFormat.SpaceComma:
                    return ",";
                case DecimalNumberFormat.QuoteComma:
                    return ",";
                case DecimalNumberFormat.DotComma:
                    return ",";

                case DecimalNumberFormat.NoneDot:
                    return ".";
                case DecimalNumberFormat.SpaceDot:
                    return ".";
                case DecimalNumberFormat.QuoteDot:
                    return ".";
                case DecimalNumberFormat.CommaDot:
                    return ".";
                default:
                    return "?";
            }
        }

        /// <summary>
        /// Undefined and its aliases All and None read All. Toll (4) and any other value give n/a.
        /// </summary>
        public static string GetKey(this ExpenseType expenseType)
        {
            switch (expenseType)
            {
                case ExpenseType.Undefined:
                    return "All";
                case ExpenseType.General:
                    return "General";
                case ExpenseType.FuelUp:
                    return "Fuel-up";
                case ExpenseType.Service:
                    return "Service";
                default:
                    return "n/a";
            }
        }
    }
}
