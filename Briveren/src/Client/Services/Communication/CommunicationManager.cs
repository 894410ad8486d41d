/*
 * Manages the client's connection to the sync server. Settings, session and sync-speed changes are
 * turned into a connection mode, and a connect attempt then starts on a background task or a
 * one-shot timer. Connecting goes through a MessagingLayer. Its events report authorization, sync,
 * refusal and disconnection back to this class. The handlers update a status shared by all
 * instances, publish a localized status message, and either disconnect after sync or schedule a
 * retry that rotates among three endpoints with a growing delay. Public entry points take
 * mainLock, while the refused, disconnected and authorized handlers take
 * communicationManagerStatusLock.
 */
using System;
using System.Threading;
using Briveren.Client.Data.General;
using Briveren.Client.Data.Settings;
using Briveren.Client.Localization;
using Briveren.Client.PlatformSpecific.Abstract;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Logging;
using Briveren.Client.Services.Services;
using Briveren.CloudPlatform;
using Briveren.Data.General;

namespace Briveren.Client.Services.Communication
{
	public class CommunicationManager : IDisposable
	{
		private IDeviceInformation deviceInformation = null;
		private MessagingLayer messagingLayer;
		private Session session;
		private SyncMode preferredSyncMode;
		private bool syncOnWifiOnly;
		private ClientConnectionMode connectionMode;
		private bool forceSync;
		/// <summary>
		/// Countdown state for the status timer: the format still containing {:time:} and the
		/// remaining milliseconds; a null time means no countdown is pending.
		/// </summary>
		private string nextStatusMessageFormat = null;
		private int? nextStatusMessageTime = null;
		/// <summary>
		/// Set by DoManualSync and passed along with the next sync, refusal or premature-disconnect
		/// notification, after which it is cleared.
		/// </summary>
		private bool userTriggered = false;
		private long installationId;
		private readonly Tracker tracker;

		public delegate void OnNewCommunicationManagerMessageHandler(string text);

		public static event OnNewCommunicationManagerMessageHandler OnNewCommunicationManagerMessage;

		public static string LastSyncStatusMessage { get; private set; }

		public bool Stopped { get; set; }

		public bool SlowSync { get; set; }

		/// <summary>
		/// Static, so it is shared by every instance; each constructor resets it to NotConnected.
		/// </summary>
		public static CommunicationManagerStatus CommunicationManagerStatus { get; private set; }

		private object mainLock = new object();
		private object communicationManagerStatusLock = new object();

		public CommunicationManager(Session session, CommunicationSettings settings, long installationId, Tracker tracker)
		{
			lock (communicationManagerStatusLock)
				CommunicationManagerStatus = CommunicationManagerStatus.NotConnected;

			this.session = session;
			connectionMode = ClientConnectionMode.AlwaysOn;
			forceSync = false;
			preferredSyncMode = settings.PreferredSyncMode;
			syncOnWifiOnly = settings.SyncOnWifiOnly;
			this.installationId = installationId;
			this.tracker = tracker;

			messagingLayer = new MessagingLayer(32768, this.session, this.tracker);
			messagingLayer.InSyncWithServer += MessagingLayerInSync;
			messagingLayer.OnDisconnectedFromServer += MessagingLayerOnDisconnectedFromServer;
			messagingLayer.OnConnectionRefused += MessagingLayerOnConnectionRefused;
			messagingLayer.OnAuthorizationFailed += MessagingLayerOnAuthorizationFailed;
			messagingLayer.OnConnectionAuthorized += MessagingLayerOnConnectionAuthorized;

			SetupConnectTimer();
			SetupStatusMessageTimer();
		}

		public delegate void InSyncWithServerHandler(bool userTriggered, DateTime time);

		public static event InSyncWithServerHandler InSyncWithServer;

		public delegate void OnWillNotConnectHandler();

		public static event OnWillNotConnectHandler OnWillNotConnect;

		public delegate void OnConnectionRefusedHandler(bool userTriggered);

		public static event OnConnectionRefusedHandler OnConnectionRefused;

		public delegate void OnConnectionPrematureDisconnectedHandler(bool userTriggered);

		public static event OnConnectionPrematureDisconnectedHandler OnConnectionPrematureDisconnected;

		public delegate void OnSessionLostHandler();

		public event OnSessionLostHandler OnSessionLost;

