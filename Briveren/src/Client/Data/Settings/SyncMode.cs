/*
 * Client sync modes stored as a byte: Auto 0 to Manual 3, with aliases reusing those and
 * TrackingData set to 4.
 */
namespace Briveren.Client.Data.Settings
{
    public enum SyncMode:byte
    {
        Auto,
        PermanentConnection,
        EcoMode,
        Manual,
        Automatic = Auto,
        AlwaysOn = PermanentConnection,
        OnDemand = Manual,
        TrackingData = 4
    }
}
