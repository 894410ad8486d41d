/*
 * Shared enums and constants for accounts, billing, expenses, trips, units, languages and stores,
 * along with unit-conversion factors and input limits. Most enums carry alias members that reuse
 * another member's value, so one stored number answers to several names, and a switch case for one
 * name also catches its aliases. An implicit member takes the previous member's value plus one,
 * even when that previous member is an alias, which is why later members are often set explicitly.
 * SharedEnumExtensions turns many of these values into display text and formatted numbers.
 */
using System;

namespace Briveren.Data.General
{
	/// <summary>
	/// These are bit flags packed into one byte: 0x03 means both portal and workforce
	/// administrator, and 0 means neither. At most eight flags fit.
	/// </summary>
	[Flags]
	public enum AccountType : byte
	{
		PortalAdministrator = 0x01,
		
		WorkforceAdministrator = 0x02,
		BriverenAdminAccount = 0x04
	}

    /// <summary>
    /// Aliases such as Tag (3) and Category or ExpenseCategory (4) store the same byte as
    /// MultiInclusive and GeneralExpenseCategory. StringValue to Text continue at 7–9.
    /// </summary>
    public enum AttributeType : byte
    {
        Simple = 0x01,
        MultiExclusive = 0x02,
        MultiInclusive = 0x03,
        GeneralExpenseCategory = 0x04,
        TripPurpose = 0x05,
        VehicleService = 0x06,
        Tag = MultiInclusive,
        Category = GeneralExpenseCategory,
        ExpenseCategory = GeneralExpenseCategory,
        Service = VehicleService,
        StringValue = 0x07,
        Boolean = 0x08,
        Text = 0x09
    }

    public enum AvatarType : byte
    {
        None = 0,
        Gravatarcom = 1
    }

    /// <summary>
    /// GooglePlay has the same value 6 as GoogleInApp, so the two cannot be told apart once stored.
    /// </summary>
    public enum BillingGateway
    {
        Undefined = 0,
        Recurly = 1,
        PayPal = 2,
        Coupon = 3,
        AppleInApp = 4,
        SamsungInApp = 5,
        GoogleInApp = 6,
        GooglePlay = GoogleInApp
        
    }

    /// <summary>
    /// Values 1–4 each have several alias names; for example, Free, FreeAccount and NotPayed all
    /// equal Unpaid (3). Values 5–12 are set explicitly and have no aliases.
    /// </summary>
    public enum BillingStatus
    {
        Undefined = 0,
        TrialPeriod = 1,
        Paid = 2,
        Unpaid = 3,
        TrialPeriodButPaid = 4,
        FreeAccount = Unpaid,
        Free = Unpaid,
        NotPayed = Unpaid,
        PremiumTrial = TrialPeriod,
        Trial = TrialPeriod,
        ActiveTrial = TrialPeriod,
        PremiumPaying = Paid,
        Active = Paid,
        Payed = Paid,
        Subscription = Paid,
        TrialButPaid = TrialPeriodButPaid,
        Expired = 5,
        Disabled = 6,
        User = 7,
        PaidByTrophy = 8,
        PaidViaFreeCouponCode = 9,
        FreeTrial = 10,
        PremiumMonthly = 11,
        PremiumYearly = 12
    }

    /// <summary>
    /// Sets where the currency symbol goes; ToFormatingString turns each value into a composite
    /// format string. Prefix_no_outer_space equals SymbolValue (3), which gives text like $9.99.
    /// </summary>
    public enum CurrencyFormat : byte
    {
        ValueSpaceSymbol = 1,
        ValueSymbol = 2,
        SymbolValue = 3,
        SymbolSpaceValue = 4,
        Prefix_no_outer_space = SymbolValue
    }

