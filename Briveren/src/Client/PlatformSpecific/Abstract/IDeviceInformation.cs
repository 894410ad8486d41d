/*
 * Exposes platform device state: whether the device is on power, on Wi-Fi or has a network, signal
 * strength and battery level as bytes, and an environment folder path.
 */
namespace Briveren.Client.PlatformSpecific.Abstract
{
    public interface IDeviceInformation
    {
        bool IsOnPower { get; }
        bool IsOnWifi { get; }
        bool IsNetworkAvailable { get; }
        byte GSMStrength { get; }
        byte BatteryLevel { get; }
        string EnvironmentFolder { get; }
    }
}