		public IDeviceInformation DeviceInformation
		{
			get
			{
				// Resolved on first access and cached for later calls.
				return deviceInformation ?? (deviceInformation = SimpleDependencyResolver.Resolve<IDeviceInformation>());
			}
		}

		public DateTime LastInSyncTime { get; set; }

		/// <summary>
		/// Acts only when the billing status is User: it forces TrackingData as the preferred mode,
		/// saves that to the app settings, and recomputes the connection mode. Any other status
		/// leaves everything unchanged.
		/// </summary>
		public void RefreshSyncOptionsAvailability()
		{
			lock (mainLock)
			{
				CommunicationSettings communicationSettings = AppEnvironmentService.Instance.CommunicationSettings;
				if (BriverenRepositoryService.CurrentBillingStatus == BillingStatus.User)
				{
					if (communicationSettings.PreferredSyncMode != SyncMode.TrackingData)
					{
						communicationSettings.PreferredSyncMode = SyncMode.TrackingData;
						AppEnvironmentService.Instance.CommunicationSettings = communicationSettings;

						preferredSyncMode = SyncMode.TrackingData;
					}

					CheckEnvironmentAndSetParameters();
				}
			}
		}

		public void HandleCommunicationSettingsChanged(CommunicationSettings settings)
		{
			lock (mainLock)
			{
				StopConnectTimer();

				// Switching into TrackingData while no transfer is running clears the status text
				// and drops the connection; an active transfer is left to finish.
				if (!forceSync && preferredSyncMode != SyncMode.TrackingData && settings.PreferredSyncMode == SyncMode.TrackingData)
				{
					if (!messagingLayer.IsReceivingOrSendingData())
					{
						UpdateSyncStatusMessage(string.Empty, null);
						Disconnect();
					}
				}

				// Wifi-only sync off wifi also disconnects, but only when idle and not forced.
				if (!forceSync && settings.SyncOnWifiOnly && settings.PreferredSyncMode != SyncMode.TrackingData)
				{
					if (!DeviceInformation.IsOnWifi)
					{
						if (!messagingLayer.IsReceivingOrSendingData())
						{
							Disconnect();
						}
					}
				}

				preferredSyncMode = settings.PreferredSyncMode;
				syncOnWifiOnly = settings.SyncOnWifiOnly;

				CheckEnvironmentAndSetParameters();

				// The connect attempt runs on another task, so this call returns without waiting
				// for the login.
				TaskHelper.StartNew(() => ConnectIfShould());
			}
		}

		public void HandleSessionChanged(Session session)
		{
			lock (mainLock)
			{
				forceSync = false;

				this.session = session;

				CheckEnvironmentAndSetParameters();

				TaskHelper.StartNew(() => ConnectIfShould());
			}
		}

		/// <summary>
		/// Back-off step counter for GetNextSleepTime; reset by DoManualSync and on authorization.
		/// </summary>
		int connectionRetries = 0;

		public void DoManualSync(bool forceSync, bool userTriggered = false)
		{
			lock (mainLock)
			{
				Log.Information("Do Manual Sync 1");

				// forceSync bypasses the wifi-only check and the TrackingData/None refusal until
				// Disconnect, a session change or a speed change clears it.
				this.forceSync = forceSync;

				connectionRetries = 0;

				this.userTriggered = userTriggered;

				CheckEnvironmentAndSetParameters();

				Log.Information("Do Manual Sync 2");

				TaskHelper.StartNew(() => ConnectIfShould());
			}
		}

		public void Stop()
		{
			lock (mainLock)
			{
				Disconnect();

				StopConnectTimer();

				// While set, ConnectIfShould refuses to connect; only SetSyncSpeedMode clears it
				// again.
				Stopped = true;

				Log.Information("Stopped = true");
			}
		}

		public void SetSyncSpeedMode(bool slowSync)
		{
			lock (mainLock)
			{
				forceSync = false;
				Stopped = false;

				SlowSync = slowSync;

				CheckEnvironmentAndSetParameters();

				TaskHelper.StartNew(() => ConnectIfShould());
			}
		}

		/// <summary>
		/// Set by Disconnect and by authorization failure so the resulting refused or disconnected
		/// event schedules no retry; cleared when a new login starts.
		/// </summary>
		bool stopping = false;

		public void Disconnect()
		{
			lock (mainLock)
			{
				forceSync = false;
				stopping = true;
				messagingLayer.Disconnect();
			}
		}

