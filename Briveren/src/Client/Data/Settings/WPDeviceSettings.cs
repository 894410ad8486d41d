/*
 * Device options for running under the lock screen and for closing a trip on exit. By default the
 * app runs under the lock screen and does not close a trip automatically on exit.
 */
namespace Briveren.Client.Data.Settings
{
    public class WPDeviceSettings
    {
        public bool RunUnderLockScreen { get; set; }

        public bool AutomaticallyCloseTripOnExit { get; set; }

        public static WPDeviceSettings GetDefaultSettings()
        {
            return new WPDeviceSettings()
                       {
                           RunUnderLockScreen = true,
                           AutomaticallyCloseTripOnExit = false,
                       };
        }
    }
}
