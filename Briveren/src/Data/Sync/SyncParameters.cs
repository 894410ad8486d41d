/*
 * Defines the kinds of sync parameter and integer identifiers for sync versions, update timestamps
 * and billing state. The identifiers start at 1000 and 2000.
 */
namespace Briveren.Data.Sync
{
    public enum SyncParameterType
    {
        /// <summary>
        /// Numbering starts at 1, so default(SyncParameterType), which is 0, matches no member.
        /// </summary>
        MyHighest = 1,
        LastReceivedFromPeer = 2,
        Peer = 3,
    }

    public enum SyncParametersIdentifiers
    {
        /// <summary>
        /// Every identifier has an explicit value. CompanySettingsChanged, at the end, equals
        /// CurrencySettingsUpdatedOnSutc (1008), so both names refer to the same key.
        /// </summary>
        PlacesVersion = 1000
       ,AttributesVersion = 1001
       ,AssetsVersion = 1002
       ,AccountsVersion = 1003
       ,LastTrackId = 1004
       ,LastTrackClosed = 1005
       ,LastPointRecordedOnSutc = 1006
       ,LastTripBookChangeVersion = 1007
       ,CurrencySettingsUpdatedOnSutc = 1008
       ,PurposeVisibilityMappingUpdatedOnSutc = 1009
       ,CompanyDefaultVehicleServiceIntervalUpdatedOnSutc = 1010
       ,VehicleServiceScheduleAndIntervalOverrideUpdatedOnSutc = 1011

       ,BillingStatus = 2000
       ,TrialEndsOnSutc = 2001
       ,SubscriptionPlan = 2002

       ,CompanySettingsChanged = CurrencySettingsUpdatedOnSutc
    }
}