    /// <summary>
    /// Implicit values run from None 0 to IgnitionOff 11, and the numbered aliases match them:
    /// InternalDueToTime_3 is TimeAlignment (3) and InternalDueToInstantaneousSpeedTooLow_9 is
    /// Stopping (9). HomeDestination continues at 12.
    /// </summary>
    public enum CutReason : byte
    {
        None = 0,
        StartStopButton,
        ParametersChange,
        TimeAlignment,
        SpeedingUp,
        SlowingDown,
        PositionAcquired,
        PositionLost,
        TrackBreakTooLong,
        Stopping,
        IgnitionOn,
        IgnitionOff,
        Unknown = None,
        Undefined = None,
        StoppedByStopButton = StartStopButton,
        StopTrackingButtonPressed = StartStopButton,
        ExternalDueToFillingTrackGroupMetadata = ParametersChange,
        InternalDueToTime_3 = TimeAlignment,
        InternalDueToInstantaneousSpeedTooHigh_4 = SpeedingUp,
        InternalDueToInstantaneousSpeedTooLow_5 = SlowingDown,
        InternalDueToStartPositionAvailale_6 = PositionAcquired,
        InternalDueToNoUpdatedPosition_7 = PositionLost,
        InternalDueToTime_600Inactivity = TrackBreakTooLong,
        InternalDueToInstantaneousSpeedTooLow_9 = Stopping,
        HomeDestination = 12,
        MilesAndTagsPageFinish = 13
    }

    /// <summary>
    /// Each name gives the group separator first and then the decimal separator, as
    /// ToDecimalNumberString applies them. With DotComma, 1234.5 prints as 1.234,50, and
    /// Separator_Period_decimal_Coma is the same value 4.
    /// </summary>
    public enum DecimalNumberFormat : byte
    {
        NoneComma = 1,

        SpaceComma = 2,

        QuoteComma = 3,

        DotComma = 4,

        NoneDot = 5,

        SpaceDot = 6,

        QuoteDot = 7,

        CommaDot = 8,
        Separator_Period_decimal_Coma = DotComma
    }

    /// <summary>
    /// Implicit numbering: CyradexDistance is 7, so Yards is 8 and NauticalMiles 9; reordering
    /// changes stored values.
    /// </summary>
    public enum DistanceUnit
    {
        None = 0,
        Kilometers,
        Miles,
        Meters,
        Feets,
        Centimeters,
        Inch,
        CyradexDistance,
        Yards,
        NauticalMiles,
        /// <summary>
        /// The singular aliases share values with the plural members, so Kilometer is 1 and
        /// NauticalMile is 9.
        /// </summary>
        Kilometer = Kilometers,
        Mile = Miles,
        Meter = Meters,
        Centimeter = Centimeters,
        NauticalMile = NauticalMiles
    }

    /// <summary>
    /// Undefined 0 also serves as All and None, which GetKey shows as All. Toll is set to 4 because
    /// an implicit member after None would be 1 and clash with FuelUp.
    /// </summary>
    public enum ExpenseType : byte
    {
        Undefined = 0,
        FuelUp,
        Service,
        General,
        Fuel = FuelUp,
        Fueling = FuelUp,
        FillUp = FuelUp,
        VehicleService = Service,
        Other = General,
        Expense = General,
        All = Undefined,
        None = All,
        Toll = 4
    }

    /// <summary>
    /// Counting starts at 1, so Litres is 2 and UkGallons is 3. No member is 0, and GetText shows 0
    /// as unknown.
    /// </summary>
    public enum FuelVolumeUnit : byte
    {
        UsGallons = 1,
        Litres,
        UkGallons,
        Liter = Litres
    }

    /// <summary>
    /// Implicit values are US 1, UK 2, L100KM 3 and KML 4. Default and US_Gallon are aliases for 0
    /// and 1.
    /// </summary>
    public enum FuelingUnit : byte
    {
        Undefined = 0,
        US,
        UK,
        L100KM,
        KML,
        Default = Undefined,
        US_Gallon = US
    }

    /// <summary>
    /// Codes 0–21 are explicit. Default and English_UnitedStates both equal 1, and GetText has no
    /// two-letter code for 16–21, so those give n/a.
    /// </summary>
    public enum LanguageEnum
    {
        Undefined = 0, English = 1, Slovak = 2, German = 3, Portuguese = 4, Czech = 5, Spanish = 6, Russian = 7,
        Danish = 8, Italian = 9, French = 10, Polish = 11, Indonesian = 12, Greek = 13, Norwegian = 14, Swedish = 15,
        Unknown = Undefined,
        English_UnitedStates = English,
        Default = English,
        Arabic = 16,
        Dutch = 17,
        Estonian = 18,
        Finnish = 19,
        Lithuanian = 20,
        Romanian = 21
    }

    /// <summary>
    /// Multiplying a value in the first unit of a To or Per name gives the second unit; for
    /// example, 100 km/h × KmphToMphRatio = 62.14 mph.
    /// </summary>
    public static class MeasurementConstants
    {
        /// <summary>
        /// For example, 10 m/s × 3.6 = 36 km/h.
        /// </summary>
        public const double MpsToKmphRatio = 3.6;

