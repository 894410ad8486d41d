/*
 * Holds shared names and numbers: intent extra keys, notification ids, preference keys and the
 * integer commands sent to the tracking service.
 */
namespace Briveren.Client.Droid
{
    public static class DroidConstants
    {
        /// <summary>
        /// Extra key under which the Service...Command codes are sent.
        /// </summary>
        public static readonly string TrackerCommandExtraName = "TrackerCommand";

        /// <summary>
        /// Notification ids are numbered apart from the command codes, so TrackingOnNotification
        /// sharing the value 10 with ServicePowerDisconnectedCommand does not clash.
        /// </summary>
        public const int TrackingOnNotification = 10;
        public const int TrackingOffNotification = 11;

        /// <summary>
        /// Command codes placed in the TrackerCommand extra; the Bluetooth receivers send 7 and 8.
        /// </summary>
        public const int ServiceApplicationStartCommand = 1;
        public const int ServiceStartTrackingCommand = 2;
        public const int ServiceStopTrackingCommand = 3;
        public const int ServiceDoManualSyncCommand = 4;
        public const int ServiceHandleSignedOnCommand = 5;
        public const int ServiceHandleSignedOutCommand = 6;
        public const int ServiceBluetoothConnectedCommand = 7;
        public const int ServiceBluetoothDisconnectedCommand = 8;
        public const int ServicePowerConnectedCommand = 9;
        public const int ServicePowerDisconnectedCommand = 10;

        public const string BluetoothAddressExtraName = "btaddr";
        public const string BluetoothNameExtraName = "btname";

        public const string StartStopReasonExtraName = "StartStopReason";
        public const string StartStopReasonInfoExtraName = "StartStopReasonInfo";

        public const string AnalyticsTrackingId = "UA-XXXXXXXX-X";

        public const string TrackGroupId = "TrackGroupId";

        public const string IsFullscreenMode = "IsFullscreenMode";

        /// <summary>
        /// BluetoothPreferencesKey is a prefix completed by a device address. This key and the
        /// auto-start keys are read from the per-account preference file.
        /// </summary>
        public const string BluetoothPreferencesKey = "Bluetooth";
        public const string IsAutoStartEnabledPreferencesKey = "IsAutoStartEnabled";
        public const string IsChargerAutoStartEnabledPreferencesKey = "IsChargerAutoStartEnabled";
        /// <summary>
        /// Read from the default preferences; its int value names the per-account preference file.
        /// </summary>
        public const string AccoundIdPreferencesKey = "AccountId";
        
        public const string StartParameterTypeIdKey = "StartParameterTypeId";
        public const string StartParameterVehicleIdKey = "StartParameterVehicleId";
    }
}
