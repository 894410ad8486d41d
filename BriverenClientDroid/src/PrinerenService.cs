/*
 * Background Android service that carries out tracking commands sent as intents by
 * PrinerenServiceProxy, each identified by an integer command extra. OnStartCommand hooks tracker,
 * communication and start/stop events on first use, then dispatches to handlers for start, stop,
 * sync, sign-on, sign-out and Bluetooth connect or disconnect. While tracking runs,
 * RefreshPriorityAndNotification keeps the service in the foreground with a partial CPU wake lock.
 * Each tracker heartbeat rewrites notification 10 with a signal-strength icon, the duration and
 * the distance. CheckIfServiceNecessery runs after start/stop completion, syncs, connection
 * failures and four minutes after a stop, and stops the service once tracking has ended and no
 * background work is busy.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Briveren.Client.Data.Model;
using Briveren.Client.Localization;
using Briveren.Client.Services;
using Briveren.Client.Services.Communication;
using Briveren.Client.Services.Core;
using Briveren.Data.General;
using Briveren.Client.Droid.Activities;
using System;
using Android.Preferences;
using System.Threading;
using Android.Media;
using Android.Widget;
using Briveren.Data.Tracking;

namespace Briveren.Client.Droid
{
    /// <summary>
    /// Main VEZMA service running in the background and controled by the <see cref="PrinerenServiceProxy"/> static proxy class.
    /// </summary>
    [Service]
    class PrinerenService : Service
    {
        /// <summary>
        /// Static and shared by every handler; the DelayExecution callback runs on a timer thread,
        /// so foreground state, the wake lock and the notification are only changed while holding
        /// this lock.
        /// </summary>
        private static object serviceLock = new object();
        /// <summary>
        /// Makes HookEvents run once per service instance; UnhookEvents in OnDestroy clears it
        /// again.
        /// </summary>
        private bool isHooked = false;
        /// <summary>
        /// The currently held partial wake lock, or null; only AcquireWakeLock sets it and only
        /// ReleaseWakeLock clears it.
        /// </summary>
        private PowerManager.WakeLock wl;
        /// <summary>
        /// Backing store for the lazily built notificationIntent.
        /// </summary>
        private PendingIntent notificationIntentStore;
        /// <summary>
        /// Set on each heartbeat: -1 for a manual track, 0 with no position, and 1 to 3 by accuracy
        /// band.
        /// </summary>
        private int LastSignalStrengthLevel;
        /// <summary>
        /// Heartbeats since the last Start or wake-lock renewal; Tracker_OnHeartBeat renews the
        /// lock when it reaches 2700.
        /// </summary>
        private int heartBeatCount;

        /// <summary>
        /// Quick access synonym for <see cref="PrinerenApplication.Current"/>.
        /// </summary>
        private PrinerenApplication App
        {
            get
            {
                return PrinerenApplication.Current;
            }
        }

        /// <summary>
        /// Quick access synonym for <see cref="PrinerenApplication.Current.AppEnvironmentService"/>.
        /// </summary>
        private AppEnvironmentService AppEnvironmentService
        {
            get
            {
                return this.App.AppEnvironmentService;
            }
        }

        /// <summary>
        /// Noticiation intent for the VEZMA service (shows the dashboard activity).
        /// </summary>
        private PendingIntent notificationIntent
        {
            get
            {
                // Built once and then cached; CancelCurrent replaces any earlier pending intent
                // with request code 0 for the dashboard.
                if (notificationIntentStore == null)
                {
                    Intent notificationIntent = new Intent(this, typeof(DashboardActivity));
                    notificationIntent.PutExtra("navigateTo", 1); // move to the tracker view
                    notificationIntent.AddFlags(ActivityFlags.ClearTop); // needed for already opened dashboards
                    notificationIntent.AddFlags(ActivityFlags.NewTask); // needed when coming from background (i.e. the dashboard does not appear at all)
                    this.notificationIntentStore = PendingIntent.GetActivity(this, 0, notificationIntent, PendingIntentFlags.CancelCurrent);
                }
                return this.notificationIntentStore;
            }
        }

        /// <summary>
        /// Reads the command extra and fires corresponding methods.
        /// </summary>
        public override StartCommandResult OnStartCommand(Android.Content.Intent intent, StartCommandFlags flags, int startId)
        {
            // Events are hooked on the first command of any kind, including a system restart with
            // a null intent, before anything is dispatched.
            if (!this.isHooked)
            {
                this.HookEvents();
            }

            // Android passes a null intent when it recreates a sticky service it had killed; the
            // service then keeps its current state and stays sticky.
            if (intent == null)
            {
                // Repeat current state
                return StartCommandResult.Sticky;
            }

            // The command number is the contract with PrinerenServiceProxy: 1 app start, 2 start, 3
            // stop, 4 manual sync, 5 sign-on, 6 sign-out, 7 Bluetooth connected, 8 Bluetooth
            // disconnected. A missing extra reads as 0 and falls to the default branch.
            int intentCommand = intent.GetIntExtra(DroidConstants.TrackerCommandExtraName, default(int));

            switch (intentCommand)
            {
                case 1:
                    OnApplicationStart();
                    break;
                case 2:
                    // The reason travels as an int and is cast back; a missing extra reads as 0.
                    Briveren.Data.General.StartStopReason startReason = (Briveren.Data.General.StartStopReason)intent.GetIntExtra("StartStopReason", 0);
                    string startReasonInfo = intent.GetStringExtra("StartStopReasonInfo");
                    // disregard dupliciate start trigger
                    if (startReason == StartStopReason.Bluetooth || startReason == StartStopReason.GroundTransportation)
                    {
                        // An automatic start is dropped only while tracking is running and the
                        // current trip was itself started by Bluetooth or ground transportation.
                        // For example, a Bluetooth start during a GroundTransportation trip hits
                        // the break below, so neither Start nor the sound runs. A manual start, or
                        // any start while not tracking, proceeds.
                        if (AppEnvironmentService.AppTrackingAndCommunicationStatus == AppTrackingAndCommunicationStatus.TrackingAndConnected)
                        {
                            if (AppEnvironmentService?.Tracker?.CurrentTrackGroup?.TrackGroupInfo != null)
                            {
                                var receivedStartReason = this.AppEnvironmentService.Tracker.CurrentTrackGroup.TrackGroupInfo.StartReason;
                                if (receivedStartReason == StartStopReason.Bluetooth || receivedStartReason == StartStopReason.GroundTransportation)
                                {
                                    // Leaves the switch without starting, so the method still
                                    // returns Sticky.
                                    break;
                                }
                            }
                        }
                    }

                    Start(startReason, startReasonInfo);
                    // PLAY SOUND
                    if (startReason == StartStopReason.Bluetooth || startReason == StartStopReason.GroundTransportation)
                    {
                        try
                        {
                            // The sound plays only for automatic starts; any exception from the
                            // ringtone service is swallowed so it cannot abort the command after
                            // Start has run.
                            var uri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
                            Ringtone r = RingtoneManager.GetRingtone(this, uri);
                            r?.Play(); // possible RingtoneManagerDeadException;
                        }
                        catch (Exception) { }
                    }
                    break;
                case 3:
                    Briveren.Data.General.StartStopReason stopReason = (Briveren.Data.General.StartStopReason)intent.GetIntExtra("StartStopReason", 0);
                    string stopReasonInfo = intent.GetStringExtra("StartStopReasonInfo");
                    // Bluetooth and ground-transportation stops apply only to a trip started for
                    // the same reason, so a Bluetooth disconnect cannot end a trip started from
                    // the app button. Any other reason stops the trip unconditionally.
                    if (stopReason == StartStopReason.Bluetooth)
                    {
                        // disregard duplicate stop trigger
                        if (AppEnvironmentService?.Tracker?.CurrentTrackGroup?.TrackGroupInfo != null
                            && AppEnvironmentService.Tracker.CurrentTrackGroup.TrackGroupInfo.StartReason == StartStopReason.Bluetooth)
                        {
                            Stop(stopReason, stopReasonInfo);
                        }
                    }
                    else if (stopReason == StartStopReason.GroundTransportation)
                    {
                        // disregard duplicate stop trigger
                        if (AppEnvironmentService?.Tracker?.CurrentTrackGroup?.TrackGroupInfo != null
                            && AppEnvironmentService.Tracker.CurrentTrackGroup.TrackGroupInfo.StartReason == StartStopReason.GroundTransportation)
                        {
                            Stop(stopReason, stopReasonInfo);
                        }
                    }
                    else
                    {
                        Stop(stopReason, stopReasonInfo);
                    }
                    break;
                case 4:
                    DoManualSync();
                    break;
                case 5:
                    // Extras mirror those written by PrinerenServiceProxy.HandleSignedOn; missing
                    // numeric extras read as 0 and missing strings or arrays read as null.
                    var sessionToken = intent.GetLongExtra("sessionToken", 0);
                    var email = intent.GetStringExtra("email");
                    var accountClientId = intent.GetIntExtra("accountClientId", 0);
                    var companyName = intent.GetStringExtra("companyName");
                    var encryptionKey = intent.GetByteArrayExtra("encryptionKey");
                    // new Guid throws when the extra is missing or is not 16 bytes, so a sign-on
                    // intent must always carry accountId as written by
                    // PrinerenServiceProxy.HandleSignedOn.
                    var accountId = new Guid(intent.GetByteArrayExtra("accountId"));
                    HandleSignedOn(sessionToken, email, accountClientId, companyName, encryptionKey, accountId);
                    break;
                case 6:
                    HandleSignedOut();
                    break;
                case 7:
                    // The address is also passed on as the start or stop reason info, and it is
                    // the key suffix for the connector preferences.
                    string connectedBtAddr = intent.GetStringExtra("btaddr");
                    string connectedBtName = intent.GetStringExtra("btname");
                    HandleBluetoothConnected(connectedBtAddr, connectedBtName);
                    break;
                case 8:
                    string disconnectedBtAddr = intent.GetStringExtra("btaddr");
                    string disconnectedBtName = intent.GetStringExtra("btname");
                    HandleBluetoothDisconnected(disconnectedBtAddr, disconnectedBtName);
                    break;
                default:
                    // A missing or unknown command (0 or above 8) returns the base Service result
                    // instead of Sticky.
                    return base.OnStartCommand(intent, flags, startId);
            }
            // Sticky asks Android to recreate the service after killing it, which delivers the
            // null intent handled above.
            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// Attaches various events from <see cref="Tracker"/> and <see cref="CommunicationManager"/>.
        /// </summary>
        private void HookEvents()
        {
            // Tracker and CommunicationManager events are static, so these handlers stay attached,
            // and keep this instance referenced, until UnhookEvents removes them.
            Tracker.OnHeartBeat += Tracker_OnHeartBeat;
            CommunicationManager.InSyncWithServer += CommunicationManager_InSyncWithServer;
            CommunicationManager.OnWillNotConnect += CheckIfServiceNecessery;
            CommunicationManager.OnConnectionPrematureDisconnected += CommunicationManager_OnConnectionPrematureDisconnected;
            // Refused connections reuse the premature-disconnect handler, since both only trigger
            // CheckIfServiceNecessery.
            CommunicationManager.OnConnectionRefused += CommunicationManager_OnConnectionPrematureDisconnected;
            this.AppEnvironmentService.OnStartStopCompleted += AppEnvironmentService_OnStartStopCompleted;
            this.isHooked = true;
        }

        /// <summary>
        /// Detached various events from <see cref="Tracker"/> and <see cref="CommunicationManager"/>.
        /// </summary>
        private void UnhookEvents()
        {
            Tracker.OnHeartBeat -= Tracker_OnHeartBeat;
            CommunicationManager.InSyncWithServer -= CommunicationManager_InSyncWithServer;
            CommunicationManager.OnWillNotConnect -= CheckIfServiceNecessery;
            CommunicationManager.OnConnectionPrematureDisconnected -= CommunicationManager_OnConnectionPrematureDisconnected;
            CommunicationManager.OnConnectionRefused -= CommunicationManager_OnConnectionPrematureDisconnected;
            this.AppEnvironmentService.OnStartStopCompleted -= AppEnvironmentService_OnStartStopCompleted;
            this.isHooked = false;
        }

        #region event handlers

        private void AppEnvironmentService_OnStartStopCompleted(bool stopped)
        {
            // The stopped flag is not used; CheckIfServiceNecessery reads the current status
            // itself.
            this.CheckIfServiceNecessery();
        }

        private void CommunicationManager_OnConnectionPrematureDisconnected(bool userTriggered)
        {
            this.CheckIfServiceNecessery();
        }

        private void CommunicationManager_InSyncWithServer(bool userTriggered, DateTime time)
        {
            this.CheckIfServiceNecessery();
        }

        #endregion event handlers

        /// <summary>
        /// Shuts the service down if it is not nessecery to run.
        /// </summary>
        private void CheckIfServiceNecessery()
        {
            var appStatus = AppEnvironmentService.GetAppStatus();

            // StopSelf only asks Android to end the service; the checks below still run in this
            // call.
            if (appStatus.Session == null)
            {
                this.StopSelf();
            }

            lock (PrinerenService.serviceLock)
            {
                AppTrackingAndCommunicationStatus appTrackingAndCommunicationStatus = this.AppEnvironmentService.AppTrackingAndCommunicationStatus;
                ReverseGeocodingManagerStatus reverseGeocodingManagerStatus = ReverseGeocodingManager.ReverseGeocodingManagerStatus;

                // Foreground and the wake lock are refreshed here so that, once the tracker has
                // stopped, the service leaves the foreground and releases its lock before a
                // possible StopSelf.
                if (AppEnvironmentService.Tracker == null || AppEnvironmentService.Tracker.Stopped)
                {
                    // put to foreground before possible stop
                    this.RefreshPriorityAndNotification();
                }

                // The service stops only when all of these hold: the app status is stopped and the
                // tracking status is not Tracking, reverse geocoding is Idle or NoProviderSet, and
                // no track-position task is in progress. Otherwise it keeps running until a later
                // event or the delayed check from Stop tries again.
                if (AppEnvironmentService.GetAppStatus().Stopped && appTrackingAndCommunicationStatus != AppTrackingAndCommunicationStatus.Tracking)
                {
                    // once stopped, keep running if background activity is running (in the rare case the app process for some reason would not be terminated during stop)
                    if (reverseGeocodingManagerStatus == ReverseGeocodingManagerStatus.Idle ||
                        reverseGeocodingManagerStatus == ReverseGeocodingManagerStatus.NoProviderSet)
                    {
                        if (!AppEnvironmentService.TrackPositionTaskManager.IsInProgress())
                        {
                            StopSelf();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles sign-on command.
        /// </summary>
        private void HandleSignedOn(long sessionToken, string email, int accountClientId, string companyName, byte[] encryptionKey, Guid accountId)
        {
            // The environment is updated first, so RefreshAccountIdInAndroidPreferences reads the
            // new session and stores its client id.
            this.AppEnvironmentService.HandleSignedOn(sessionToken, email, accountClientId, companyName, encryptionKey, accountId);
            PrinerenApplication.Current.RefreshAccountIdInAndroidPreferences();
        }

        /// <summary>
        /// Handles sign-ou command.
        /// </summary>
        private void HandleSignedOut()
        {
            // Sign-out is applied before both refreshes. If no session remains,
            // RefreshPriorityAndNotification returns early and the account-id refresh removes
            // "AccountId".
            this.AppEnvironmentService.HandleSignOut();
            this.RefreshPriorityAndNotification();
            PrinerenApplication.Current.RefreshAccountIdInAndroidPreferences();
        }

        /// <summary>
        /// Handles manual sync command.
        /// </summary>
        private void DoManualSync()
        {
            this.AppEnvironmentService.DoManualSync();
        }

        /// <summary>
        /// Handles application start command.
        /// </summary>
        private void OnApplicationStart()
        {
            // Puts the service into the foreground with a wake lock if tracking is running, or out
            // of it if stopped.
            this.RefreshPriorityAndNotification();
        }

        /// <summary>
        /// Handles tracking start command.
        /// </summary>
        private void Start(StartStopReason startReason, string startReasonInfo)
        {
            // Resetting the count restarts the 2700-heartbeat wake-lock renewal cycle for the new
            // trip.
            this.heartBeatCount = 0;
            // The false argument marks a start; Stop passes true with the same signature.
            AppEnvironmentService.SetToStartStopStatus(false, startReason, startReasonInfo);
            this.RefreshPriorityAndNotification();
        }

        /// <summary>
        /// Handles tracking stop command.
        /// </summary>
        private void Stop(StartStopReason stopReason, string stopReasonInfo)
        {
            AppEnvironmentService.SetToStartStopStatus(true, stopReason, stopReasonInfo);
            // The service is not stopped right away; four minutes later CheckIfServiceNecessery
            // decides, by which time reverse geocoding or position tasks that it waits on may have
            // finished.
            DelayExecution(TimeSpan.FromMinutes(4), () => CheckIfServiceNecessery());
        }

        /// <summary>
        /// Executest after a specific H time.
        /// </summary>
        /// <param name="delay">Timespan to wait</param>
        /// <param name="action">Action to process after the timespan</param>
        public static void DelayExecution(TimeSpan delay, Action action)
        {
            // timer is declared first so the callback can dispose its own Timer; a period of -1 ms
            // disables repetition, so the action runs once on a thread-pool thread after the
            // delay.
            Timer timer = null;
            var context = SynchronizationContext.Current;
            timer = new Timer(ignore =>
            {
                timer.Dispose();
                action();
            }, null, delay, TimeSpan.FromMilliseconds(-1));
        }

        /// <summary>
        /// Updates service status label in the ntofication system bar.
        /// </summary>
        /// <param name="sender">Tracker sending new coordinates out</param>
        /// <param name="point">Track point with possibly updated coordinates information</param>
        private void Tracker_OnHeartBeat(Tracker sender, TrackPoint point)
        {
            // When the count reaches 2700 since Start or the last renewal, the partial wake lock
            // is released and a new one is acquired; any exception is ignored.
            if (this.heartBeatCount == 2700)
            {
                try
                {
                    PowerManager pm = (PowerManager)this.GetSystemService(Context.PowerService);
                    this.ReleaseWakeLock();
                    this.AcquireWakeLock(pm);
                    this.heartBeatCount = 0;
                }
                catch
                {
                }
            }

            this.heartBeatCount++;

            lock (PrinerenService.serviceLock)
            {
                // The group is read inside the lock so the icon, the texts and the stored level
                // all come from the same track group.
                TrackGroup group = sender.CurrentTrackGroup;

                int temporalSignalStrengthLevel;
                int iconId;

                // Manual tracks show the unknown icon and level -1, whatever the position is.
                if (group != null && group.TrackOrigin == TrackOrigin.ManualTrack)
                {
                    temporalSignalStrengthLevel = -1;
                    iconId = Resource.Drawable.sb_unknown;
                }
                else
                {
                    Position lastKnownPosition = AppEnvironmentService.Instance.MainLocationWatcher.LastKnownPosition;

                    // Bands by HorizontalAccuracy: no position gives level 0, above 100 gives 1,
                    // above 20 up to 100 gives 2, and 20 or less gives 3. For example, 45 gives
                    // level 2 and the medium icon.
                    if (lastKnownPosition == null)
                    {
                        temporalSignalStrengthLevel = 0;
                        iconId = Resource.Drawable.sb_no_signal;
                    }
                    else if (lastKnownPosition.HorizontalAccuracy > 100)
                    {
                        temporalSignalStrengthLevel = 1;
                        iconId = Resource.Drawable.sb_poor_signal;
                    }
                    else if (lastKnownPosition.HorizontalAccuracy > 20)
                    {
                        temporalSignalStrengthLevel = 2;
                        iconId = Resource.Drawable.sb_medium_signal;
                    }
                    else
                    {
                        temporalSignalStrengthLevel = 3;
                        iconId = Resource.Drawable.sb_full_signal;
                    }
                }

                // Without a track group the notification shows only the app name and empty text.
                string groupName = String.Empty;
                string durationInHours = String.Empty;
                string distance = String.Empty;

                // default notification info
                string notificationAppName = "VEZMA Tracker";
                string notificationText = String.Empty;

                if (group != null)
                {
                    groupName = group.Name;

                    // A null duration or distance is shown as 0.
                    durationInHours = group.DurationInSeconds.GetValueOrDefault().ToHourMinuteSecondFormat() + " h";

                    MeasurementUnitsEnum mUnitSyste = AppEnvironmentService.Instance.GetAppSettings().RegionalSettings.MeasurementUnit;
                    DistanceUnit dUnit = Measurement.GetDistanceUnit(mUnitSyste, UnitLevel.Large);

                    // Distance is converted from meters to the large unit of the user's
                    // measurement system and formatted with one decimal, followed by that unit's
                    // text.
                    distance = Measurement.ConvertDistance(group.Distance.GetValueOrDefault(), DistanceUnit.Meter, dUnit).ToString("N1") +
                        Measurement.GetDistanceUnitText(mUnitSyste, UnitLevel.Large, false);

                    if (group.TrackOrigin == TrackOrigin.VehicleTracking)
                    {
                        // Only vehicle and manual tracks fill the text; any other origin keeps the
                        // plain app name with empty text.
                        notificationAppName += (" - " + i18n.Data_TrackOrigin_MobileAppGpsTracking);
                        notificationText = String.Format("{0}, {1} - {2}", durationInHours, distance, groupName);
                    }
                    else if (group.TrackOrigin == TrackOrigin.ManualTrack)
                    {
                        notificationAppName += (" - " + i18n.Data_TrackOrigin_MobileAppNonGpsTracking);
                        notificationText = String.Format("{0} - {1}", durationInHours, groupName);
                    }
                }

                // Posts with id 10, the same id passed to StartForeground, so each heartbeat
                // replaces the foreground notification instead of adding another.
                using (NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService))
                using (Notification n = new Notification(iconId, "Tracking", 0))
                {
                    // VEZMA Tracker - GPS Tracking
                    // 11:12:20, 66.7 km, Western Highway
                    n.SetLatestEventInfo(this, notificationAppName, notificationText, this.notificationIntent);
                    notificationManager.Notify(10, n);
                }

                this.LastSignalStrengthLevel = temporalSignalStrengthLevel;
            }
        }

        /// <summary>
        /// STarts/stops the wake lock for background activity.
        /// </summary>
        private void RefreshPriorityAndNotification()
        {
            // Without a session nothing changes: the service neither enters the foreground nor
            // touches its wake lock.
            if (AppEnvironmentService.GetAppStatus().Session == null)
            {
                return;
            }

            lock (PrinerenService.serviceLock)
            {
                if (AppEnvironmentService.GetAppStatus().Stopped)
                {
                    // Passing true also removes the foreground notification.
                    this.StopForeground(true);
                    this.ReleaseWakeLock();
                }
                else
                {
                    PowerManager pm = (PowerManager)this.GetSystemService(Context.PowerService);
                    // Any previous lock is released first, so this service holds at most one wake
                    // lock.
                    this.ReleaseWakeLock();
                    this.AcquireWakeLock(pm);
                    // A blank notification with id 10 is shown until the next heartbeat replaces
                    // it with tracking details.
                    Notification notification = new Notification();
                    this.StartForeground(10, notification);
                }
            }
        }

        /// <summary>
        /// Acquires partial CPU wake lock.
        /// </summary>
        /// <param name="pm">Android power manager</param>
        private void AcquireWakeLock(PowerManager pm)
        {
            // Prevent the device's CPU from powering down while we're doing long-running operations.

            this.wl = pm.NewWakeLock(WakeLockFlags.Partial, "tracking cpu wake lock");
            this.wl.Acquire();
        }

        /// <summary>
        /// Releases partial CPU wake lock.
        /// </summary>
        private void ReleaseWakeLock()
        {
            if (this.wl != null)
            {
                // IsHeld is checked because Android throws when releasing a lock that is not held;
                // with no lock the method does nothing.
                if (this.wl.IsHeld)
                {
                    this.wl.Release();
                }
                this.wl.Dispose();
                this.wl = null;
            }
        }

        /// <summary>
        /// Handles Bluetooth connection.
        /// </summary>
        /// <param name="address">Bluetooth device address</param>
        /// <param name="name">Bluetooth device name</param>
        private void HandleBluetoothConnected(string address, string name)
        {
            // Auto-start needs a session, a stored account id above 0, the per-account
            // IsAutoStartEnabled flag, and a true flag under "Bluetooth" plus the address. Any
            // missing condition returns without starting. For address X the keys read are
            // BluetoothX, BluetoothXStartParameterTypeId and BluetoothXStartParameterVehicleId.
            if (AppEnvironmentService.Instance.CurrentSession == null)
            {
                return;
            }

            using (ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(PrinerenApplication.Current))
            {
                int accountId = preferences.GetInt("AccountId", -1);

                if (accountId <= 0)
                {
                    return;
                }

                // read the info from the local preferences of the app
                using (ISharedPreferences connectorPreferences = this.App.GetSharedPreferences(accountId.ToString(), 0))
                {
                    bool isAutoStartEnabled = connectorPreferences.GetBoolean("IsAutoStartEnabled", false);
                    if (!isAutoStartEnabled)
                    {
                        // Connector configuration disabled
                        return;
                    }

                    string connectorKey = "Bluetooth" + address;

                    bool isConnectorEnabled = connectorPreferences.GetBoolean(connectorKey, false);
                    if (!isConnectorEnabled)
                    {
                        // Connector not enabled
                        return;
                    }

                    int startParameterTypeId = connectorPreferences.GetInt("Bluetooth" + address + "StartParameterTypeId", 0);

                    int startParameterVehicleId = -1;
                    // Type 1 selects a vehicle, and only a positive stored id becomes
                    // CurrentAssetId; any other type leaves the current asset unchanged.
                    if (startParameterTypeId == 1)
                    {
                        startParameterVehicleId = connectorPreferences.GetInt("Bluetooth" + address + "StartParameterVehicleId", -1);
                        if (startParameterVehicleId > 0)
                        {
                            AppEnvironmentService.Instance.CurrentAssetId = startParameterVehicleId;
                        }
                    }

                    Toast.MakeText(this, string.Format(i18n.AutoStart_BluetoothConnected_Message, name), ToastLength.Long).Show();
                    // Calls Start directly rather than through OnStartCommand, so the
                    // duplicate-start check and the notification sound there do not apply.
                    this.Start(StartStopReason.Bluetooth, address);
                }
            }
        }

        /// <summary>
        /// Handles Bluetooth disconnection.
        /// </summary>
        /// <param name="address">Bluetooth device address</param>
        /// <param name="name">Bluetooth device name</param>
        private void HandleBluetoothDisconnected(string address, string name)
        {
            if (AppEnvironmentService.Instance.CurrentSession == null)
            {
                return;
            }

            using (ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(PrinerenApplication.Current))
            {
                int accountId = preferences.GetInt("AccountId", -1);

                if (accountId <= 0)
                {
                    return;
                }

                // read the info from the local preferences of the app
                using (ISharedPreferences connectorPreferences = this.App.GetSharedPreferences(accountId.ToString(), 0))
                {
                    // Reads the same IsAutoStartEnabled flag as the connect path, so one setting
                    // enables both automatic start and automatic stop.
                    bool isAutoStopEnabled = connectorPreferences.GetBoolean("IsAutoStartEnabled", false);

                    if (!isAutoStopEnabled)
                    {
                        // Connector configuration disabled
                        return;
                    }

                    string connectorKey = "Bluetooth" + address;

                    bool isConnectorEnabled = connectorPreferences.GetBoolean(connectorKey, false);
                    if (!isConnectorEnabled)
                    {
                        // Connector not enabled
                        return;
                    }

                    // The toast is shown once the connector checks pass, even when the trip
                    // condition below prevents the stop.
                    Toast.MakeText(this, string.Format(i18n.AutoStart_BluetoothDisconnected_Message, name), ToastLength.Long).Show();
                    // Like the command 3 path, this stop applies only when the current trip was
                    // started by Bluetooth.
                    if (AppEnvironmentService?.Tracker?.CurrentTrackGroup?.TrackGroupInfo != null
                        && AppEnvironmentService.Tracker.CurrentTrackGroup.TrackGroupInfo.StartReason == StartStopReason.Bluetooth)
                    {
                        this.Stop(StartStopReason.Bluetooth, address);
                    }
                }
            }
        }

        /// <summary>
        /// Main clean-up when the service is over; not guaranteed to be executed;
        /// </summary>
        public override void OnDestroy()
        {
            // Holding the shared lock keeps heartbeat and check handlers from changing the
            // foreground state or wake lock while they are torn down.
            lock (PrinerenService.serviceLock)
            {
                // let the service go back to background
                this.StopForeground(true);
                // free locks first
                this.ReleaseWakeLock();
                // unhook events after
                this.UnhookEvents();

                base.OnDestroy();
            }
        }

        /// <summary>
        /// Not needed.
        /// </summary>
        /// <param name="intent">Intent</param>
        public override IBinder OnBind(Intent intent)
        {
            // Returning null means clients can only start this service, not bind to it.
            return null;
        }
    }
}
