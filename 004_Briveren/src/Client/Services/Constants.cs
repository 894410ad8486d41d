using Briveren.Data.Tracking;

namespace Briveren.Client.Services
{
    public static class Constants
    {
        /// <summary>
        /// Every host and URL below is built from this name, so changing it moves all endpoints
        /// together.
        /// </summary>
        public const string ServerAddressWithoutProtocol = "app.tripservice.example";
        public const string SecureProtocol = "https://";
        public const string WebPort = "";
        public const string WebPrefix = "";

        /// <summary>
        /// Plain http address; the secure one differs only in protocol prefix.
        /// </summary>
        public const string ServerAddress = "http://" + ServerAddressWithoutProtocol;
        public const string SecureServerAddress = SecureProtocol + ServerAddressWithoutProtocol;

        public const string ServerHost1 = ServerAddressWithoutProtocol;
        public const int ServerPort1 = 4444;

        public const string ServerHost2 = ServerAddressWithoutProtocol;
        public const int ServerPort2 = 587;

        public const string ServerHost3 = ServerAddressWithoutProtocol;
        public const int ServerPort3 = 993;

        /// <summary>
        /// Tracking interval is 30 seconds; 600 seconds, ten of these intervals... in fact twenty,
        /// is the track break limit.
        /// </summary>
        public const int TrackingInterval = 30; // in seconds
        /// <summary>
        /// 600 seconds equals twenty tracking intervals of 30 seconds.
        /// </summary>
        public const int MaximumTrackBreakInterval = 600;
        public const int BufferSize = 32768;

        //# PROMOTION LINKS
        public const string PublicPageUrl = "http://www.tripservice.example";
        public const string PlansAndPricingUrl = "http://www.tripservice.example/pricing";
        /// <summary>
        /// Format placeholders are filled with string.Format; their count and order must match the
        /// callers' arguments.
        /// </summary>
        public const string ShareUrl = SecureServerAddress + "/shared/{0}/{1}";
        public const string ReferFriendUrl = SecureServerAddress + "/r/{0}";

        //# SIGN IN LINKS
        public const string SignInUrl = SecureServerAddress + "/Account/SignInMobile";

        /// <summary>
        /// Query values are inserted positionally, so the argument order session token,
        /// installation id, hash must be kept.
        /// </summary>
        public const string RequestSeamlessLoginUrl = SecureServerAddress + "/Api/GetSeamlessLoginUrl?sessionToken={0}&installationId={1}&requestHash={2}";
        public const string SeamlessLoginUrl = SecureServerAddress + "/Account/SeamlessLogin?";
        
        public const string InAppPurchaseReceivedUrl = SecureServerAddress + "/Api/InAppPurchaseReceived";

        public const string TourUrl = SecureServerAddress + "/Account/TourMobile?lang={0}";

        public const string InfoUrl = "http://www.tripservice.example/changelog";

        public const int LowGpsSignalAccuracy = 100;
        public const int GoodGpsSignalAccuracy = 20;

        public const int OdometerStartAdjustmentInProgressDistanceLimitInMeters = 2000;
        /// <summary>
        /// Two minutes, i.e. 120 seconds, paired with the 2000 metre limit above.
        /// </summary>
        public const int OdometerStartAdjustmentInProgressTimeLimitInSeconds = 2 * 60;

        /// <summary>
        /// Note the parameter is spelled InstallationId here, unlike installationId in the login
        /// URL; query keys are sent exactly as written.
        /// </summary>
        public const string GeneralExpenseDefaultCategoryExpenseRequestUrl = SecureServerAddress + "/Api/EnsureCompanyHasGeneralExpenseCategoryAttribute?sessionToken={0}&InstallationId={1}&startDateSutc={2}&requestHash={3}";
        public const string EnsureVehicleServicesRequestUrl = SecureServerAddress + "/Api/EnsureCompanyHasVehicleServiceAttribute?sessionToken={0}&InstallationId={1}&startDateSutc={2}&requestHash={3}";

        /// <summary>
        /// How many consecutive tracker heartbeats (one a second) a condition must last before the
        /// tracker cuts the current track.
        /// </summary>
        public static class InternalTrackCut
        {
            public const int HeartBeatsNoGpsDataCount = 120;
            public const int HeartBeatsStopedCount = 180;
            public const int HeartBeatsSpeedingUpCount = 60;
            public const int HeartBeatsSlowingDownCount = 60;
        }
    }
}