        public const double BriverenSpeedToKmphRatio = 10;

        public const double KmphToMphRatio = 0.621371;

        /// <summary>
        /// This is 1 ÷ 1.852, so 100 km/h × 0.539957 ≈ 54.0 knots.
        /// </summary>
        public const double KmphToKnotRatio = 0.539956803456;

        public const double CyradexDistanceMultiplier = 1000;

        public const double MetersPerKilometer = 1000;

        public const double MetersPerNauticalMile = 1852;

        /// <summary>
        /// Obsolete; its value is close to Liters100KMPerMpgUs (≈ 235.2146), which is derived from
        /// the gallon and mile constants below.
        /// </summary>
        [Obsolete]
        public const double FuelConsumptionConversionRate = 235.2145833;

        public const double KilometersPerMile = 1.609344;

        /// <summary>
        /// Equals KilometersPerMile × MetersPerKilometer. A mile is also 1760 yards and 5280 feet
        /// by the constants that follow.
        /// </summary>
        public const double MetersPerMile = 1609.344;

        /// <summary>
        /// 1760 yd ÷ 1609.344 m gives the same 1.0936 yards per meter.
        /// </summary>
        public const double YardsPerMeter = 1.0936133;

        public const double YardsPerMile = 1760;

        /// <summary>
        /// Agrees with FeetsPerMile ÷ MetersPerMile: 5280 ÷ 1609.344 ≈ 3.2808, so 100 m ≈ 328.08
        /// ft.
        /// </summary>
        public const double FeetsPerMeter = 3.2808399;

        public const double FeetsPerMile = 5280;

        public const double CentimetersPerMeter = 100;

        /// <summary>
        /// One inch is 2.54 cm, so a meter is 100 ÷ 2.54 ≈ 39.37 inches.
        /// </summary>
        public const double InchesPerMeter = 39.3700787;

        /// <summary>
        /// For example, 10 US gallons × 3.785 ≈ 37.85 liters.
        /// </summary>
        public const double LitersPerUsGallons = 3.785411784;

        public const double LitersPerUkGallons = 4.54609188;

        /// <summary>
        /// The product of L/100km and UK mpg is constant, so dividing this ≈ 282.48 by either one
        /// gives the other. For example, 30 UK mpg → 282.48 ÷ 30 ≈ 9.42 L/100km.
        /// </summary>
        public const double Liters100KMPerMpgUk = (100*LitersPerUkGallons)/1.609344;

        /// <summary>
        /// The same reciprocal rule applies with US gallons at ≈ 235.21: 30 US mpg → 7.84 L/100km,
        /// and 10 L/100km → 23.52 US mpg.
        /// </summary>
        public const double Liters100KMPerMpgUs = (100*LitersPerUsGallons)/1.609344;
    }

    /// <summary>
    /// Implicit values are Metric 1, Imperial 2, ImperialYards 3 and NauticalMiles 4. The many
    /// aliases, such as Us, UK and Nautical, add no new values.
    /// </summary>
    public enum MeasurementUnitsEnum
    {
        Metric = 1,
        Imperial,
        ImperialYards,
        NauticalMiles,
        USImperial = Imperial,
        Us = Imperial,
        UnitedStatesCustomary = Imperial,
        AUK = ImperialYards,
        UK = ImperialYards,
        UnitedKingdomCustomary = ImperialYards,
        NauticalMilesYards = NauticalMiles,
        Nautical = NauticalMiles
    }

    public enum OdometerSyncType : byte
    {
        Undefined = 0,
        FuelUp = 1,
        Manual = 2
    }

    /// <summary>
    /// Invisible and Visible are aliases for Private (1) and Public (2). The other members are set
    /// explicitly up to affiliate 7.
    /// </summary>
    public enum Permission : byte
    {
        Irrelevant = 0,
        Private = 1,
        Public = 2,
        Invisible = Private,
        Visible = Public,
        Driver = 3,
        Friends = 4,
        FriendsOfFriends = 5,
        MemberReadOnly = 6,
        affiliate = 7
    }

    public enum ReverseGeocodingProvider : short
    {
        Google = 1,
        Here = 2
    }

