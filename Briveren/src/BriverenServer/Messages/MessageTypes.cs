/*
 * Defines the 16-bit codes that name each message kind, plus the one-byte reasons a login can be
 * refused. Codes are grouped by theme in blocks of hundreds or thousands: session, tracks, assets,
 * accounts, attributes, places, trip book changes, company settings, request and response pairs,
 * and sync payloads. The enum uses explicit values throughout, so where a member is declared has
 * no effect on the number it carries. A new member must take a free number inside its block,
 * because a reused number silently becomes an alias of an existing member.
 */
namespace Briveren.BriverenServer.Messages
{
    /// <summary>
    /// The ushort base limits every code to 0–65535, so a value outside that range, including any
    /// request code plus 32768, stops the enum from compiling.
    /// </summary>
    public enum MessageType : ushort
    {
        /// <summary>
        /// Zero is also the default of an unset MessageType field, so an uninitialized message
        /// reads as None.
        /// </summary>
        None = 0,
        Login = 1,
        Reconnect = 2,
        TrackStart = 100,
        TrackEnd = 101,
        TrackingStatusWithPosition = 102,
        TrackingStatusWithoutPosition = 103,
        TrackUnknownToClient = 104,
        TrackStartGeocodingUpdate = 105,
        TrackEndGeocodingUpdate = 106,
        TrackGroupOdometerStartAdjustment = 107,
        TrackGroupOdometerEndAdjustment = 108,

        AssetComplexSynchronisation = 200,
        AssetOdometerSynchronisation = 201,
        AssetMetadataSynchronisation = 202,
        AssetSynchronisationDone = 203,
        ClientOdometerSynchronisation = 204,

        AccountSynchronisation = 300,
        AccountsSynchronisationDone = 301,

        AttributeSynchronisation = 400,
        AttributeValue = 401,
        AttributeRequest = 402,
        AttributeUnknownToServer = 403,
        AttributesSynchronisationDone = 404,
        PurposeVisibilityMappingSynchronisation = 405,
        CompanyDefaultVehicleServiceIntervalSynchronisation = 406,
        VehicleServiceScheduleAndIntervalOverrideSynchronisation = 407,
        
        PlaceSynchronisation = 500,
        PlacesSynchronisationDone = 501,

        TripBookSyncEmptyChange = 600,
        TripBookSyncTrackGroupNameChange = 601,
        TripBookSyncTrackGroupMovedToTrash = 602,
        TripBookSyncTrackGroupAttributesUpdated = 603,
        TripBookSyncTrackGroupPermissionChanged = 604,
        TripBookSyncTrackGroupCustomAddressFromChanged = 605,
        TripBookSyncTrackGroupCustomAddressToChanged = 606,
        TripBookSyncTrackGroupOdometerStartAdjustment = 607,
        TripBookSyncTrackGroupOdometerEndAdjustment = 608,
        TripBookSyncTrackStartGeocodingUpdate = 609,
        TripBookSyncTrackEndGeocodingUpdate = 610,
        TripBookSyncNewTrackGroupAdded = 611,
        TripBookSyncNewTrackAdded = 612,
        TripBookSyncTrackClosed = 613,
        TripBookSyncTrackGroupClosed = 614,
        TripBookSyncTrackingStatusSyncWithPosition = 615,
        TripBookSyncTrackingStatusSyncWithoutPosition = 616,
        TripBookSyncNewTrackAddedShort = 617,
        TripBookSyncTrackStartGeocodingUpdateFromClient = 618,
        TripBookSyncTrackEndGeocodingUpdateFromClient = 619,
        TripBookSyncTrackGroupSharingChange = 620,
        TripBookSyncTrackGroupDistanceAdjustmentChange = 621,
        TripBookSyncNewManualTrackGroup = 622,
        TripBookSyncSetNonGpsTrackGroupStartPosition = 623,
        TripBookSyncSetNonGpsTrackGroupStartGeocoding = 624,
        TripBookSyncSetNonGpsTrackGroupEndPosition = 625,
        TripBookSyncSetNonGpsTrackGroupEndGeocoding = 626,
        TripBookSyncNewExpenseAdded = 627,
        TripBookExpenseAssetUpdated = 628,
        TripBookExpenseOdometerUpdated = 629,
        TripBookExpenseIsPartialFillUpUpdated = 630,
        TripBookExpenseMissedPreviousFillUpUpdated = 631,
        TripBookExpenseCostUpdated = 632,
        TripBookExpenseSpentOnUpdated = 633,
        TripBookExpenseNoteUpdated = 634,
        TripBookExpenseIsInTrashUpdated = 635,
        TripBookSyncExpenseAttributesUpdated = 636,
        TripBookSyncExpenseSpentByUpdated = 637,
        TripBookSyncPrecalculatedConsumptionColumnsUpdated = 638,

        CompanySettingsUpdated = 800,

        /// <summary>
        /// This member is declared ahead of the 2000s but still sorts after them, because
        /// Enum.GetValues orders members by value, not by where they are declared.
        /// </summary>
        BriverenGeneric = 10000,

        MyTrackGroupsFromNow = 2000,
        /// <summary>
        /// Each Responded code is its request code plus 32768, which sets bit 15 of the ushort. For
        /// example, 2000 becomes 34768, and clearing that bit gives back 2000. Request codes all
        /// stay below 32768, so they never collide with a response code.
        /// </summary>
        MyTrackGroupsFromNowResponded = 2000 + 32768,
        MyTrackGroups = 2001,
        MyTrackGroupsResponded = 2001 + 32768,
        TrackGroupSharingChange = 2002,
        TrackGroupSharingChangeResponded = 2002 + 32768,
        AllMyExpenses = 2003,
        AllMyExpensesResponded = 2003 + 32768,
        UpdateMeWithConsumptionForExpense = 2004,
        UpdateMeWithConsumptionForExpenseResponded = 2004 + 32768,
        UpdateMyVehicleServiceSchedule = 2005,
        UpdateMyVehicleServiceScheduleResponded = 2005 + 32768,
        
        TrackGroupInfoSync = 3000,
        TrackSync = 3001,
        TrackingStatusSyncWithPosition = 3002,
        TrackingStatusSyncWithoutPosition = 3004, //3003 not used
        TrackGroupSharingInfo = 3005,
        ExpenseSync = 3006,
        TripBookEmpty = 3007,
        ExpenseConsumptionUpdate = 3008,
        VehicleServiceScheduleUpdate = 3009,
    }

    /// <summary>
    /// The byte base keeps each reason in one byte. Because LoginAuthorizationFailed is zero, a
    /// reason that was never assigned reads as an authorization failure, not as "no reason".
    /// </summary>
    public enum LoginFailedReason : byte
    {
        LoginAuthorizationFailed = 0,
        NoLicense = 1,
        LicenseExpired = 2,
        WrongDeviceId = 3,
        UnassignmentPending = 4,
    }
}