		/// <summary>
		/// Ranges 1 to 3 and advances after each refusal or unexpected disconnect; any other value
		/// maps to endpoint 1.
		/// </summary>
		int endPointIndex = 1;

		private void GetServerEndpoint(out string host, out int port)
		{
			switch (endPointIndex)
			{
				case 1:
					host = Constants.ServerHost1;
					port = Constants.ServerPort1;
					break;
				case 2:
					host = Constants.ServerHost2;
					port = Constants.ServerPort2;
					break;
				case 3:
					host = Constants.ServerHost3;
					port = Constants.ServerPort3;
					break;
				default:
					host = Constants.ServerHost1;
					port = Constants.ServerPort1;
					break;
			}
		}

		/// <summary>
		/// Computes connectionMode without taking a lock itself; the public callers already hold
		/// mainLock. A missing session or an AccounClientId of 0 yields None. Wifi-only sync off
		/// wifi also yields None unless forced or in TrackingData. Both cases drop an open
		/// connection.
		/// </summary>
		private void CheckEnvironmentAndSetParameters()
		{
			if (session == null || session.AccounClientId == 0)
			{
				connectionMode = ClientConnectionMode.None;

				if (messagingLayer.IsConnected)
					Disconnect();

				return;
			}

			if (!forceSync && syncOnWifiOnly && !DeviceInformation.IsOnWifi && preferredSyncMode != SyncMode.TrackingData)
			{
				connectionMode = ClientConnectionMode.None;

				if (messagingLayer.IsConnected)
					Disconnect();

				return;
			}

			// Automatic yields OnDemand on every branch; AlwaysOn, OnDemand and TrackingData map
			// to AlwaysOn, OnDemand and TrackingDataOnly.
			switch (preferredSyncMode)
			{
				case SyncMode.Automatic:
					if (SlowSync)
					{
						connectionMode = ClientConnectionMode.OnDemand;
					}
					else
					{
						if (DeviceInformation.IsOnPower)
						{
							connectionMode = ClientConnectionMode.OnDemand;
						}
						else
						{
							connectionMode = ClientConnectionMode.OnDemand;
						}
					}
					break;
				case SyncMode.AlwaysOn:
					connectionMode = ClientConnectionMode.AlwaysOn;
					break;
				case SyncMode.OnDemand:
					connectionMode = ClientConnectionMode.OnDemand;
					break;
				case SyncMode.TrackingData:
					connectionMode = ClientConnectionMode.TrackingDataOnly;
					break;
			}
		}

		private Timer connectTimer;

		private void SetupConnectTimer()
		{
			if (connectTimer != null)
			{
				connectTimer.Dispose();
			}

			// Created with no due time, so it stays idle until ScheduleNextConnect arms it.
			connectTimer = new Timer(o => ConnectIfShould());
		}

		private Timer statusMessageTimer;

		private void SetupStatusMessageTimer()
		{
			if (statusMessageTimer != null)
			{
				statusMessageTimer.Dispose();
			}

			statusMessageTimer = new Timer(o =>
				{
					lock (mainLock)
					{
						if (nextStatusMessageTime.HasValue)
						{
							UpdateSyncStatusMessage(nextStatusMessageFormat, nextStatusMessageTime);
						}
					}
				}
			);
		}

		private void ScheduleNextSyncMessageUpdate()
		{
			// One-shot tick after one second; a period of -1 disables repeating.
			statusMessageTimer.Change(1000, -1);
		}

		/// <summary>
		/// A null time publishes format as is and cancels any countdown. With a time, {:time:} is
		/// replaced by whole seconds and a tick re-enters with one second less. For example, 5000
		/// shows 5, 4, 3 and 2 one second apart; the call with 1000 shows 1 and then at once
		/// publishes an empty message, ending the countdown.
		/// </summary>
		private void UpdateSyncStatusMessage(string format, int? time)
		{
			lock (mainLock)
			{
				if (time == null)
				{
					nextStatusMessageTime = null;

					LastSyncStatusMessage = format;

					FireOnNewCommunicationManagerMessage(format);
				}
				else
				{
					LastSyncStatusMessage = format.Replace("{:time:}", (time / 1000).ToString() + " " + i18n.Units_Second_Shortcut);
					FireOnNewCommunicationManagerMessage(LastSyncStatusMessage);

					nextStatusMessageFormat = format;

					nextStatusMessageTime = time;
					if (nextStatusMessageTime > 1000)
					{
						nextStatusMessageTime = nextStatusMessageTime - 1000;
					}
					else
					{
						nextStatusMessageTime = null;
						nextStatusMessageFormat = string.Empty;
						LastSyncStatusMessage = string.Empty;
						FireOnNewCommunicationManagerMessage(nextStatusMessageFormat);
					}

					ScheduleNextSyncMessageUpdate();
				}
			}
		}

