/*
 * Copies the app's settings object to and from the default Android shared preferences, translating
 * each enum to a fixed string code or to the text of its numeric value under a fixed key.
 * WriteAppSettingsToDroidPreferences pushes the current settings out.
 * WriteDroidPreferencesToAppStatus reads the preference values back, applies them to the settings
 * object and hands it to the environment service. Both directions must agree on keys and codes:
 * for sync mode and measurement unit, a string the reader does not recognise leaves that setting
 * unchanged.
 */
namespace Briveren.Client.Droid
{
    using System;

    using Android.App;
    using Android.Content;
    using Android.Preferences;

    using Briveren.Client.Data.Settings;
    using Briveren.Client.Droid.Services;
    using Briveren.Client.Services.Core;
    using Briveren.Data.General;

    /// <summary>
    /// Provides methods for synchronizing AppSettings with dedicated Droid app preferences.
    /// </summary>
    public static class AndroidPreferencesConverter
    {
        /// <summary>
        /// Stages sync mode, measurement unit, language, money formatting, currency symbol and
        /// fueling unit in one editor and commits them together, so the preferences update as a
        /// single batch.
        /// </summary>
        public static void WriteAppSettingsToDroidPreferences()
        {
            var appSettingsPrefrerences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            var editor = appSettingsPrefrerences.Edit();

            var appSettings = AppEnvironmentService.Instance.GetAppSettings();

            // Convert SyncMode & AutoOnWifi
            switch (appSettings.CommunicationSettings.PreferredSyncMode)
            {
                // Two settings fold into one preference. Auto with SyncOnWifiOnly true becomes
                // "autoOnWifi", and Auto alone becomes "auto"; the Wi-Fi flag is not stored on its
                // own.
                case SyncMode.Auto:
                    if (AppEnvironmentService.Instance.GetAppSettings().CommunicationSettings.SyncOnWifiOnly)
                    {
                        // Auto & Wifi
                        editor.PutString("SynchronizationMode", "autoOnWifi");
                    }
                    else
                    {
                        // Auto
                        editor.PutString("SynchronizationMode", "auto");
                    }

                    break;
                // Manual drops the Wi-Fi flag, and on read-back "manual" leaves SyncOnWifiOnly as
                // it was.
                case SyncMode.Manual:
                    // Manual
                    editor.PutString("SynchronizationMode", "manual");
                    break;
                // Any other sync mode is stored as plain "auto", so reading it back yields Auto
                // with no Wi-Fi restriction.
                default:
                    editor.PutString("SynchronizationMode", "auto");
                    break;
            }

            // Unit values outside the four listed cases write nothing, leaving whatever
            // MeasurementUnits value the preferences already held.
            switch (appSettings.RegionalSettings.MeasurementUnit)
            {
                case MeasurementUnitsEnum.Imperial:
                    editor.PutString("MeasurementUnits", "imperial");
                    break;
                case MeasurementUnitsEnum.Metric:
                    editor.PutString("MeasurementUnits", "metric");
                    break;
                case MeasurementUnitsEnum.ImperialYards:
                    editor.PutString("MeasurementUnits", "imperialYards");
                    break;
                case MeasurementUnitsEnum.NauticalMiles:
                    editor.PutString("MeasurementUnits", "nauticalMiles");
                    break;
            }

            // The language is stored in its text form, and WriteDroidPreferencesToAppStatus turns
            // it back with GetLanguageEnum.
            editor.PutString("Language", appSettings.RegionalSettings.Language.GetText());

            // Money settings
            editor.PutString("MoneyFormatting", ((byte)appSettings.CompanySettings.CurrencySettings.MoneyNumberFormat).ToString());
            // Enum formats are saved as the decimal text of their byte value, so a format whose
            // value is 2 becomes "2". The reader parses that text back through int and byte.
            editor.PutString("CurrencyFormatting", ((byte)appSettings.CompanySettings.CurrencySettings.CurrencyFormat).ToString());
            editor.PutString("CurrencySymbol", appSettings.CompanySettings.CurrencySettings.CurrencySymbol);

            // Fueling
            editor.PutString("FuelingUnits", ((byte)appSettings.RegionalSettings.FuelingUnit).ToString());

            // Nothing reaches storage until Commit, which writes all staged values at once.
            editor.Commit();
            appSettingsPrefrerences.GetString("Username", string.Empty);
        }

