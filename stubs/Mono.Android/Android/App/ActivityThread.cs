// The device side of the Android stand-in (Android's own ActivityThread plays this part on a
// phone): it creates the app's Application, runs activities, services and broadcast receivers in
// Android's lifecycle order, resolves intents through the app's [Activity], [Service],
// [BroadcastReceiver] and [IntentFilter] attributes, and records what leaves the app (intents no
// app activity handles, toasts, notifications) for the device host. Everything it does runs on the
// main looper, which the host pumps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public static class ActivityThread
    {
        private static readonly List<Activity> activities = new List<Activity>();
        private static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        private static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> registeredReceivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        private static readonly List<Dialog> dialogs = new List<Dialog>();
        private static readonly Dictionary<string, object> systemServices = new Dictionary<string, object>();
        private static int startId;
        private static int pendingActivityStarts;

        /// <summary>
        /// Intents that no activity, service or receiver of the app handles (a browser, mail or
        /// share request), as text, since the host last took them.
        /// </summary>
        public static readonly List<string> OutsideIntents = new List<string>();

        /// <summary>
        /// The result an activity started from outside the app (by the host, as the launcher
        /// does) finished with, as text, since the host last took them.
        /// </summary>
        public static readonly List<string> OutsideResults = new List<string>();

        /// <summary>
        /// The last result intent an activity started from outside the app finished with.
        /// </summary>
        public static Intent LastOutsideResult { get; private set; }

        /// <summary>
        /// The activities that came on screen (were resumed), by class name, since the host last
        /// took them.
        /// </summary>
        public static readonly List<string> ScreensShown = new List<string>();

        /// <summary>
        /// Unhandled exceptions, as text, since the host last took them.
        /// </summary>
        public static readonly List<string> Crashes = new List<string>();

        /// <summary>
        /// Services that were created or destroyed, as "NAME started" / "NAME stopped", since the
        /// host last took them.
        /// </summary>
        public static readonly List<string> ServiceChanges = new List<string>();

        private static void ServiceChanged(Type type, string change)
        {
            lock (ServiceChanges)
            {
                ServiceChanges.Add(type.Name + " " + change);
            }
        }

        public static Assembly AppAssembly { get; private set; }

        public static Application Application { get; private set; }

        public static string DataFolder { get; private set; }

        public static string PackageName { get; private set; }

        public static string ResourcesFolder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static string AssetsFolder { get { return Path.Combine(AppContext.BaseDirectory, "Assets"); } }

        #region Device state

        /// <summary>
        /// Whether the location setting has GPS on.
        /// </summary>
        public static bool GpsEnabled { get; set; } = true;

        /// <summary>
        /// Whether the device is plugged into power.
        /// </summary>
        public static bool PowerConnected { get; set; }

        #endregion

        /// <summary>
        /// Starts the app as a launcher tap does: the Application's OnCreate, then the main
        /// launcher activity. The calling thread becomes the UI thread.
        /// </summary>
        public static void Launch(Assembly appAssembly, string dataFolder)
        {
            Looper.PrepareMainLooper();
            AppAssembly = appAssembly;
            DataFolder = Path.GetFullPath(dataFolder);
            PackageName = appAssembly.GetName().Name.ToLowerInvariant();
            Directory.CreateDirectory(DataFolder);

            var applicationType = appAssembly.GetTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null)
                ?? typeof(Application);
            Run(() =>
            {
                Application = (Application)Create(applicationType);
                Application.OnCreate();
            });

            var launcher = appAssembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>() != null && t.GetCustomAttribute<ActivityAttribute>().MainLauncher);
            var intent = new Intent(Intent.ActionMain) { Component = launcher };
            intent.AddCategory(Intent.CategoryLauncher);
            StartActivity(Application, intent, -1);
        }

        /// <summary>
        /// Runs app code, handing an exception that escapes it to the app's unhandled-exception
        /// handlers.
        /// </summary>
        public static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Android.Runtime.AndroidEnvironment.RaiseUnhandledException(e);
                lock (Crashes)
                {
                    Crashes.Add(e.GetType().Name + ": " + e.Message);
                }
            }
        }

        private static void Post(Action action)
        {
            new Handler(Looper.MainLooper).Post(action);
        }

        internal static Java.IO.File AppFolder(string name)
        {
            var folder = Path.Combine(DataFolder, name);
            Directory.CreateDirectory(folder);
            return new Java.IO.File(folder);
        }

        /// <summary>
        /// A type of the app (or of the platform) by its full name.
        /// </summary>
        public static Type FindType(string fullName)
        {
            return (AppAssembly == null ? null : AppAssembly.GetType(fullName)) ?? typeof(ActivityThread).Assembly.GetType(fullName);
        }

        private static object Create(Type type)
        {
            var handleConstructor = type.GetConstructor(new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) });
            if (type.GetConstructor(Type.EmptyTypes) == null && handleConstructor != null)
            {
                return handleConstructor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer });
            }
            return Activator.CreateInstance(type, true);
        }

        internal static object GetSystemService(Context context, string name)
        {
            if (name == Context.LayoutInflaterService)
            {
                return new LayoutInflater(context);
            }
            lock (systemServices)
            {
                object service;
                if (!systemServices.TryGetValue(name, out service))
                {
                    service = CreateSystemService(name);
                    systemServices[name] = service;
                }
                return service;
            }
        }

        private static object CreateSystemService(string name)
        {
            switch (name)
            {
                case Context.NotificationService: return new NotificationManager();
                case Context.LocationService: return new Android.Locations.LocationManager();
                case Context.PowerService: return new PowerManager();
                case Context.InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case Context.WifiService: return new Android.Net.Wifi.WifiManager();
                case Context.ConnectivityService: return new Android.Net.ConnectivityManager();
                default: return null;
            }
        }

        #region Activities

        /// <summary>
        /// The activity on screen, or null when the app shows none.
        /// </summary>
        public static Activity Foreground
        {
            get { return activities.LastOrDefault(a => !a.IsFinishing && a.LifecycleState != Activity.State.Destroyed); }
        }

        /// <summary>
        /// The activities from the bottom of the back stack to the top.
        /// </summary>
        public static IList<Activity> Activities
        {
            get { return activities.AsReadOnly(); }
        }

        private static bool Matches(IntentFilterAttribute filter, Intent intent)
        {
            if (intent.Action == null || !filter.Actions.Contains(intent.Action))
            {
                return false;
            }
            if (filter.DataScheme != null && (intent.Data == null || intent.Data.Scheme != filter.DataScheme))
            {
                return false;
            }
            if (filter.DataHost != null && (intent.Data == null || intent.Data.Host != filter.DataHost))
            {
                return false;
            }
            return true;
        }

        private static IEnumerable<Type> ComponentsFor<TAttribute>(Intent intent) where TAttribute : Attribute
        {
            if (intent.Component != null)
            {
                return new[] { intent.Component };
            }
            return AppAssembly.GetTypes().Where(t => t.GetCustomAttribute<TAttribute>() != null
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => Matches(f, intent))).ToList();
        }

        private static void RecordOutside(Intent intent)
        {
            lock (OutsideIntents)
            {
                OutsideIntents.Add(intent.ToString());
            }
        }

        /// <summary>
        /// Starts the activity the intent names or filters for, after the current UI work (as
        /// Android does); an intent no app activity handles is recorded as leaving the app.
        /// </summary>
        public static void StartActivity(Context from, Intent intent, int requestCode)
        {
            var caller = from as Activity;
            System.Threading.Interlocked.Increment(ref pendingActivityStarts);
            Post(() =>
            {
                System.Threading.Interlocked.Decrement(ref pendingActivityStarts);
                var type = ComponentsFor<ActivityAttribute>(intent).FirstOrDefault();
                if (type == null)
                {
                    RecordOutside(intent);
                    ResumeTop();
                    return;
                }
                DoStartActivity(type, intent, caller, requestCode);
            });
        }

        private static void DoStartActivity(Type type, Intent intent, Activity caller, int requestCode)
        {
            var attribute = type.GetCustomAttribute<ActivityAttribute>();
            var top = Foreground;
            bool singleTask = attribute != null && attribute.LaunchMode == Android.Content.PM.LaunchMode.SingleTask;
            bool clearTop = (intent.Flags & ActivityFlags.ClearTop) != 0;
            bool singleTop = (intent.Flags & ActivityFlags.SingleTop) != 0 || (attribute != null && attribute.LaunchMode == Android.Content.PM.LaunchMode.SingleTop);

            var existing = activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            if (existing != null && (singleTask || clearTop || (singleTop && existing == top)))
            {
                foreach (var above in activities.Skip(activities.IndexOf(existing) + 1).ToList())
                {
                    above.IsFinishing = true;
                    if (above == top)
                    {
                        Run(above.PerformPause);
                    }
                }
                if (existing != top && existing.LifecycleState == Activity.State.Stopped)
                {
                    Run(existing.PerformStart);
                }
                Run(() => existing.PerformNewIntent(intent));
                if (existing.LifecycleState != Activity.State.Resumed)
                {
                    Run(existing.PerformResume);
                    Shown(existing);
                }
                foreach (var above in activities.Skip(activities.IndexOf(existing) + 1).ToList())
                {
                    Destroy(above);
                }
                return;
            }

            var activity = (Activity)Create(type);
            activity.Intent = intent;
            if (requestCode >= 0)
            {
                activity.ResultTo = caller;
                activity.RequestCode = requestCode;
            }
            if (top != null && top.LifecycleState == Activity.State.Resumed)
            {
                Run(top.PerformPause);
            }
            activities.Add(activity);
            Run(() => activity.PerformCreate(null));
            if (!activity.IsFinishing)
            {
                Run(activity.PerformStart);
            }
            if (!activity.IsFinishing)
            {
                Run(activity.PerformResume);
                Shown(activity);
            }
            if (activity.IsFinishing)
            {
                // finished in OnCreate: the previous screen comes back (unless it started another)
                DeliverResult(activity);
                Destroy(activity);
                if (pendingActivityStarts == 0)
                {
                    ResumeTop();
                }
                return;
            }
            if (top != null && top.LifecycleState != Activity.State.Destroyed)
            {
                if (top.LifecycleState == Activity.State.Paused || top.LifecycleState == Activity.State.Started)
                {
                    Run(top.PerformStop);
                }
                var topAttribute = top.GetType().GetCustomAttribute<ActivityAttribute>();
                if ((topAttribute != null && topAttribute.NoHistory) || (top.Intent != null && (top.Intent.Flags & ActivityFlags.NoHistory) != 0))
                {
                    top.IsFinishing = true;
                    Destroy(top);
                }
            }
        }

        /// <summary>
        /// Finishes the activity after the current UI work: the screen below comes back (with the
        /// result if it asked for one), then this one stops and is destroyed.
        /// </summary>
        internal static void Finish(Activity activity)
        {
            if (activity.IsFinishing && activity.LifecycleState == Activity.State.Destroyed)
            {
                return;
            }
            activity.IsFinishing = true;
            Post(() =>
            {
                if (activity.LifecycleState == Activity.State.Destroyed || !activities.Contains(activity))
                {
                    return;
                }
                if (activity.LifecycleState == Activity.State.Resumed)
                {
                    Run(activity.PerformPause);
                }
                if (activity.LifecycleState == Activity.State.Initialized || activity.LifecycleState == Activity.State.Created)
                {
                    // still being created: DoStartActivity destroys it
                    return;
                }
                DeliverResult(activity);
                // an activity that finishes and starts another (Finish(); StartActivity(...))
                // does not bring back the screen below first
                if (pendingActivityStarts == 0)
                {
                    ResumeTop();
                }
                Destroy(activity);
            });
        }

        /// <summary>
        /// Hands a finishing activity's result to the activity that asked for it (which is on top
        /// now), or records it when it was asked for from outside the app.
        /// </summary>
        private static void DeliverResult(Activity activity)
        {
            if (activity.RequestCode < 0)
            {
                return;
            }
            var resultTo = activity.ResultTo;
            if (resultTo == null)
            {
                LastOutsideResult = activity.ResultCode == Result.Ok ? activity.ResultData : null;
                lock (OutsideResults)
                {
                    OutsideResults.Add(activity.ResultCode + (activity.ResultData == null ? string.Empty : " " + activity.ResultData));
                }
            }
            else if (resultTo == Foreground)
            {
                Run(() => resultTo.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData));
            }
        }

        private static void ResumeTop()
        {
            var top = Foreground;
            if (top == null || top.LifecycleState == Activity.State.Resumed)
            {
                return;
            }
            if (top.LifecycleState == Activity.State.Stopped)
            {
                Run(top.PerformStart);
            }
            if (top.IsFinishing)
            {
                // finished in OnStart: Android does not resume it
                return;
            }
            Run(top.PerformResume);
            Shown(top);
        }

        private static void Shown(Activity activity)
        {
            lock (ScreensShown)
            {
                ScreensShown.Add(activity.GetType().Name);
            }
        }

        private static void Destroy(Activity activity)
        {
            if (activity.LifecycleState == Activity.State.Resumed)
            {
                Run(activity.PerformPause);
            }
            if (activity.LifecycleState == Activity.State.Paused || activity.LifecycleState == Activity.State.Started)
            {
                Run(activity.PerformStop);
            }
            if (activity.LifecycleState != Activity.State.Destroyed)
            {
                Run(activity.PerformDestroy);
            }
            RemoveDialogsOf(activity);
            activities.Remove(activity);
        }

        /// <summary>
        /// The back key: the foreground activity (or its shown dialog) handles it.
        /// </summary>
        public static void Back()
        {
            var dialog = TopDialog;
            if (dialog != null)
            {
                Run(dialog.PerformBack);
                return;
            }
            var top = Foreground;
            if (top != null)
            {
                Run(top.OnBackPressed);
            }
        }

        #endregion

        #region Dialogs

        internal static void DialogShown(Dialog dialog)
        {
            lock (dialogs)
            {
                dialogs.Add(dialog);
            }
        }

        internal static void DialogDismissed(Dialog dialog)
        {
            lock (dialogs)
            {
                dialogs.Remove(dialog);
            }
        }

        /// <summary>
        /// The dialog shown last that is still showing on the screen: one of the foreground
        /// activity's (a stopped activity's dialogs are behind the activity on top).
        /// </summary>
        public static Dialog TopDialog
        {
            get
            {
                var foreground = Foreground;
                lock (dialogs)
                {
                    return dialogs.LastOrDefault(d => !(d.Context is Activity) || d.Context == foreground);
                }
            }
        }

        /// <summary>
        /// The activity is destroyed: its dialogs' windows go with it (Android logs a leaked
        /// window and calls no listener).
        /// </summary>
        internal static void RemoveDialogsOf(Activity activity)
        {
            List<Dialog> gone;
            lock (dialogs)
            {
                gone = dialogs.Where(d => d.Context == activity).ToList();
                dialogs.RemoveAll(d => d.Context == activity);
            }
            foreach (var dialog in gone)
            {
                dialog.WindowRemoved();
            }
        }

        #endregion

        #region Services

        /// <summary>
        /// The services that run.
        /// </summary>
        public static IEnumerable<Service> Services
        {
            get { return services.Values.ToList(); }
        }

        /// <summary>
        /// Creates the service if it does not run and hands it the command, after the current UI
        /// work.
        /// </summary>
        internal static void StartService(Intent intent)
        {
            Post(() =>
            {
                var type = ComponentsFor<ServiceAttribute>(intent).FirstOrDefault();
                if (type == null)
                {
                    RecordOutside(intent);
                    return;
                }
                Service service;
                if (!services.TryGetValue(type, out service))
                {
                    service = (Service)Create(type);
                    services[type] = service;
                    ServiceChanged(type, "started");
                    Run(service.OnCreate);
                }
                Run(() => service.OnStartCommand(intent, 0, ++startId));
            });
        }

        internal static bool StopService(Type type)
        {
            if (type == null || !services.ContainsKey(type))
            {
                return false;
            }
            Post(() =>
            {
                Service service;
                if (services.TryGetValue(type, out service))
                {
                    services.Remove(type);
                    ServiceChanged(type, "stopped");
                    Run(service.OnDestroy);
                }
            });
            return true;
        }

        #endregion

        #region Broadcasts

        /// <summary>
        /// Delivers the broadcast to the receivers that filter for its action (declared ones and
        /// registered ones), after the current UI work.
        /// </summary>
        public static void SendBroadcast(Intent intent)
        {
            Post(() =>
            {
                foreach (var type in ComponentsFor<BroadcastReceiverAttribute>(intent))
                {
                    var receiver = (BroadcastReceiver)Create(type);
                    Run(() => receiver.OnReceive(Application, intent));
                }
                List<BroadcastReceiver> registered;
                lock (registeredReceivers)
                {
                    registered = registeredReceivers.Where(r => r.Value.HasAction(intent.Action)).Select(r => r.Key).ToList();
                }
                foreach (var receiver in registered)
                {
                    Run(() => receiver.OnReceive(Application, intent));
                }
            });
        }

        internal static Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver != null)
            {
                lock (registeredReceivers)
                {
                    registeredReceivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
                }
            }
            if (filter.HasAction(Intent.ActionBatteryChanged))
            {
                // the sticky battery state: plugged 2 (USB) or 0, full battery
                var battery = new Intent(Intent.ActionBatteryChanged);
                battery.PutExtra("plugged", PowerConnected ? 2 : 0);
                battery.PutExtra("level", 100);
                battery.PutExtra("scale", 100);
                return battery;
            }
            return null;
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (registeredReceivers)
            {
                registeredReceivers.RemoveAll(r => r.Key == receiver);
            }
        }

        #endregion
    }
}
