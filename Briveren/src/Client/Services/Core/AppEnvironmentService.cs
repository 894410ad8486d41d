/*
 * Keeps the application's lasting state (installation id, session, settings, a database id per
 * account, last sync times and trip parameters per account) in one AppStatus object, which is
 * serialized with DataContractSerializer into a single blob. InitAppEnvironment must run first: it
 * loads that status, creates the location watcher, tracker and task manager, and reopens the
 * account when a session was kept, and most other members read appStatus or Tracker without a null
 * check. Signing on closes any open account, stores the session and opens the account again.
 * Opening an account picks or creates its database id, initialises the repository and builds a
 * CommunicationManager, whose events feed back into the status; CloseAccount takes the connection
 * side down again. Trip start and stop go through SetToStartStopStatus, whose stored Stopped flag
 * lets OnAppStartOrActivate resume a trip after a restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Briveren.Client.Data.General;
using Briveren.Client.Data.Settings;
using Briveren.Client.PlatformSpecific.Abstract;
using Briveren.Client.Services.Communication;
using Briveren.Client.Services.Db;
using Briveren.Client.Services.Logging;
using Briveren.Client.Services.Services;
using Briveren.CloudPlatform;
using Briveren.Data.General;

namespace Briveren.Client.Services.Core
{
    /// <summary>
    /// The application's environment: the signed-in session, the settings, the tracker and the
    /// connection to the server. Its state (<see cref="AppStatus"/>) is kept through
    /// <see cref="IBlobStorage"/>, so a restart keeps the sign-in, the settings and a running trip.
    /// </summary>
    public class AppEnvironmentService
    {
        /// <summary>
        /// The whole status lives under this partition and blob name; if either changes, the next
        /// start finds no blob and builds a fresh status with a new installation id and no session.
        /// </summary>
        private const string StatusPartitionKey = "AppEnvironment";
        private const string StatusBlobName = "AppStatus";

        /// <summary>
        /// Guards changes to appStatus and its serialization; C# locks are re-entrant, so
        /// SaveAppStatus can lock again inside callers that already hold it.
        /// </summary>
        private readonly object statusLock = new object();
        private AppStatus appStatus;
        /// <summary>
        /// True only while SetToStartStopStatus is inside its try block, so
        /// AppTrackingAndCommunicationStatus reports StoppingOrStarting during a start or stop.
        /// </summary>
        private bool startOrStopInProgress;
        /// <summary>
        /// Non-null while listening; StartSignalRConnection uses it to avoid a second connection,
        /// and CloseAccount stops it and clears it.
        /// </summary>
        private SignalRService signalRService;
        /// <summary>
        /// The sync settings last given to the current CommunicationManager: set in OpenAccount and
        /// compared in PutAppSettings, so only a real change is passed on.
        /// </summary>
        private SyncMode appliedSyncMode;
        private bool appliedSyncOnWifiOnly;

        public delegate void OnSessionLostHandler();
        public delegate void OnStartStopCompletedHandler(bool stopped);
        public delegate void OnTrackingWillStopHandler();
        public delegate void InSyncWithServerHandler(DateTime time);
        public delegate void OnApplicationSettingsChangedHandler();

        /// <summary>
        /// Raised when the server refused the session; the session is already cleared.
        /// </summary>
        public event OnSessionLostHandler OnSessionLost;

        /// <summary>
        /// Raised when a trip start (stopped false) or stop (stopped true) has completed.
        /// </summary>
        public event OnStartStopCompletedHandler OnStartStopCompleted;

        public event OnTrackingWillStopHandler OnTrackingWillStop;

        public event InSyncWithServerHandler InSyncWithServer;

        public event OnApplicationSettingsChangedHandler OnApplicationSettingsChanged;

        /// <summary>
        /// The running application's environment (the last one created).
        /// </summary>
        public static AppEnvironmentService Instance { get; private set; }

        /// <summary>
        /// Settings become readable through Instance only after InitAppEnvironment has loaded the
        /// status; GetAppSettings dereferences appStatus.
        /// </summary>
        public AppEnvironmentService()
        {
            Instance = this;
        }

        #region Application identity

        public PlatformInfo Platform { get { return PlatformInfo.Android; } }

        public string SwType { get { return "Release_Google, 2018-05-19 18:03, rev. 1"; } }

        public string SwVersion { get { return "4.9.61"; } }

        public int BuildNumber { get { return 6000; } }

        /// <summary>
        /// Made once, at the first start, and kept.
        /// </summary>
        public long InstallationId { get { return GetAppStatus().InstallationId; } }

        /// <summary>
        /// The sign-in page offers no guest access to this app.
        /// </summary>
        public bool CanLoginAsGuest { get { return false; } }

        #endregion

        #region Services

        public ILocationWatcher MainLocationWatcher { get; private set; }

        public Tracker Tracker { get; private set; }

        public TrackPositionTaskManager TrackPositionTaskManager { get; private set; }

        /// <summary>
        /// The connection to the server; it exists while a session does.
        /// </summary>
        public CommunicationManager CommunicationManager { get; private set; }

        #endregion

        #region Status and settings

        public AppStatus GetAppStatus()
        {
            // Returns the live object, so a caller that changes it must also have it saved.
            return appStatus;
        }

        public Session CurrentSession
        {
            // Null before InitAppEnvironment and after sign-out.
            get { return appStatus == null ? null : appStatus.Session; }
        }

        public AppSettings GetAppSettings()
        {
            return appStatus.Settings;
        }

        /// <summary>
        /// Stores the settings, hands changed communication settings to the connection and raises
        /// <see cref="OnApplicationSettingsChanged"/>.
        /// </summary>
        public void PutAppSettings(AppSettings settings)
        {
            // The settings are stored and written to the blob before the connection and the
            // listeners hear of them.
            lock (statusLock)
            {
                appStatus.Settings = settings;
                SaveAppStatus();
            }

            // The connection is told only of a real change of the sync settings.
            var communication = settings.CommunicationSettings;
            // Without a CommunicationManager (no session) the settings are only stored;
            // OpenAccount reads them later. Example: SyncOnWifiOnly goes from false to true with
            // the same mode, so the applied values update and HandleCommunicationSettingsChanged
            // runs once; putting the same values again calls nothing.
            if (CommunicationManager != null && (communication.PreferredSyncMode != appliedSyncMode || communication.SyncOnWifiOnly != appliedSyncOnWifiOnly))
            {
                appliedSyncMode = communication.PreferredSyncMode;
                appliedSyncOnWifiOnly = communication.SyncOnWifiOnly;
                CommunicationManager.HandleCommunicationSettingsChanged(communication);
            }

            // The handler is copied to a local first so an unsubscribe between the check and the
            // call cannot null it; it is raised on every put, changed or not.
            var handler = OnApplicationSettingsChanged;
            if (handler != null)
            {
                handler();
            }
        }

        public CommunicationSettings CommunicationSettings
        {
            get { return GetAppSettings().CommunicationSettings; }
            set
            {
                // GetAppSettings returns the stored object, so this assignment already changes it;
                // PutAppSettings then saves it and compares the sync values.
                var settings = GetAppSettings();
                settings.CommunicationSettings = value;
                PutAppSettings(settings);
            }
        }

        public void UpdateCompanySettingsFromServer(CompanySettings companySettings)
        {
            // Passes through PutAppSettings, so the connection is told only if the communication
            // settings also differ from the applied ones.
            var settings = GetAppSettings();
            settings.CompanySettings = companySettings;
            PutAppSettings(settings);
        }

        #endregion

        #region Trip parameters

        /// <summary>
        /// The parameters of the signed-in account's next (or running) trip.
        /// </summary>
        public TripParameters TripParameters
        {
            get
            {
                lock (statusLock)
                {
                    // Without a session the parameters are kept under account id 0. A missing
                    // entry gets defaults, which are added to the dictionary but written only at
                    // the next save.
                    int accountClientId = CurrentSession == null ? 0 : CurrentSession.AccounClientId;
                    TripParameters tripParameters;
                    if (!appStatus.CurrentTripParameters.TryGetValue(accountClientId, out tripParameters))
                    {
                        tripParameters = TripParameters.GetDefaultTripParameters();
                        appStatus.CurrentTripParameters[accountClientId] = tripParameters;
                    }
                    return tripParameters;
                }
            }
        }

        public string TripName
        {
            get { return TripParameters.Name; }
            // The setters change the object held in the dictionary and then save the whole status.
            set { TripParameters.Name = value; SaveAppStatus(); }
        }

        public int? CurrentAssetId
        {
            get { return TripParameters.AssetId; }
            set { TripParameters.AssetId = value; SaveAppStatus(); }
        }

        public int[] AttributeValueIds
        {
            get { return TripParameters.AttributeValueIds; }
            set { TripParameters.AttributeValueIds = value; SaveAppStatus(); }
        }

        public Permission TripPermission
        {
            get { return TripParameters.Permission; }
            set { TripParameters.Permission = value; SaveAppStatus(); }
        }

        public bool GpsTrackingEnabled
        {
            get { return TripParameters.GpsTrackingEnabled; }
            set { TripParameters.GpsTrackingEnabled = value; SaveAppStatus(); }
        }

        #endregion

        #region Start-up

        /// <summary>
        /// Loads the kept status, creates the location watcher, the tracker and the position task
        /// manager, and opens the signed-in account's database and connection.
        /// </summary>
        public void InitAppEnvironment()
        {
            // Order matters: the status is needed by everything after it, and OpenAccount passes
            // Tracker to the CommunicationManager, so Tracker must exist before OpenAccount.
            appStatus = LoadAppStatus();

            // Needs an ILocationWatcher registered with the resolver before this runs.
            MainLocationWatcher = SimpleDependencyResolver.Resolve<ILocationWatcher>();
            TrackPositionTaskManager = new TrackPositionTaskManager();
            Tracker = new Tracker(MainLocationWatcher, this);

            if (CurrentSession != null)
            {
                OpenAccount(CurrentSession);
            }
        }

        /// <summary>
        /// Resumes a trip that was running when the application stopped and starts syncing.
        /// </summary>
        public void OnAppStartOrActivate()
        {
            if (CurrentSession == null)
            {
                return;
            }

            // The stored Stopped flag says a trip was running while the tracker is not, as after a
            // restart, so tracking starts again.
            if (!appStatus.Stopped && Tracker.Stopped)
            {
                Tracker.Start();
            }

            // A session here means OpenAccount has run, so CommunicationManager is expected to
            // exist.
            CommunicationManager.SetSyncSpeedMode(false);
        }

        /// <summary>
        /// Starts listening for the server's update requests; each one leads to a sync.
        /// </summary>
        public void StartSignalRConnection()
        {
            if (CurrentSession == null || signalRService != null)
            {
                return;
            }

            // Each server update request leads to DoManualSync, which connects whatever the sync
            // settings say.
            SignalRService.RequestUpdate += () => DoManualSync();
            signalRService = new SignalRService(CurrentSession.AccountId);
            // The connection is started on another task so the caller does not wait for it.
            TaskHelper.StartNew(() => signalRService.SignalrStartConnection());
        }

        #endregion

        #region Session

        /// <summary>
        /// Keeps the session received from the sign-in and opens the account.
        /// </summary>
        public void HandleSignedOn(long sessionToken, string email, int accountClientId, string companyName, byte[] key, Guid accountId)
        {
            var session = new Session()
            {
                SessionToken = sessionToken,
                Email = email,
                AccounClientId = accountClientId,
                CompanyName = companyName,
                Key = key,
                AccountId = accountId
            };

            // Closes the previous account's listener and connection before the new session
            // replaces it.
            CloseAccount();

            // The session is saved before opening the account, so a restart after this point
            // reopens it.
            lock (statusLock)
            {
                appStatus.Session = session;
                SaveAppStatus();
            }

            OpenAccount(session);
            // The new CommunicationManager already got the session in OpenAccount and is also told
            // of it here.
            CommunicationManager.HandleSessionChanged(session);
            StartSignalRConnection();
        }

        /// <summary>
        /// Stops a running trip and the connection and forgets the session.
        /// </summary>
        public void HandleSignOut()
        {
            // A running trip is closed first; this stores Stopped, raises OnStartStopCompleted and
            // requests a sync while the connection still exists.
            if (!Tracker.Stopped)
            {
                SetToStartStopStatus(true, StartStopReason.Unknown, null);
            }

            CloseAccount();

            lock (statusLock)
            {
                // Only the session is cleared; database ids, sync times and trip parameters stay
                // keyed by account id, so signing back into the same account reuses them.
                appStatus.Session = null;
                SaveAppStatus();
            }
        }

        private void OpenAccount(Session session)
        {
            lock (statusLock)
            {
                Guid dbId;
                // Each account id maps to one database id, made at its first sign-in. Example:
                // account 7 signs in first, gets a new Guid that is saved, and every later sign-in
                // of 7 opens the same database.
                if (!appStatus.UserDbs.TryGetValue(session.AccounClientId, out dbId))
                {
                    dbId = Guid.NewGuid();
                    appStatus.UserDbs[session.AccounClientId] = dbId;
                    SaveAppStatus();
                }

                BriverenRepositoryService.Init(dbId, InstallationId);
            }

            // Records the values this CommunicationManager is built with, so PutAppSettings
            // compares against them.
            appliedSyncMode = GetAppSettings().CommunicationSettings.PreferredSyncMode;
            appliedSyncOnWifiOnly = GetAppSettings().CommunicationSettings.SyncOnWifiOnly;
            CommunicationManager = new CommunicationManager(session, GetAppSettings().CommunicationSettings, InstallationId, Tracker);
            // These handlers are detached again in CloseAccount.
            CommunicationManager.OnSessionLost += CommunicationManager_OnSessionLost;
            CommunicationManager.InSyncWithServer += CommunicationManager_InSyncWithServer;
        }

        private void CloseAccount()
        {
            if (signalRService != null)
            {
                signalRService.SignalrStopConnection();
                signalRService = null;
            }

            if (CommunicationManager != null)
            {
                // The handlers are detached before Stop, so events raised while stopping no longer
                // reach this service.
                CommunicationManager.OnSessionLost -= CommunicationManager_OnSessionLost;
                CommunicationManager.InSyncWithServer -= CommunicationManager_InSyncWithServer;
                CommunicationManager.Stop();
                CommunicationManager.Dispose();
                CommunicationManager = null;
            }
        }

        private void CommunicationManager_OnSessionLost()
        {
            Log.Information("Session refused by the server");

            // Sign-out runs on another task because HandleSignOut closes the account, which stops
            // and disposes the CommunicationManager that raised this event; OnSessionLost is
            // raised only after the session is cleared.
            TaskHelper.StartNew(() =>
            {
                HandleSignOut();

                var handler = OnSessionLost;
                if (handler != null)
                {
                    handler();
                }
            });
        }

        /// <summary>
        /// Records the sync time for the signed-in account; with no session, as after a sign-out,
        /// it neither stores nor raises anything.
        /// </summary>
        private void CommunicationManager_InSyncWithServer(bool userTriggered, DateTime time)
        {
            lock (statusLock)
            {
                if (CurrentSession == null)
                {
                    return;
                }
                appStatus.LastSyncOnUtc[CurrentSession.AccounClientId] = time;
                SaveAppStatus();
            }

            var handler = InSyncWithServer;
            if (handler != null)
            {
                handler(time);
            }
        }

        #endregion

        #region Tracking and sync

        /// <summary>
        /// Stopped while no trip runs, Running while one does, StoppingOrStarting in between.
        /// </summary>
        public AppTrackingAndCommunicationStatus AppTrackingAndCommunicationStatus
        {
            get
            {
                // Checked first so an ongoing start or stop wins over the tracker's state; a null
                // Tracker (before InitAppEnvironment) counts as Stopped.
                if (startOrStopInProgress)
                {
                    return AppTrackingAndCommunicationStatus.StoppingOrStarting;
                }
                return Tracker == null || Tracker.Stopped ? AppTrackingAndCommunicationStatus.Stopped : AppTrackingAndCommunicationStatus.Running;
            }
        }

        /// <summary>
        /// Starts (stop false) or closes (stop true) the trip, keeps the state and raises
        /// <see cref="OnStartStopCompleted"/>.
        /// </summary>
        public void SetToStartStopStatus(bool stop, StartStopReason reason, string reasonInfo)
        {
            startOrStopInProgress = true;
            try
            {
                if (stop)
                {
                    // Raised before the tracker closes, so subscribers still see the running trip.
                    var handler = OnTrackingWillStop;
                    if (handler != null)
                    {
                        handler();
                    }

                    Tracker.CloseAndStop(reason, reasonInfo);
                }
                else
                {
                    Tracker.Start(reason, reasonInfo);
                }

                lock (statusLock)
                {
                    // Written only after the tracker call returns: if Start or CloseAndStop
                    // throws, the kept state stays as it was, finally clears the flag and the
                    // exception propagates without the completion event or a sync.
                    appStatus.Stopped = stop;
                    SaveAppStatus();
                }
            }
            finally
            {
                startOrStopInProgress = false;
            }

            // Raised after the flag is cleared, so handlers reading
            // AppTrackingAndCommunicationStatus see Stopped or Running.
            var completed = OnStartStopCompleted;
            if (completed != null)
            {
                completed(stop);
            }

            // Each completed start or stop asks for a sync, which runs only if a connection exists
            // and the sync settings allow it.
            ExplicitSync();
        }

        /// <summary>
        /// A sync the user asked for: it connects whatever the sync settings say.
        /// </summary>
        public void DoManualSync()
        {
            if (CommunicationManager != null)
            {
                CommunicationManager.DoManualSync(true, true);
            }
        }

        /// <summary>
        /// A sync after local data changed: it connects when the sync settings allow it.
        /// </summary>
        public void ExplicitSync()
        {
            if (CommunicationManager != null)
            {
                CommunicationManager.DoManualSync(false);
            }
        }

        #endregion

        #region Persistence

        private static IBlobStorage BlobStorage
        {
            // Resolved again on each use, so a storage must be registered before the first load or
            // save.
            get { return SimpleDependencyResolver.Resolve<IBlobStorage>(); }
        }

        private AppStatus LoadAppStatus()
        {
            AppStatus status = null;
            // Without a stored blob the status is built anew below.
            if (BlobStorage.Exists(StatusPartitionKey, StatusBlobName))
            {
                using (var stream = new MemoryStream(BlobStorage.GetBlobData(StatusPartitionKey, StatusBlobName)))
                {
                    status = (AppStatus)new DataContractSerializer(typeof(AppStatus)).ReadObject(stream);
                }
            }

            if (status == null)
            {
                // Eight bytes of a new Guid become an Int64, and the mask clears the sign bit so
                // the id is never negative; for example, bytes reading as -5 give
                // 9223372036854775803. Stopped is true, so no trip resumes on a first start.
                status = new AppStatus()
                {
                    InstallationId = BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) & long.MaxValue,
                    Stopped = true
                };
            }
            // DataContractSerializer runs no constructors and leaves absent members null, so
            // missing parts are filled here and later code can use them without null checks.
            status.Settings = status.Settings ?? AppSettings.GetDefaultSettings();
            status.UserDbs = status.UserDbs ?? new Dictionary<int, Guid>();
            status.LastSyncOnUtc = status.LastSyncOnUtc ?? new Dictionary<int, DateTime>();
            status.CurrentTripParameters = status.CurrentTripParameters ?? new Dictionary<int, TripParameters>();
            return status;
        }

        private void SaveAppStatus()
        {
            lock (statusLock)
            {
                using (var stream = new MemoryStream())
                {
                    // The whole status is serialized and the blob overwritten on every save; the
                    // lock keeps two saves from interleaving.
                    new DataContractSerializer(typeof(AppStatus)).WriteObject(stream, appStatus);
                    BlobStorage.PutBlobData(StatusPartitionKey, StatusBlobName, stream.ToArray());
                }
            }
        }

        #endregion
    }
}
