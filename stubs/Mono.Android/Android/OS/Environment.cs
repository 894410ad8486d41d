// Stand-in for Android.OS.Environment (Mono.Android): the external storage, a folder "sdcard"
// under the device's data folder, always mounted.
namespace Android.OS
{
    public class Environment : Java.Lang.Object
    {
        public const string MediaMounted = "mounted";

        public static Java.IO.File ExternalStorageDirectory
        {
            get { return Android.App.ActivityThread.AppFolder("sdcard"); }
        }

        public static string ExternalStorageState
        {
            get { return MediaMounted; }
        }
    }
}