		private void ScheduleNextConnect(int ms)
		{
			connectTimer.Change(ms, -1);
		}

		private void StopConnectTimer()
		{
			if (connectTimer != null)
			{
				Log.Information("Stopping connection timer");
				// Disables the timer without disposing it, so ScheduleNextConnect can arm it
				// again.
				connectTimer.Change(-1, -1);
			}
		}

		/// <summary>
		/// Returns false and raises OnWillNotConnect when there is no usable session, when Stopped
		/// is set, or, unless forced, when the mode is TrackingDataOnly or None. Otherwise it
		/// returns true, even if a connection already exists or is in progress.
		/// </summary>
		private bool ConnectIfShould()
		{
			if (session == null || session.AccounClientId == 0)
			{
				FireOnWillNotConnect();
				return false;
			}

			if (Stopped)
			{
				Log.Information("Should not connect - stopped");
				FireOnWillNotConnect();
				return false;
			}

			if (!forceSync)
			{
				if (connectionMode == ClientConnectionMode.TrackingDataOnly || connectionMode == ClientConnectionMode.None)
				{
					Log.Information("Should not connect");
					FireOnWillNotConnect();
					return false;
				}
			}

			lock (communicationManagerStatusLock)
			{
				// Checking and setting the shared status under one lock keeps two concurrent
				// attempts from both starting a login.
				if (!messagingLayer.IsConnected && CommunicationManagerStatus == CommunicationManagerStatus.NotConnected)
				{
					Log.Information("Hoping for connect");
					UpdateSyncStatusMessage(i18n.Services_Connecting, null);

					stopping = false;

					string host;
					int port;
					GetServerEndpoint(out host, out port);

					// The login is asynchronous; its outcome arrives later through the
					// messaging-layer events subscribed in the constructor.
					messagingLayer.DoLoginAsync(host, port, session, ClientConnectionMode.AlwaysOn, 6000, installationId, "Release_Google, 2018-05-19 18:03, rev. 1", "4.9.61");

					CommunicationManagerStatus = CommunicationManagerStatus.Connecting;
				}
				else
				{
					Log.Information("Already connected or connecting");
				}
			}

			return true;
		}

		/// <summary>
		/// Runs after each sync. TrackingDataOnly and None disconnect. AlwaysOn stays connected
		/// unless SlowSync is set. OnDemand disconnects and reconnects after 30 minutes (1,800,000
		/// ms) in slow mode, or after one minute otherwise.
		/// </summary>
		private void MessagingLayerInSync()
		{
			LastInSyncTime = DateTime.UtcNow;

			CheckEnvironmentAndSetParameters();

			switch (connectionMode)
			{
				case ClientConnectionMode.TrackingDataOnly:
					// Disconnect sets stopping, so the disconnect event it causes schedules no
					// retry; the connect timer alone decides the next attempt.
					Disconnect();
					UpdateSyncStatusMessage(i18n.Services_InSync, 5000);
					break;
				case ClientConnectionMode.AlwaysOn:
					if (SlowSync)
					{
						Disconnect();

						UpdateSyncStatusMessage(i18n.Services_InSync, 5000);

						ScheduleNextConnect(30 * 60 * 1000);
					}
					break;
				case ClientConnectionMode.OnDemand:
					if (SlowSync)
					{
						Disconnect();

						UpdateSyncStatusMessage(i18n.Services_InSync, 5000);

						ScheduleNextConnect(30 * 60 * 1000);
					}
					else
					{
						Disconnect();

						UpdateSyncStatusMessage(i18n.Services_InSync, 5000);

						ScheduleNextConnect(60 * 1000);
					}
					break;
				case ClientConnectionMode.None:
					Disconnect();
					break;
			}

			// The extra tracking-data message goes only to users with billing status User, and
			// only on syncs they started.
			if (userTriggered)
			{
				if (BriverenRepositoryService.CurrentBillingStatus == BillingStatus.User)
				{
					FireOnNewCommunicationManagerMessage(i18n.Services_SyncAlsoTrackingData);
				}
			}

			FireInSyncWithServer(userTriggered, LastInSyncTime);

			userTriggered = false;
		}

