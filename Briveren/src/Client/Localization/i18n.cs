/*
 * Holds the app's English texts as static read-only properties, and each getter returns a fixed
 * literal. The texts come in three shapes: plain labels, texts with a positional {0} for
 * string.Format, and plural texts that pack several '|'-separated forms around a named {count}
 * marker. None of the getters reads the settable static Culture property, so the returned texts
 * stay the same whatever it holds.
 */
using System.Globalization;

namespace Briveren.Client.Localization
{
    /// <summary>
    /// The application's texts (English), in the shape of a resource designer class.
    /// </summary>
    public static class i18n
    {
        /// <summary>
        /// The culture of the texts; it also chooses the plural rules.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// string.Format fills {0}; for example, a device named Car gives "Bluetooth device Car
        /// connected, the trip starts."
        /// </summary>
        public static string AutoStart_BluetoothConnected_Message { get { return "Bluetooth device {0} connected, the trip starts."; } }

        public static string AutoStart_BluetoothDisconnected_Message { get { return "Bluetooth device {0} disconnected, the trip stops."; } }

        /// <summary>
        /// The text holds three wordings split on '|', and the middle one is the singular wording.
        /// {count} is a named marker, not a positional index, so passing this text straight to
        /// string.Format throws a FormatException.
        /// </summary>
        public static string Data_DaysLeftPlural { get { return "{count} days left|{count} day left|{count} days left"; } }

        public static string Data_HoursLeftPlural { get { return "{count} hours left|{count} hour left|{count} hours left"; } }

        public static string Data_MinutesLeftPlural { get { return "{count} minutes left|{count} minute left|{count} minutes left"; } }

        public static string Data_TrackOrigin_MobileAppGpsTracking { get { return "GPS tracking"; } }

        public static string Data_TrackOrigin_MobileAppNonGpsTracking { get { return "Trip without GPS"; } }

        public static string ExpenseType_All { get { return "All"; } }

        public static string ExpenseType_General { get { return "Expense"; } }

        public static string ExpenseType_Refuel { get { return "Fuel-up"; } }

        public static string ExpenseType_Service { get { return "Service"; } }

        /// <summary>
        /// The first form has no {count} marker, so whichever count selects it shows the words "No
        /// expenses" instead of a number.
        /// </summary>
        public static string ExpensesFragment_TotalExpensesPlural { get { return "No expenses|{count} expense|{count} expenses"; } }

        public static string FuelUps_TotalFuelUpsPlural { get { return "No fuel-ups|{count} fuel-up|{count} fuel-ups"; } }

        public static string Services_BusinessSubscription { get { return "Business subscription"; } }

        public static string Services_CannotReachServer { get { return "Cannot reach the server"; } }

        public static string Services_ConnectedAndSyncing { get { return "Connected, syncing"; } }

        public static string Services_Connecting { get { return "Connecting"; } }

        public static string Services_Expired { get { return "expired"; } }

        public static string Services_Gps { get { return "GPS"; } }

        public static string Services_InSync { get { return "In sync"; } }

        public static string Services_NoGpsReceived { get { return "No GPS position received"; } }

        /// <summary>
        /// Takes exactly one positional argument, as Services_Trial_Formatted does, so
        /// string.Format needs one value here.
        /// </summary>
        public static string Services_PremiumTrial { get { return "Premium trial: {0}"; } }

        public static string Services_ProSubscription { get { return "Pro subscription"; } }

        /// <summary>
        /// This text and the sync text below stop mid-sentence and hold no placeholder, so any
        /// delay has to be joined on outside the string.
        /// </summary>
        public static string Services_RetryingConnectionIn { get { return "Connection lost, retrying in"; } }

        public static string Services_RetryingToSyncIn { get { return "Retrying to sync in"; } }

        public static string Services_SyncAlsoTrackingData { get { return "Your plan syncs the tracking data only"; } }

        public static string Services_Trial_Formatted { get { return "Trial: {0}"; } }

        public static string Settings_PlanSubtitle_FreeUpgradeToPremium { get { return "Free, upgrade to Premium"; } }

        public static string Settings_PlanSubtitle_UnlimitedTrial { get { return "Unlimited trial"; } }

        public static string TimePeriod_AllTime { get { return "All time"; } }

        public static string TimePeriod_LastHour { get { return "Last hour"; } }

        public static string TimePeriod_Today { get { return "Today"; } }

        public static string TimePeriod_ThisWeek { get { return "This week"; } }

        public static string TimePeriod_Last3Months { get { return "Last 3 months"; } }

        public static string TimePeriod_Last6Months { get { return "Last 6 months"; } }

        public static string TimePeriod_LastMonth { get { return "Last month"; } }

        public static string TimePeriod_ThisMonth { get { return "This month"; } }

        public static string TimePeriod_ThisYear { get { return "This year"; } }

        public static string TripBook_Loading { get { return "Loading..."; } }

        public static string TripBook_TapToLoadMore { get { return "Tap to load more"; } }

        public static string TripInProgress_CurrentOdometer { get { return "current odometer"; } }

        public static string TripInProgress_StartOdometer { get { return "start odometer"; } }

        public static string TripNameControl_NoTripName { get { return "Trip"; } }

        /// <summary>
        /// A bare unit letter with no number or placeholder, so a value has to be placed before it
        /// outside the string.
        /// </summary>
        public static string Units_Second_Shortcut { get { return "s"; } }

        /// <summary>
        /// Describes values of at most seven whole digits and one decimal, for example 1234567.8.
        /// The string only states the limit and checks nothing itself.
        /// </summary>
        public static string Vehicles_EditOdometerFormatError { get { return "MAX: 7 digits + 1 decimal"; } }
    }
}