    /// <summary>
    /// Values count up from 1 in declaration order, so Google_establishment is 23. Inserting or
    /// reordering members changes the stored short values.
    /// </summary>
    public enum ReverseGeocodingResultComponentAttribute : short
    {
        Google_street_address = 1,
        Google_route,
        Google_intersection,
        Google_political,
        Google_country,
        Google_administrative_area_level_1,
        Google_administrative_area_level_2,
        Google_administrative_area_level_3,
        Google_colloquial_area,
        Google_locality,
        Google_sublocality,
        Google_neighborhood,
        Google_premise,
        Google_subpremise,
        Google_postal_code,
        Google_natural_feature,
        Google_airport,
        Google_park,
        Google_street_number,
        Google_post_box,
        Google_floor,
        Google_room,
        Google_establishment
    }

    /// <summary>
    /// Explicit values 0–4, in order from Anonymous to BriverenAdmin.
    /// </summary>
    public enum RoleType
    {
        Anonymous = 0,
        User = 1,
        Manager = 2,
        Admin = 3,
        BriverenAdmin = 4
    }

    /// <summary>
    /// Default and Home are both Index (1), and the other aliases fold onto 2–4. MyAccount,
    /// Settings and Preferences take 5–7.
    /// </summary>
    public enum SeamlessNavigationOptions
    {
        Index = 1,
        Vehicles = 2,
        Tags = 3,
        Billing = 4,
        Default = Index,
        Home = Index,
        ManageObjects = Vehicles,
        SupportVehicles = Vehicles,
        ManageTags = Tags,
        ManageSubscription = Billing,
        MyAccount = 5,
        Settings = 6,
        Preferences = 7
    }

	/// <summary>
	/// Input limits for trip names and odometer readings. The fixed-text error messages are marked
	/// obsolete in favor of localized ones.
	/// </summary>
	public static class SharedConstants
	{
		/// <summary>
		/// MaxTripNameLengthErrorMessage repeats the number 30 as literal text, so changing this
		/// value leaves that message out of step.
		/// </summary>
		public const int MaxTripNameLength = 30;
        [Obsolete("Use i18n rather")]
        public const string MaxTripNameLengthErrorMessage = "Maximum length for trip name is 30 characters.";

        /// <summary>
        /// 8 digits total, max 1 decimal
        /// </summary>
        public const string OdometerFormatRegularExpression = "^[0-9]{1,7}([.,][0-9])?$";
        /// <summary>
        /// The expression above accepts 1–7 digits, optionally followed by a dot or comma and
        /// exactly one digit. So 1234567,8 and 42 match, while 12.34, 12. and 12345678 do not.
        /// </summary>
        [Obsolete("Use i18n.Vehicles_EditOdometerFormatError rather")]
        public const string OdometerFormatErrorMessage = "MAX: 7 digits + 1 decimal";

        public const string SeamlessLoginClientPrivateKey = "YOUR_SEAMLESS_LOGIN_CLIENT_PRIVATE_KEY";
        public const string InAppPrivateKey = "YOUR_IN_APP_PRIVATE_KEY";
        public const string ApiGeneralPrivateKey = "YOUR_API_GENERAL_PRIVATE_KEY";

        public const string AppleInApp1YearNonRenewProductId = "YOUR_APPLE_IN_APP_1YEAR_NONRENEW_PRODUCT_ID";

        public const string SamsungInAppGroupId = "YOUR_SAMSUNG_IN_APP_GROUP_ID";
        public const string SamsungInApp1YearNonRenewProductId = "YOUR_SAMSUNG_IN_APP_1YEAR_NONRENEW_PRODUCT_ID";
        public const string SamsungInApp1MonthNonRenewProductId = "YOUR_SAMSUNG_IN_APP_1MONTH_NONRENEW_PRODUCT_ID";

        public const string GoogleInApp1YearNonRenewProductId = "YOUR_GOOGLE_IN_APP_1YEAR_NONRENEW_PRODUCT_ID";
        public const string GoogleInApp1MonthNonRenewProductId = "YOUR_GOOGLE_IN_APP_1MONTH_NONRENEW_PRODUCT_ID";
    }

    /// <summary>
    /// Implicit values run 1–4. BriverenSpeed (3) has no label in GetText and shows as n/a.
    /// </summary>
    public enum SpeedUnit
    {
        KilometersPerHour = 1,
        MilesPerHour,
        BriverenSpeed,
        Knots
    }