        /// <summary>
        /// Serialises calls to WriteDroidPreferencesToAppStatus, so two read-modify-store passes
        /// over the settings do not interleave.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>
        /// Reads each preference, falling back to a fixed default when its key is missing. It
        /// updates the object returned by GetAppSettings in place and then stores it with
        /// PutAppSettings.
        /// </summary>
        public static void WriteDroidPreferencesToAppStatus()
        {
            lock (locker)
            {
                var appSettings = AppEnvironmentService.Instance.GetAppSettings();
                var appSettingsPrefrerences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);

                // A missing key counts as "auto". An unrecognised string matches no case, and the
                // sync settings stay as they were.
                switch (appSettingsPrefrerences.GetString("SynchronizationMode", "auto"))
                {
                    case "auto":
                        appSettings.CommunicationSettings.PreferredSyncMode = SyncMode.Auto;
                        appSettings.CommunicationSettings.SyncOnWifiOnly = false;
                        break;
                    case "autoOnWifi":
                        appSettings.CommunicationSettings.PreferredSyncMode = SyncMode.Auto;
                        appSettings.CommunicationSettings.SyncOnWifiOnly = true;                        
                        break;
                    case "manual":
                        appSettings.CommunicationSettings.PreferredSyncMode = SyncMode.Manual;                        
                        break;
                }

                // A missing key defaults to imperial, and unknown strings are ignored.
                switch (appSettingsPrefrerences.GetString("MeasurementUnits", "imperial"))
                {        
                    case "imperial":
                        appSettings.RegionalSettings.MeasurementUnit = MeasurementUnitsEnum.Imperial;
                        break;
                    case "metric":
                        appSettings.RegionalSettings.MeasurementUnit = MeasurementUnitsEnum.Metric;
                        break;
                    case "imperialYards":
                        appSettings.RegionalSettings.MeasurementUnit = MeasurementUnitsEnum.ImperialYards;
                        break;
                    case "nauticalMiles":
                        appSettings.RegionalSettings.MeasurementUnit = MeasurementUnitsEnum.NauticalMiles;
                        break;
                }

                // The default is the text of English_UnitedStates, so an unset preference yields
                // that language.
                appSettings.RegionalSettings.Language = appSettingsPrefrerences.GetString("Language", LanguageEnum.English_UnitedStates.GetText()).GetLanguageEnum();

                // Money settings
                var decimalNumberFormat = (DecimalNumberFormat)(byte)int.Parse(appSettingsPrefrerences.GetString("MoneyFormatting", ((byte)DecimalNumberFormat.Separator_Period_decimal_Coma).ToString()));
                // Each numeric preference is parsed as int and narrowed to byte before the enum
                // cast. Text that is not a number makes int.Parse throw, and PutAppSettings is
                // then not reached.
                var currencyFormat = (CurrencyFormat)(byte)int.Parse(appSettingsPrefrerences.GetString("CurrencyFormatting", ((byte)CurrencyFormat.Prefix_no_outer_space).ToString()));
                var currencySymbol = appSettingsPrefrerences.GetString("CurrencySymbol", "$");

                // This comparison uses the old values, so it must run before the assignments
                // below. A change in any of the three marks the currency settings as changed via
                // UpdateCurrencySettingsChangedOnSutc.
                if (decimalNumberFormat != appSettings.CompanySettings.CurrencySettings.MoneyNumberFormat
                    || currencyFormat != appSettings.CompanySettings.CurrencySettings.CurrencyFormat
                    || currencySymbol != appSettings.CompanySettings.CurrencySettings.CurrencySymbol)
                {
                    appSettings.CompanySettings.CurrencySettings.UpdateCurrencySettingsChangedOnSutc();
                }

                appSettings.CompanySettings.CurrencySettings.MoneyNumberFormat = decimalNumberFormat;
                appSettings.CompanySettings.CurrencySettings.CurrencyFormat = currencyFormat;
                appSettings.CompanySettings.CurrencySettings.CurrencySymbol = currencySymbol;

                // Fueling
                appSettings.RegionalSettings.FuelingUnit = (FuelingUnit)(byte)int.Parse(appSettingsPrefrerences.GetString("FuelingUnits", ((byte)FuelingUnit.US_Gallon).ToString()));

                // Hands the updated settings object back to the environment service.
                AppEnvironmentService.Instance.PutAppSettings(appSettings);
            }
        }
    }
}
