/*
 * Android application object that wires up the client when the process starts. The constructor
 * records it as a static singleton. OnCreate then registers platform implementations with
 * SimpleDependencyResolver and subscribes to session, settings and exception events. It also
 * initializes the app environment and finally starts the SignalR connection. When start-up reports
 * tracking and connected, it sends the background service an application-start command through
 * PrinerenServiceProxy. The signed-in account's client id is copied into default shared
 * preferences under "AccountId", which the background service reads to find per-account Bluetooth
 * connector settings.
 */
using System;
using Android.App;
using Android.Runtime;
using Android.Content;
using Briveren.Client.Services.Core;
using Briveren.Client.PlatformSpecific.Abstract;
using Briveren.Client.PlatformSpecific.Android;
using Briveren.Client.Services;
using Briveren.Client.Localization;
using Briveren.Client.Services.ReverseGeocoding;
using Briveren.Client.Droid.Services;
using Briveren.Client.Droid.Activities;
using Briveren.Client.Data.General;
using Briveren.Data.General;
using Android.Preferences;
using Xamarin;

namespace Briveren.Client.Droid
{
    /// <summary>
    /// VEZMA Android application.
    /// </summary>
    [global::Android.App.Application(Debuggable = false, Enabled = true)]
    public class PrinerenApplication : Application
    {
        /// <summary>
        /// Shared <see cref="AppEnvironmentService"/>.
        /// </summary>
        private AppEnvironmentService appEnvironmentService = new AppEnvironmentService();

        /// <summary>
        /// Singleton <see cref="AppEnvironmentService"/>.
        /// </summary>
        public AppEnvironmentService AppEnvironmentService { get { return this.appEnvironmentService; } }

        /// <summary>
        /// Singleton session.
        /// </summary>
        public Session Session { get { return this.appEnvironmentService.CurrentSession; } }

        /// <summary>
        /// Singleton application
        /// </summary>
        public static PrinerenApplication Current { get; private set; }

        /// <summary>
        /// Runs before OnCreate, so Current is already set when OnCreate, the resolver factories
        /// and the background service read PrinerenApplication.Current.
        /// </summary>
        public PrinerenApplication(IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
            PrinerenApplication.Current = this;
        }

        /// <summary>
        /// Initializes all nessecery events and parameters.
        /// </summary>
        public override void OnCreate()
        {
            Xamarin.Insights.Initialize("YOUR_INSIGHTS_API_KEY", PrinerenApplication.Current.ApplicationContext, false);
            // Registrations come before any AppEnvironmentService call below, so those calls find
            // the platform services already registered.
            this.InitResolver();

            // Subscribed before InitAppEnvironment, so a session loss raised during initialization
            // still reaches the preference refresh.
            this.AppEnvironmentService.OnSessionLost += AppEnvironmentService_OnSessionLost;

            this.AppEnvironmentService.InitAppEnvironment();

            base.OnCreate();

            this.AppEnvironmentService.OnAppStartOrActivate();
            // The service only gets the application-start command when tracking and connected; in
            // any other status it is not started from here.
            if (this.AppEnvironmentService.AppTrackingAndCommunicationStatus == AppTrackingAndCommunicationStatus.TrackingAndConnected)
            {
                PrinerenServiceProxy.OnApplicationStart();
            }

            // Both exception sources are hooked only after the environment is initialized; each
            // ends in ReportException, differing only in the isFromTask flag.
            AndroidEnvironment.UnhandledExceptionRaiser += this.AndroidEnvironment_UnhandledExceptionRaiser;
            Briveren.Client.Services.TaskHelper.OnTaskException += TaskHelper_OnTaskException;

            this.appEnvironmentService.OnApplicationSettingsChanged += appEnvironmentService_OnApplicationSettingsChanged;

            // The language is set to English here on every start.
            AuthorizedActivityBase.SetLanguage(LanguageEnum.English);
            SetAppTheme();

            // The SignalR connection is started last, after the event subscriptions, language and
            // theme are in place.
            this.AppEnvironmentService.StartSignalRConnection();
        }

        private void AppEnvironmentService_OnSessionLost()
        {
            // Delegates to RefreshAccountIdInAndroidPreferences, which removes or rewrites the
            // stored id depending on whether a session is still present.
            this.RefreshAccountIdInAndroidPreferences();
        }

        /// <summary>
        /// Writes account ID into shared Android preferences.
        /// </summary>
        public void RefreshAccountIdInAndroidPreferences()
        {
            var session = Briveren.Client.Services.Core.AppEnvironmentService.Instance.CurrentSession;

            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();

            // With no session the key is removed, so the service's Bluetooth handlers read their
            // -1 default and return early.
            if (session == null)
            {
                // remove the accountid
                editor.Remove("AccountId");
                editor.Commit();
                return;
            }

            // Stored as an int; the Bluetooth handlers treat any value of 0 or below as no
            // account.
            int accountId = session.AccounClientId;
            editor.PutInt("AccountId", accountId);
            editor.Commit();
        }

        /// <summary>
        /// Event notified about a change of global app properties.
        /// </summary>
        private void appEnvironmentService_OnApplicationSettingsChanged()
        {
            // Android preffereces override - will need to remove some time later.
            AndroidPreferencesConverter.WriteAppSettingsToDroidPreferences();
        }

        /// <summary>
        /// <see cref="AppDomain.CurrentDomain.UnhandledException"/> override for VM crashes.
        /// </summary>
        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            // Marking the event handled keeps the runtime from treating the exception as fatal;
            // the report is saved with isFromTask false.
            e.Handled = true;
            this.ReportException(e.Exception, false);
        }

        /// <summary>
        /// <see cref="Task"/> exception reporter.
        /// </summary>
        private void TaskHelper_OnTaskException(Exception e)
        {
            this.ReportException(e, true);
        }

        /// <summary>
        /// Unified exception reporter.
        /// </summary>
        private void ReportException(Exception e, bool isFromTask)
        {
            // The single end point for both exception paths: the report is built and then saved to
            // a file.
            ExceptionReporter.SaveReportToFile(ExceptionReporter.CreateReport(e, isFromTask));
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
        }

        /// <summary>
        /// Initial dependency registrations.
        /// </summary>
        private void InitResolver()
        {
            // Each registration is a factory lambda, so PrinerenApplication.Current is read when
            // an instance is created rather than at registration time.
            SimpleDependencyResolver.Register<IBlobStorage>(() => new AndroidBlobStorage(PrinerenApplication.Current.ApplicationContext));
            SimpleDependencyResolver.Register<IDeviceInformation>(() => new AndroidDeviceInformation(PrinerenApplication.Current.ApplicationContext));
            SimpleDependencyResolver.Register<IReverseGeocoder>(() => new GoogleReverseGeocoder());
            SimpleDependencyResolver.Register<ILocationWatcher>(() => new LocationWatcher(PrinerenApplication.Current.ApplicationContext));
        }

        public AndroidTheme AppTheme { get; set; }
        public void SetAppTheme()
        {
            using (ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(this))
            {
                // The preference is stored as a string; when missing, "1" is parsed and cast to
                // AndroidTheme, and a non-numeric value makes int.Parse throw.
                this.AppTheme = (AndroidTheme)int.Parse(preferences.GetString("ThemePreference", "1"));
            }
        }
    }
}
