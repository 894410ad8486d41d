// Stand-in for Android.Content.PM (Mono.Android): the package manager and the manifest enums
// used by the app's component attributes.
using System;

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureLocationGps = "android.hardware.location.gps";
        public const string FeatureBluetooth = "android.hardware.bluetooth";

        internal static readonly PackageManager Instance = new PackageManager();

        /// <summary>
        /// The device has GPS and Bluetooth.
        /// </summary>
        public bool HasSystemFeature(string name)
        {
            // Every other feature gives false here. Android answers from the device's actual
            // feature list.
            return name == FeatureLocationGps || name == FeatureBluetooth;
        }
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5
    }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1,
        Mnc = 2,
        Locale = 4,
        Touchscreen = 8,
        Keyboard = 16,
        KeyboardHidden = 32,
        Navigation = 64,
        Orientation = 128,
        ScreenLayout = 256,
        UiMode = 512,
        ScreenSize = 1024,
        SmallestScreenSize = 2048,
        Layout = 8192,
        FontScale = 1073741824
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }
}