    /// <summary>
    /// Manual and UserInitiated are 0, UserNavigatingToNewTrip is 1, and MovementDetection and
    /// ChargerDisconnected share 3 with Charger. Unknown and GroundTransportation are set to 5 and
    /// 6.
    /// </summary>
    public enum StartStopReason : byte
    {
        InAppButton = 0,
        AndroidShortcut = 1,
        Bluetooth = 2,
        Charger = 3,
        VehicleIgnition = 4,
        Manual = InAppButton,
        UserInitiated = InAppButton,
        UserNavigatingToNewTrip = AndroidShortcut,
        MovementDetection = Charger,
        ChargerDisconnected = Charger,
        Unknown = 5,
        GroundTransportation = 6
    }

    public enum Store : byte
    {
        // nothing selected in the channelinfo dropdown
        Undefined = 0,
        Android = 1,
        Google = 2,
        Samsung = 3,
        Amazon = 4,
        BlackBerry = 5,

        /// <summary>
        /// Web channels use 101–103, apart from the small store numbers.
        /// </summary>
        WebDesktop = 101,
        WebMobile = 102,
        WebTablet = 103,
        GooglePlay = Google,
        GooglePlayStore = Google,
        SamsungApps = Samsung,
        SamsungAppStore = Samsung,
        /// <summary>
        /// Set explicitly because an implicit member here would follow SamsungAppStore (3) as 4 and
        /// clash with Amazon.
        /// </summary>
        AmazonDE = 6,
        SyvenexTachographDriver = 7
    }
    
    /// <summary>
    /// Codes 0–11 are explicit, and Undefined 0 and None 1 are separate values.
    /// </summary>
    public enum SubscriptionPlan
    {
        // nothing selected in the channelinfo dropdown
        Undefined = 0,
        None = 1,
        ProMonthly = 2,
        ProAnnual = 3,
        BusinessMonthly = 4,
        BusinessAnnual = 5,
        EnterpriseMonthly = 6,
        EnterpriseAnnual = 7,
        ProRegular = 8,
        ProFoundingMember = 9,
        BusinessRegular = 10,
        BusinessFoundingMember = 11
    }

    /// <summary>
    /// The aliases fold onto 1, 2 or 4, and Gpx to Web are set to 6–11. GetText and
    /// GetPlatformDescriptionText only have cases for values 1–5.
    /// </summary>
    public enum TrackOrigin : byte
    {
        Unknown = 0,
        MobileAppGpsTracking = 1,
        MobileAppManuallyAdded = 2,
        WebManuallyAdded = 3,
        MobileAppNonGpsTracking = 4,
        VezmaKeyTracking = 5,
        GPS = MobileAppGpsTracking,
        NormalTripBook = MobileAppGpsTracking,
        TrackerGpsLive = MobileAppGpsTracking,
        VehicleTracking = MobileAppGpsTracking,
        GpsDevice = MobileAppGpsTracking,
        GUI = MobileAppNonGpsTracking,
        AutoMeasured = MobileAppNonGpsTracking,
        MobileAppNonGpsMeasured = MobileAppNonGpsTracking,
        Planned = MobileAppNonGpsTracking,
        ManualTrack = MobileAppNonGpsTracking,
        ManualMeasured = MobileAppManuallyAdded,
        MigratedFromOlderVersion = MobileAppManuallyAdded,
        Gpx = 6,
        FromGps = 7,
        Android = 8,
        IOs = 9,
        iOS = IOs,
        BlackBerry = 10,
        Web = 11
    }

    /// <summary>
    /// Codes 0–35 are explicit, and the alias block maps onto them. ExpenseCostUpdated,
    /// ExpenseTotalCostBm, ExpenseUnitCount and ExpensePricePerUnit all equal 30.
    /// </summary>
    public enum TripBookChangeType
    {
        EmptyChange = 0,
        TrackGroupNameChange = 1,
        TrackGroupMovedToTrash = 2,

        TrackGroupAttributesUpdated = 3,

        TrackGroupPermissionChanged = 4,

        TrackGroupCustomAddressFromChanged = 5,

        TrackGroupCustomAddressToChanged = 6,

        TrackGroupOdometerStartAdjustment = 7,
        TrackGroupOdometerEndAdjustment = 8,

        TrackStartGeocodingUpdate = 9,
        TrackEndGeocodingUpdate = 10,
        NewTrackGroupAdded = 11,
        NewTrackAdded = 12,
        TrackClosed = 13,
        TrackGroupClosed = 14,

        TrackGroupSharingChanged = 15,

        TrackGroupDistanceAdjustment = 16,

