// Stand-in for Android.Content.Context and ContextWrapper (Mono.Android): the app's access to its
// resources, files, preferences, services and to starting other components.
using System;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
        WorldReadable = 1,
        WorldWriteable = 2,
        Append = 32768,
        MultiProcess = 4
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string WifiService = "wifi";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";

        protected Context()
        {
        }

        protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public virtual Context ApplicationContext { get { return ActivityThread.Application; } }

        public virtual Resources Resources { get { return Resources.System; } }

        public virtual AssetManager Assets { get { return AssetManager.Instance; } }

        public virtual PackageManager PackageManager { get { return PackageManager.Instance; } }

        public virtual string PackageName { get { return ActivityThread.PackageName; } }

        public virtual ContentResolver ContentResolver { get { return ContentResolver.Instance; } }

        public virtual Looper MainLooper { get { return Looper.MainLooper; } }

        public virtual Java.IO.File FilesDir { get { return ActivityThread.AppFolder("files"); } }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public string GetString(int resId, params Java.Lang.Object[] formatArgs)
        {
            return Resources.GetString(resId, formatArgs);
        }

        public virtual object GetSystemService(string name)
        {
            return ActivityThread.GetSystemService(this, name);
        }

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return SharedPreferences.Get(name);
        }

        public virtual void StartActivity(Intent intent)
        {
            ActivityThread.StartActivity(this, intent, -1);
        }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }

        public virtual ComponentName StartService(Intent service)
        {
            ActivityThread.StartService(service);
            // Unlike Android, which gives null when no matching service exists, this always
            // returns a name. The class part is empty when the intent names no component.
            return new ComponentName(PackageName, service.Component == null ? string.Empty : service.Component.FullName);
        }

        public virtual bool StopService(Intent service)
        {
            return ActivityThread.StopService(service.Component);
        }

        public virtual void SendBroadcast(Intent intent)
        {
            ActivityThread.SendBroadcast(intent);
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            return ActivityThread.RegisterReceiver(receiver, filter);
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            ActivityThread.UnregisterReceiver(receiver);
        }

        /// <summary>
        /// Always false here, and the connection is never called. Android binds the service and
        /// reports it through OnServiceConnected.
        /// </summary>
        public virtual bool BindService(Intent service, IServiceConnection connection, Bind flags)
        {
            return false;
        }
    }

    /// <summary>
    /// A context that forwards to the application (the only base context on this device).
    /// </summary>
    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        public ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        /// <summary>
        /// The base context is dropped, unlike Android, where a wrapper forwards every call to it.
        /// Here the inherited Context members go to the shared application state.
        /// </summary>
        public ContextWrapper(Context baseContext)
        {
        }
    }

    /// <summary>
    /// A component name: package and class.
    /// </summary>
    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public ComponentName(Context context, Type type)
            : this(context.PackageName, type.FullName)
        {
        }

        public string PackageName { get; private set; }

        public string ClassName { get; private set; }
    }

    [Flags]
    public enum Bind
    {
        AutoCreate = 1
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();
    }
}
