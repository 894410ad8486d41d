/*
 * Holds the client's server addresses, socket ports, URL templates and tracking thresholds. Every
 * server-derived value is computed once, when the type is first used, from ServerSetting. Changing
 * BRIVEREN_SERVER after that point therefore has no effect on these values. URL templates receive
 * their query values through {0}-style placeholders, filled in the order they appear.
 */
using System;
using Briveren.Data.Tracking;

namespace Briveren.Client.Services
{
    public static class Constants
    {
        /// <summary>
        /// The server setting: the environment variable BRIVEREN_SERVER (e.g.
        /// http://127.0.0.1:5080) points every address below at that server; unset, the addresses
        /// stay as written here.
        /// </summary>
        public static readonly Uri ServerSetting = Environment.GetEnvironmentVariable("BRIVEREN_SERVER") == null ? null : new Uri(Environment.GetEnvironmentVariable("BRIVEREN_SERVER"));

        public static readonly string ServerAddressWithoutProtocol = ServerSetting == null ? "app.tripservice.example" : ServerSetting.Authority;
        /// <summary>
        /// The scheme comes straight from the setting, so an http setting leaves
        /// SecureServerAddress on plain http.
        /// </summary>
        public static readonly string SecureProtocol = ServerSetting == null ? "https://" : ServerSetting.Scheme + "://";
        public const string WebPort = "";
        public const string WebPrefix = "";

        public static readonly string ServerAddress = "http://" + ServerAddressWithoutProtocol;
        public static readonly string SecureServerAddress = SecureProtocol + ServerAddressWithoutProtocol;

        public static readonly string ServerHost1 = ServerSetting == null ? ServerAddressWithoutProtocol : ServerSetting.Host;
        public const int ServerPort1 = 4444;

        public static readonly string ServerHost2 = ServerSetting == null ? ServerAddressWithoutProtocol : ServerSetting.Host;
        public const int ServerPort2 = 587;

        public static readonly string ServerHost3 = ServerSetting == null ? ServerAddressWithoutProtocol : ServerSetting.Host;
        public const int ServerPort3 = 993;

        public const int TrackingInterval = 30; // in seconds
        public const int MaximumTrackBreakInterval = 600;
        public const int BufferSize = 32768;

        //# PROMOTION LINKS
        public const string PublicPageUrl = "http://www.tripservice.example";
        public const string PlansAndPricingUrl = "http://www.tripservice.example/pricing";
        /// <summary>
        /// Takes two placeholders after the secure address; ReferFriendUrl below takes one.
        /// </summary>
        public static readonly string ShareUrl = SecureServerAddress + "/shared/{0}/{1}";
        public static readonly string ReferFriendUrl = SecureServerAddress + "/r/{0}";

        //# SIGN IN LINKS
        public static readonly string SignInUrl = SecureServerAddress + "/Account/SignInMobile";

        /// <summary>
        /// Placeholders, in order: session token, installation id, request hash.
        /// </summary>
        public static readonly string RequestSeamlessLoginUrl = SecureServerAddress + "/Api/GetSeamlessLoginUrl?sessionToken={0}&installationId={1}&requestHash={2}";
        public static readonly string SeamlessLoginUrl = SecureServerAddress + "/Account/SeamlessLogin?";
        
        public static readonly string InAppPurchaseReceivedUrl = SecureServerAddress + "/Api/InAppPurchaseReceived";

        public static readonly string TourUrl = SecureServerAddress + "/Account/TourMobile?lang={0}";

        public const string InfoUrl = "http://www.tripservice.example/changelog";

        /// <summary>
        /// When a server is set, geocoding requests go to that server's plain-http address instead
        /// of the public maps host.
        /// </summary>
        public static readonly string ReverseGeocodingUrl = (ServerSetting == null ? "http://maps.googleapis.com" : ServerAddress) + "/maps/api/geocode/json?sensor=false";

        public const int LowGpsSignalAccuracy = 100;
        public const int GoodGpsSignalAccuracy = 20;

        public const int OdometerStartAdjustmentInProgressDistanceLimitInMeters = 2000;
        /// <summary>
        /// That is 120 seconds, which pairs with the 2000-metre distance limit above.
        /// </summary>
        public const int OdometerStartAdjustmentInProgressTimeLimitInSeconds = 2 * 60;

        /// <summary>
        /// Both templates take four placeholders, in order: session token, installation id, start
        /// date, request hash.
        /// </summary>
        public static readonly string GeneralExpenseDefaultCategoryExpenseRequestUrl = SecureServerAddress + "/Api/EnsureCompanyHasGeneralExpenseCategoryAttribute?sessionToken={0}&InstallationId={1}&startDateSutc={2}&requestHash={3}";
        public static readonly string EnsureVehicleServicesRequestUrl = SecureServerAddress + "/Api/EnsureCompanyHasVehicleServiceAttribute?sessionToken={0}&InstallationId={1}&startDateSutc={2}&requestHash={3}";

        /// <summary>
        /// How many consecutive tracker heartbeats (one a second) a condition must last before the
        /// tracker cuts the current track.
        /// </summary>
        public static class InternalTrackCut
        {
            /// <summary>
            /// At one heartbeat a second, these counts last 2 minutes without GPS, 3 minutes
            /// stopped, and 1 minute for each speed change.
            /// </summary>
            public const int HeartBeatsNoGpsDataCount = 120;
            public const int HeartBeatsStopedCount = 180;
            public const int HeartBeatsSpeedingUpCount = 60;
            public const int HeartBeatsSlowingDownCount = 60;
        }
    }
}