		private void MessagingLayerOnConnectionRefused()
		{
			lock (communicationManagerStatusLock)
			{
				UpdateSyncStatusMessage(i18n.Services_CannotReachServer, null);

				Log.Information("Connection manager - connection refused");

				FireOnConnectionRefused(userTriggered);
				
				CommunicationManagerStatus = CommunicationManagerStatus.NotConnected;

				CheckEnvironmentAndSetParameters();

				userTriggered = false;

				// Only an unexpected refusal moves to the next endpoint and retries; one following
				// our own Disconnect does not.
				if (!stopping)
				{
					endPointIndex = endPointIndex + 1;
					if (endPointIndex > 3)
					{
						endPointIndex = 1;
					}

					var sleepTime = GetNextSleepTime();
					UpdateSyncStatusMessage(i18n.Services_RetryingToSyncIn + " {:time:}", sleepTime);
					ScheduleNextConnect(sleepTime);
				}
			}
		}

		/// <summary>
		/// For retries 0 to 9 the delay is 1.5 raised to the retry count, truncated to whole
		/// seconds: 1, 1, 2, 3, 5, 7, 11, 17, 25 and 38 s. From the tenth retry on it stays at 180
		/// s, and the counter stops increasing.
		/// </summary>
		private int GetNextSleepTime()
		{
			var exponential = connectionRetries < 10 ? (int)Math.Pow(1.5, connectionRetries++) : 180;
			return exponential * 1000;
		}

		private void MessagingLayerOnDisconnectedFromServer()
		{
			lock (communicationManagerStatusLock)
			{
				CommunicationManagerStatus = CommunicationManagerStatus.NotConnected;

				CheckEnvironmentAndSetParameters();

				if (!stopping)
				{
					endPointIndex = endPointIndex + 1;
					if (endPointIndex > 3)
					{
						endPointIndex = 1;
					}

					FireOnConnectionPrematureDisconnected(userTriggered);

					userTriggered = false;

					var sleepTime = GetNextSleepTime();
					UpdateSyncStatusMessage(i18n.Services_RetryingConnectionIn + " {:time:}", sleepTime);
					ScheduleNextConnect(sleepTime);
				}
			}
		}

		/// <summary>
		/// Sets stopping so the disconnect that follows schedules no retry, then raises the
		/// per-instance OnSessionLost without taking a lock.
		/// </summary>
		private void MessagingLayerOnAuthorizationFailed()
		{
			stopping = true;

			if (OnSessionLost != null)
			{
				OnSessionLost();
			}
		}

		private void MessagingLayerOnConnectionAuthorized()
		{
			lock (communicationManagerStatusLock)
			{
				UpdateSyncStatusMessage(i18n.Services_ConnectedAndSyncing, null);
				
				CommunicationManagerStatus = CommunicationManagerStatus.Connected;

				// Resetting the counter makes the next failure start again at a 1 s delay.
				connectionRetries = 0;
			}
		}

		/// <summary>
		/// The handler is copied to a local first, so an unsubscribe between the null check and the
		/// call cannot leave a null delegate to invoke.
		/// </summary>
		private void FireInSyncWithServer(bool userTriggered, DateTime time)
		{
			var handler = InSyncWithServer;
			if (handler != null)
			{
				handler(userTriggered, time);
			}
		}

		private void FireOnNewCommunicationManagerMessage(string text)
		{
			var handler = OnNewCommunicationManagerMessage;
			if (handler != null)
			{
				handler(text);
			}
		}

		private static void FireOnConnectionRefused(bool userTriggered)
		{
			var handler = OnConnectionRefused;
			if (handler != null)
			{
				handler(userTriggered);
			}
		}

		private static void FireOnConnectionPrematureDisconnected(bool userTriggered)
		{
			var handler = OnConnectionPrematureDisconnected;
			if (handler != null)
			{
				handler(userTriggered);
			}
		}

		private static void FireOnWillNotConnect()
		{
			var handler = OnWillNotConnect;
			if (handler != null)
			{
				handler();
			}
		}

		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the messaging layer only when called from Dispose(); the finalizer passes false
		/// and releases nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (messagingLayer != null)
				{
					messagingLayer.Dispose();
				}
			}
		}

		~CommunicationManager()
		{
			Dispose(false);
		}
	}
}