        NewTrackGroupManuallyAddedOnMobileDevice = 17,
        SetNonGpsTrackGroupStartPosition = 18,
        SetNonGpsTrackGroupEndPosition = 19,
        NonGpsTrackGroupGeocodingStartUpdate = 20,
        NonGpsTrackGroupGeocodingEndUpdate = 21,

        NewExpenseAdded = 22,
        ExpenseAttributesChange = 23,
        ExpenseSpentByAccountChange = 24,
        ExpenseSpentOnUpdated = 25,
        ExpenseAssetChange = 26,
        ExpenseOdometerUpdated = 27,
        ExpenseIsPartialFillUpUpdated = 28,
        ExpenseMissedPreviousFillUpUpdated = 29,
        ExpenseTotalCostUpdated = 30,
        ExpenseUnitCountUpdated = 31,
        ExpenseCostPerUnitDmUpdated = 32,
        ExpenseNoteUpdated = 33,
        ExpenseIsInTrashUpdated = 34,

        PrecalculatedConsumptionColumnsUpdated = 35,
        TrackGroupChangedName = TrackGroupNameChange,
        TrackGroupIsInTrash = TrackGroupMovedToTrash,
        TrackGroupAttributes = TrackGroupAttributesUpdated,
        TrackGroupPermission = TrackGroupPermissionChanged,
        TrackGroupCustomAddressFrom = TrackGroupCustomAddressFromChanged,
        TrackGroupCustomAddressTo = TrackGroupCustomAddressToChanged,
        OdometerStartAdjust = TrackGroupOdometerStartAdjustment,
        OdometerEndAdjust = TrackGroupOdometerEndAdjustment,
        TrackStartGeocodingChanged = TrackStartGeocodingUpdate,
        TrackEndGeocodingChanged = TrackEndGeocodingUpdate,
        DistanceAdjust = TrackGroupDistanceAdjustment,
        TripGroupAdded = NewTrackGroupManuallyAddedOnMobileDevice,
        SetNonTrackGroupStartPosition = SetNonGpsTrackGroupStartPosition,
        StartPositionChanged = SetNonGpsTrackGroupStartPosition,
        SetNonTrackGroupEndPosition = SetNonGpsTrackGroupEndPosition,
        EndPositionChanged = SetNonGpsTrackGroupEndPosition,
        SetNonTrackGroupStartGeocoding = NonGpsTrackGroupGeocodingStartUpdate,
        StartGeocodingChanged = NonGpsTrackGroupGeocodingStartUpdate,
        SetNonTrackGroupEndGeocoding = NonGpsTrackGroupGeocodingEndUpdate,
        EndGeocodingChanged = NonGpsTrackGroupGeocodingEndUpdate,
        ExpenseAdded = NewExpenseAdded,
        SetNewExpenseAdded = NewExpenseAdded,
        ExpenseAttributes = ExpenseAttributesChange,
        ExpenseAttributesUpdated = ExpenseAttributesChange,
        ExpenseTimeSpent = ExpenseSpentOnUpdated,
        ExpenseMoveAssetId = ExpenseAssetChange,
        ExpenseAssetUpdated = ExpenseAssetChange,
        ExpenseOdometer = ExpenseOdometerUpdated,
        ExpenseIsPartialFillUp = ExpenseIsPartialFillUpUpdated,
        ExpenseMissedPreviousFillUp = ExpenseMissedPreviousFillUpUpdated,
        ExpenseCostUpdated = ExpenseTotalCostUpdated,
        ExpenseTotalCostBm = ExpenseTotalCostUpdated,
        ExpenseUnitCount = ExpenseTotalCostUpdated,
        ExpensePricePerUnit = ExpenseTotalCostUpdated,
        ExpenseNote = ExpenseNoteUpdated,
        ExpenseMovedToTrash = ExpenseIsInTrashUpdated
    }

    /// <summary>
    /// Every alias equals KilometerLike (1). MeterLike 2 and CentimeterLike 3 have no aliases.
    /// </summary>
    public enum UnitLevel
    {
        KilometerLike = 1,
        MeterLike,
        CentimeterLike,
        Large = KilometerLike,
        Basic = KilometerLike,
        Distance = KilometerLike,
        Whole = KilometerLike,
        Short = KilometerLike,
        ShortUnit = KilometerLike,
        Os = KilometerLike,
        // The odometer's ("meter's") unit: the expense CSV writes odometers in km or miles.
        Meter = KilometerLike
    }
}
