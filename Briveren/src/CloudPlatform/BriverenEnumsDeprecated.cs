/*
 * Platform-level enums for client connection modes, payment gateways, client platforms and list
 * sort orders, numbered explicitly or by implicit counting.
 */
namespace Briveren.CloudPlatform
{
    /// <summary>
    /// Values run from NotConnected 0 to OnlyManualSync 3 plus TrackingDataOnly 4. Here OnDemand is
    /// 2, while SyncMode.OnDemand is 3.
    /// </summary>
    public enum ClientConnectionMode : byte
    {
        NotConnected = 0,
        PermanentConnection,
        ShortLivedConnections,
        OnlyManualSync,
        None = NotConnected,
        AlwaysOn = PermanentConnection,
        OnDemand = ShortLivedConnections,
        TrackingDataOnly = 4
    }

    public enum PaymentGateway
    {
        Google = 1,
        PayPal = 2,
        Recurly = 3
    }

    /// <summary>
    /// Numbering is implicit from Unknown 0, so Android is 5, IOS 11 and VezmaKey 13. Inserting a
    /// member shifts every later stored value.
    /// </summary>
    public enum PlatformInfo : byte
    {
        Unknown = 0,
        Win32,
        WinCE,
        PocketPC,
        Linux,
        Android,
        Symbian,
        MacOS,
        Bada,
        WinPhone,
        WinPhone8,
        IOS,
        Web,
        VezmaKey
    }

    public enum SortBy
    {
        DateNewToOld = 1,
        DateOldToNew = 2,
        DistanceHighToLow = 3,
        DistaneLowToHigh = 4,
        DurationHighToLow = 5,
        DurationLowToHigh = 6,
        ExpenseHighToLow = 7,
        ExpenseLowToHigh = 8
    }
}
