// Stand-in for Android.Provider.Settings (Mono.Android): the system settings the app reads (the
// location providers follow ActivityThread.GpsEnabled) and the actions that open settings screens
// (no app of this device handles them, so such an intent is recorded as leaving the app).
using Android.App;
using Android.Content;

namespace Android.Provider
{
    public sealed class Settings : Java.Lang.Object
    {
        public const string ActionSettings = "android.settings.SETTINGS";
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

        private Settings()
        {
        }

        /// <summary>
        /// Secure system settings.
        /// </summary>
        public sealed class Secure : Java.Lang.Object
        {
            public const string LocationProvidersAllowed = "location_providers_allowed";

            private Secure()
            {
            }

            /// <summary>
            /// The setting's value: the allowed location providers are "gps,network" with GPS on,
            /// else "network"; other settings are unset (null).
            /// </summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                if (name == LocationProvidersAllowed)
                {
                    return ActivityThread.GpsEnabled ? "gps,network" : "network";
                }
                return null;
            }
        }

        /// <summary>
        /// System settings.
        /// </summary>
        public sealed class System : Java.Lang.Object
        {
            public const string DateFormat = "date_format";

            private System()
            {
            }

            /// <summary>
            /// The setting's value; none is set on this device (null), e.g. the date format, so
            /// the locale's format applies.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                return null;
            }
        }
    }
}
