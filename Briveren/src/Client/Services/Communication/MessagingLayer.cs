/*
 * Connects the client to a server through a socket layer, packs messages from feature modules into
 * containers, and routes incoming containers back to those modules. Modules hand messages to
 * PushMessage, which queues them. SendFromQueue moves one container's worth into
 * messagesForSendOperation, which stays there until a generic response confirms it, so only one
 * unconfirmed batch is in flight at a time. Incoming data must first authorize the session; after
 * that it either confirms the pending batch or goes to every module, with a reply sent when the
 * server asks for one. After confirmations and sends, the class checks modules, the queue and
 * pending requests, and raises InSyncWithServer when nothing is outstanding.
 */
using Briveren.BriverenServer.Messages;
using Briveren.Client.Data.General;
using Briveren.Client.Services.Communication.Modules;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Db;
using Briveren.Client.Services.Logging;
using Briveren.Client.Services.Sockets;
using Briveren.CloudPlatform;
using Briveren.Data.Sync;
using Briveren.ServerBase.Main;
using Briveren.ServerBase.Messages;
using Briveren.Cyradex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;


namespace Briveren.Client.Services.Communication
{
    /// <summary>
    /// Also acts as the modules' source of the server's sync versions, through the
    /// ISyncParametersProvider methods at the end.
    /// </summary>
    public class MessagingLayer : IDisposable, ISyncParametersProvider
    {
        #region var

        /// <summary>
        /// Caps resends that are caused by the server reporting a decode failure. With 3, the
        /// resends made at counts 0, 1 and 2 go out, and the fourth request disconnects.
        /// </summary>
        private const int MAX_COMMUNICATION_RETRIES = 3;
        /// <summary>
        /// The bytes left for messages in one container once the overhead of an empty container is
        /// taken off. For example, a bufferSize of 1024 with a 40-byte empty container leaves 984.
        /// </summary>
        private readonly int containerUsableSpace;

        private readonly int bufferSize;

        /// <summary>
        /// The server's sync versions. Writing through the ServerSyncParameters property persists
        /// them and notifies modules; the authorization path writes this field directly, which
        /// skips both.
        /// </summary>
        private SyncParameters serverSyncParameters;

        private SocketLayer socketLayer;
        private AssetsModule assetsModule;
        private AccountsModule accountsModule;
        private TrackingModule trackingModule;
        private PlacesModule placesModule;
        private AttributesModule attributesModule;
        private SettingsModule settingsModule;

        private readonly List<FeatureModuleBase> featureModules = new List<FeatureModuleBase>();

        private int CommunicationRetries { get; set; }
        private int timeOutRetries = 0;

        private const int MAX_TIMEOUT_RETRIES = 3;

        public bool IsAuthorized { get; private set; }

        private object communicationContextLocker = new object();

        private readonly object sendWaitingMessagesLock = new object();
        private readonly object removeFromWaitingQueueLock = new object();
        /// <summary>
        /// Keeps the serialization and hand-off of one container together, so two sends are not
        /// interleaved.
        /// </summary>
        private readonly object sendDataLocker = new object();

        private readonly MessageQueue messageQueue = new MessageQueue();


        /// <summary>
        /// The batch that has been sent and is waiting for confirmation. Null means nothing is in
        /// flight, and SendFromQueue may then take the next batch.
        /// </summary>
        private MessageBase[] messagesForSendOperation = null;

        private readonly Tracker tracker;

        /// <summary>
        /// Holds the inverse of the last received container's MessageQueueEmpty flag. While the
        /// server reports more messages queued, the client is not considered in sync.
        /// </summary>
        private bool awaitingMoreMessages = false;

        /// <summary>
        /// Shared by receive processing and SendFromQueue, so that a batch is never dequeued while
        /// a received container is being handled.
        /// </summary>
        private object sendReceiveLock = new object();

        /// <summary>
        /// While true, PushMessage only queues. SocketLayerOnDataReceived flushes the queue once
        /// processing ends.
        /// </summary>
        private bool isProcessingReceivedData = false;

        /// <summary>
        /// Set when a module reports that it is not in sync. A module's OnSyncCheckCompleted then
        /// re-runs the check. Any new traffic clears it, so stale completions are ignored.
        /// </summary>
        private bool awaitingModuleSyncCheckCompletition = false;

        /// <summary>
        /// The pending login message, held between DoLoginAsync and the connect. While it is
        /// non-null, PushMessage only queues.
        /// </summary>
        private MessageReconnect messageReconnect = null;

        #endregion


        #region events

        public delegate void OnAuthorizationFailedHandler();

        public delegate void OnConnectionAuthorizedHandler();

        public delegate void OnConnectionRefusedHandler();

        public delegate void OnDisconnectedFromServerHandler();

        public delegate void InSyncWithServerHandler();

        public event OnConnectionAuthorizedHandler OnConnectionAuthorized;

        public event OnAuthorizationFailedHandler OnAuthorizationFailed;

        public event OnConnectionRefusedHandler OnConnectionRefused;

        public event OnDisconnectedFromServerHandler OnDisconnectedFromServer;

        public event InSyncWithServerHandler InSyncWithServer;

        #endregion


        #region Constructor & deserilization methods

        public MessagingLayer(int bufferSize, Session session, Tracker tracker)
        {
            this.bufferSize = bufferSize;

            Session = session;

            socketLayer = new SocketLayer(bufferSize);
            // Serializes an empty container without a key just to measure its fixed overhead.
            containerUsableSpace = bufferSize - new MessageContainer(0).Serialize(bufferSize, null).Length;

            // These handlers are wired before InitModules, so socket events can reach modules only
            // after they exist.
            socketLayer.OnMessageDataReceived += SocketLayerOnDataReceived;
            socketLayer.OnConnectionLost += SocketLayerOnDisconnect;
            socketLayer.OnConnectionRefused += SocketLayerOnConnectionRefused;
            socketLayer.OnMessageSent += SocketLayerOnMessageSent;

            this.tracker = tracker;

            InitModules();
        }

        private MessageContainer DeserializeReceivedData(byte[] data)
        {
            // Containers are decoded with Session.Key only after authorization; before that, no
            // key is used. A null result is treated as a decode failure.
            return new MessageContainerDeserializer().Deserialize(new BriverenMessageDeserializer(), data, IsAuthorized ? Session.Key : null);
        }

        private void HandleDecodingError()
        {
            Log.Error("Received container which can not be decoded");
            Disconnect();
        }

        /// <summary>
        /// Registration order decides the order in which modules see received messages,
        /// confirmations, sends and requests for sync parameters.
        /// </summary>
        private void InitModules()
        {
            assetsModule = new AssetsModule(Session, this);
            accountsModule = new AccountsModule(Session, this);
            trackingModule = new TrackingModule(Session, this, tracker);
            placesModule = new PlacesModule(Session, this);
            attributesModule = new AttributesModule(Session, this);
            settingsModule = new SettingsModule(Session, this);

            RegisterFeatureModule(attributesModule);
            RegisterFeatureModule(assetsModule);
            RegisterFeatureModule(accountsModule);
            RegisterFeatureModule(placesModule);
            RegisterFeatureModule(trackingModule);
            RegisterFeatureModule(settingsModule);
        }



        #endregion


        #region Public props

        public Session Session { get; private set; }

        public bool IsConnected
        {
            get
            {
                if (socketLayer != null)
                {
                    return socketLayer.IsConnected;
                }

                return false;
            }
        }

        #endregion


        #region Public methods

        private SyncParameters ServerSyncParameters
        {
            get
            {
                return serverSyncParameters;
            }
            set
            {
                // The setter persists every integer parameter as a Peer value, then notifies each
                // module even when the value is null.
                serverSyncParameters = value;

                // save peer sync params to db, if not null
                if (value != null)
                {
                    foreach (var syncParameter in value.IntSyncParameters)
                    {
                        BriverenAppRepository.UpdateSyncParameter((SyncParametersIdentifiers)syncParameter.Key, SyncParameterType.Peer, syncParameter.Value);
                    }
                }                

                foreach (var module in featureModules)
                {
                    module.PeerSessionParametersReceived();
                }
            }
        }

        #endregion


        #region Events handling

        public void featureModule_OnNewMessage(MessageBase message)
        {
            PushMessage(message);
        }

        public void featureModule_RemoveFromQueue(IEnumerable<ushort> messagesToRemove)
        {
            RemoveFromMessageQueue(messagesToRemove);
        }

        private void RegisterFeatureModule(FeatureModuleBase featureModule)
        {
            featureModules.Add(featureModule);

            featureModule.OnNewMessage += featureModule_OnNewMessage;
            featureModule.OnRemoveFromQueueRequest += featureModule_RemoveFromQueue;
            featureModule.OnSyncCheckCompleted += featureModule_OnSyncCheckCompleted;
        }

        private void SocketLayerOnDataReceived(byte[] data)
        {
            lock (sendReceiveLock)
            {
                // Messages that modules push while handling this data are only queued. They go out
                // through SendFromQueue after the lock is released.
                isProcessingReceivedData = true;
                awaitingModuleSyncCheckCompletition = false;

                ProcessReceivedData(data);

                isProcessingReceivedData = false;
            }

            SendFromQueue();
        }

        private void ProcessReceivedData(byte[] data)
        {
            var container = DeserializeReceivedData(data);
            if (container == null)
            {
                HandleDecodingError();
            }
            else
            {
                OnContainerDecoded(container);

                bool messagesProcessedSuccefully = true;

                // A false MessageQueueEmpty from the server means more containers are coming,
                // which blocks the in-sync state.
                awaitingMoreMessages = !container.MessageQueueEmpty;

                if (!IsAuthorized)
                {
                    // Returns null when the first message is not a generic response. That case
                    // disconnects without raising OnAuthorizationFailed.
                    bool? authorized = Authorize(container);

                    if (authorized == null)
                    {
                        Disconnect();
                        return;
                    }
                    
                    if (authorized.Value)
                    {
                        MessageResponseBriverenGeneric responseAuth = container.Messages[0] as MessageResponseBriverenGeneric;
                        if (responseAuth != null)
                        {
                            // Sets the field directly, so nothing is persisted here. The same
                            // container is handled again as a generic response below, and that
                            // pass writes through the property.
                            serverSyncParameters = new SyncParameters(responseAuth.MyIntSyncParameters);
                        }

                        IsAuthorized = true;
                        // Drops any batch left from before authorization so that sending starts
                        // fresh.
                        messagesForSendOperation = null; // reset messages
                        timeOutRetries = 0;
                        CommunicationRetries = 0;

                        if (OnConnectionAuthorized != null)
                        {
                            OnConnectionAuthorized();
                        }

                        foreach (var module in featureModules)
                        {
                            module.OnAuthorized();
                        }
                    }
                    else
                    {
                        // fire onAuthFailed event if authentication finishes unsuccessfully
                        if (OnAuthorizationFailed != null)
                        {
                            OnAuthorizationFailed();
                        }

                        Disconnect();
                        return;
                    }
                }


                // A generic response first means a reply to our batch. Anything else is traffic
                // started by the server.
                if (container.Messages.Length > 0 && container.Messages[0] is MessageResponseBriverenGeneric)
                {
                    var response = (MessageResponseBriverenGeneric)container.Messages[0];
                    // process generic responses
                    string paramsstr = string.Empty;
                    foreach (var item in response.MyIntSyncParameters)
                    {
                        paramsstr += string.Format("{0}:{1}, ", item.Key, item.Value);
                    }
                    Log.Information("Got response: Decoding Status: {0}, Session Status {1}, SyncParameters {2}, {3}", response.ContainerDecodedOk, response.IsSessionValid, response.MyIntSyncParameters.Count, paramsstr);

                    // HandleResponse resends on a decode failure, disconnects on an invalid
                    // session, and stores the server's parameters. It reports confirmation only
                    // when the server decoded the container.
                    var areMessagesConfirmed = HandleResponse(response);

                    // handle confirmed messages
                    if (areMessagesConfirmed)
                    {
                        // Confirming clears the pending batch and starts sending the next one.
                        HandleMessagesConfirmed(new SyncParameters(response.MyIntSyncParameters)); // DO NOT CHANGE ORDER, Recievers depends
                    }

                    CheckInsyncStatus();
                }
                else
                {
                    // Traffic started by the server shows it is alive, so the timeout count
                    // restarts.
                    timeOutRetries = 0;

                    // ProcessMessages returns true when some module failed, so the result is
                    // negated here.
                    messagesProcessedSuccefully = !ProcessMessages(container);

                    // send confirmation only if container requires it
                    if (container.RequestingResponse)
                    {
                        SyncParameters syncParams = GetMySyncParameters();

                        // The processing outcome goes in the decode-status field, together with
                        // the current authorization and our sync versions.
                        var responseMessage = CreateReponse(messagesProcessedSuccefully, IsAuthorized, syncParams);

                        // RequestingResponse is false, so the server does not answer the reply.
                        // MessageQueueEmpty tells the server whether more is coming from us.
                        var responseContainer = new MessageContainer(responseMessage)
                        {
                            RequestingResponse = false,
                            MessageQueueEmpty = messageQueue.Length > 0 ? false : true
                        };

                        // Sent directly, outside the queue and messagesForSendOperation, so the
                        // reply never waits behind a pending batch.
                        StartSendData(responseContainer);
                    }
                }
            }
        }

        /// <summary>
        /// The client is in sync only when every module agrees, the queue and pending batch are
        /// empty, the server has nothing more, and CommunicationRequestsManager has nothing
        /// pending. A module that is not in sync also sets the awaiting flag, so its later
        /// completion event re-runs this check.
        /// </summary>
        private void CheckInsyncStatus()
        {
            bool isInSync = true;

            awaitingModuleSyncCheckCompletition = false;

            foreach (var module in featureModules)
            {
                if (!module.IsInSyncWithServer())
                {
                    isInSync = false;
                    awaitingModuleSyncCheckCompletition = true;
                }
            }

            if ((messageQueue.Length > 0 || messagesForSendOperation != null) || awaitingMoreMessages)
            {
                isInSync = false;
            }

            if (!CommunicationRequestsManager.IsInSyncWithServer())
            {
                isInSync = false;
            }

            if (isInSync && !awaitingModuleSyncCheckCompletition)
            {
                FireInSyncWithServer();
            }
        }

        private void featureModule_OnSyncCheckCompleted()
        {
            // Re-checks only while connected and only if the last check was waiting on a module.
            if (IsConnected)
            {
                if (awaitingModuleSyncCheckCompletition)
                {
                    CheckInsyncStatus();
                }
            }
        }

        private void SocketLayerOnMessageSent()
        {
            // Runs after each socket send, including reply containers, because a send can be the
            // last outstanding work.
            CheckInsyncStatus();
        }

        public bool IsReceivingOrSendingData()
        {
            // Reports busy when messages are queued, a batch is unconfirmed, or a received
            // container is being processed.
            if (messageQueue.Length == 0 && messagesForSendOperation == null && !isProcessingReceivedData)
            {
                return false;
            }

            return true;
        }

        public void DoLoginAsync(string host, int port, 
            Session session,
            ClientConnectionMode connectionMode,
            int buildNumber,
            long installationId,
            string swType,
            string swVersion)
        {
            // The session token comes from the session argument, not the Session property. Sync
            // parameters are filled in later, at connect time, so they reflect the state at that
            // moment.
            messageReconnect = new MessageReconnect()
            {
                ConnectionMode = connectionMode,

                BuildNumber = buildNumber,
                InstallationId = installationId,
                SoftwareType = swType,
                SoftwareVersion = swVersion,
                SessionToken = session.SessionToken
            };

            // Subscribed for a single connect; SendReconnectData unsubscribes itself.
            socketLayer.OnConnectedToHost += SendReconnectData;
            socketLayer.StartConnectAsync(host, port);
        }

        private void SendReconnectData()
        {
            // Guards against a connect event that has no login pending.
            if (messageReconnect == null)
            {
                return;
            }

            SyncParameters syncParams = GetMySyncParameters();

            messageReconnect.IntSyncParameters = syncParams.IntSyncParameters;

            // Clears any stale batch so the reconnect message is not blocked waiting for a
            // confirmation that will never come.
            messagesForSendOperation = null;
            awaitingModuleSyncCheckCompletition = false;

            PushMessage(messageReconnect);

            SendFromQueue();

            // Unsubscribing prevents later reconnects from re-sending this message. Clearing the
            // field lets PushMessage send immediately again.
            socketLayer.OnConnectedToHost -= SendReconnectData;
            messageReconnect = null;

            SendFromQueue();
        }

        private SyncParameters GetMySyncParameters()
        {
            // Each module adds its own versions to one shared object, in registration order.
            SyncParameters parameters = new SyncParameters();
            foreach (var module in featureModules)
            {
                module.UpdateMySyncParameters(parameters);
            }

            return parameters;
        }

        /// <summary>
        /// Returns the session-valid flag of a generic response in first position, and null when
        /// the container is empty or starts with another message type.
        /// </summary>
        private bool? Authorize(MessageContainer container)
        {
            if (container == null || container.Messages == null || container.Messages.Length < 1)
            {
                return null;
            }

            MessageResponseBriverenGeneric response = container.Messages[0] as MessageResponseBriverenGeneric;
            if (response != null)
            {
                return response.IsSessionValid;
            }

            return null;
        }

        public bool HasMessagesToSend
        {
            get
            {
                // Counts only the unconfirmed batch. Messages still in the queue do not make this
                // true.
                if (messagesForSendOperation == null)
                {
                    return false;
                }
                else if (messagesForSendOperation.Length == 0)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Return remote end point, if connected.
        /// Otherwise null is returned;
        /// </summary>
        public EndPoint RemoteEndPoint
        {
            get
            {
                if (socketLayer == null)
                {
                    return null;
                }

                return socketLayer.RemoteEndPoint;
            }
        }

        /// <summary>
        /// Miliseconds from UTC epoch.
        /// </summary>
        internal int TimeWaitingQueueSent { get; private set; }

        /// <summary>
        /// Only closes the socket and resets the retry counts. Queue and authorization state are
        /// reset in SocketLayerOnDisconnect.
        /// </summary>
        public void Disconnect()
        {
            if (socketLayer != null)
            {
                socketLayer.CloseClientSocket();
            }

            timeOutRetries = 0;
            CommunicationRetries = 0;
        }

        private void PushMessage(MessageBase message)
        {
            awaitingModuleSyncCheckCompletition = false;

            messageQueue.Enqueue(message);

            // Sends at once unless received data is being processed or a login is pending. In both
            // of those cases a later SendFromQueue picks the message up.
            if (!isProcessingReceivedData && messageReconnect == null)
            {
                SendFromQueue();
            }
        }

        public void RemoveFromMessageQueue(IEnumerable<ushort> messagesToRemove)
        {
            messageQueue.RemoveFromQueue(messagesToRemove);
        }

        private void StartSendData(MessageContainer container)
        {
            if (container == null)
            {
                throw new ArgumentException("MessageContainer can not be null", "container");
            }

            // When the socket is not connected, the disconnect cleanup runs before the send
            // attempt.
            if (!IsConnected)
            {
                SocketLayerOnDisconnect();
            }

            lock (sendDataLocker)
            {
                // The session key is applied only after authorization, so the reconnect message is
                // serialized without it.
                byte[] serializedData = container.Serialize(bufferSize, IsAuthorized ? Session.Key : null);

                socketLayer.StartSendData(serializedData);
            }
        }

        /// <summary>
        /// Resends the pending batch as a copy and asks for a response; the batch stays pending. A
        /// communication retry counts toward MAX_COMMUNICATION_RETRIES and resets the timeout
        /// count. A timeout retry counts toward MAX_TIMEOUT_RETRIES, so a fourth one, with the
        /// count at 3, disconnects. Passing both flags as false means a first send, which resets
        /// both counters.
        /// </summary>
        public void SendWaitingMessages(bool communicationRetry, bool timeOutRetry)
        {
            if (messagesForSendOperation == null || !IsConnected)
            {
                return;
            }

            if (communicationRetry)
            {
                if (CommunicationRetries >= MAX_COMMUNICATION_RETRIES)
                {
                    Log.Information("Disconnecting client because is asking for repeat more than specified number of times.");
                    Disconnect();
                    return;
                }

                CommunicationRetries++;
                timeOutRetries = 0;
            }

            if (timeOutRetry)
            {
                if (timeOutRetries >= MAX_TIMEOUT_RETRIES)
                {
                    Log.Information("Disconnecting from server because is not responding.");
                    Disconnect();
                    return;
                }

                timeOutRetries++;
            }


            // reset
            if (!timeOutRetry && !communicationRetry)
            {
                timeOutRetries = 0;
                CommunicationRetries = 0;
            }

            // A shallow copy of the array, so clearing messagesForSendOperation later does not
            // change what modules or the container hold.
            var messagesForResend = (MessageBase[])messagesForSendOperation.Clone();

            // send them again...
            var container = new MessageContainer(messagesForResend)
            {
                MessageQueueEmpty = messageQueue.Length > 0 ? false : true,
                RequestingResponse = true,
            };

            // Modules are told on every send, including resends.
            foreach (var module in featureModules)
            {
                module.HandleMessagesSent(messagesForResend);
            }

            Log.Information("Sent container with {0} messages", container.Messages.Length);

            string messageTypesLog = "sent -->: ";
            foreach (var msg in container.Messages)
            {
                messageTypesLog += msg.GetType().ToString().Split(new char[] { '.' }).Last() + ", ";
            }
            Log.Information(messageTypesLog);

            if (socketLayer != null)
            {
                StartSendData(container);
            }
            else
            {
                return;
            }

            TimeWaitingQueueSent = Time.Now;

            // if messages from listeners were in meantime, send them also
            if (messageQueue.Length > 0)
            {
                Log.Information("tak a po sende posielam znova, queue to send has {0} messages", new object[] { messageQueue.Length });

                messageTypesLog = "Message types in queue to send: ";
                foreach (var msg in container.Messages)
                {
                    messageTypesLog += msg.GetType().ToString().Split(new char[] { '.' }).Last() + ", ";
                }
                Log.Information(messageTypesLog);

                SendFromQueue();
            }
        }        

        /// <summary>
        /// Gives each module a copy of the confirmed batch together with the server's parameters,
        /// then clears the batch and sends the next one.
        /// </summary>
        private void HandleMessagesConfirmed(SyncParameters syncParams)
        {
            if (messagesForSendOperation == null)
            {
                return;
            }

            var confirmedMessages = (MessageBase[])messagesForSendOperation.Clone();

            if (confirmedMessages != null)
            {
                foreach (var module in featureModules)
                {
                    module.HandleMessagesConfirmed(confirmedMessages, syncParams);
                }
            }

            RemoveFromWaitingQueue();
        }


        #endregion


        #region Private methods

        /// <summary>
        /// Modules are told before the queue and pending batch are cleared. Queued messages are
        /// dropped, not kept for the next connection.
        /// </summary>
        private void SocketLayerOnDisconnect()
        {
            timeOutRetries = 0;
            CommunicationRetries = 0;

            IsAuthorized = false;

            Log.Information("User disconnected.");

            foreach (var module in featureModules)
            {
                module.HandleClientDisconnected();
            }

            messageQueue.Clear();
            messagesForSendOperation = null;
            awaitingMoreMessages = false;

            if (OnDisconnectedFromServer != null)
            {
                OnDisconnectedFromServer();
            }
        }

        private void SocketLayerOnConnectionRefused()
        {
            if (OnConnectionRefused != null)
            {
                OnConnectionRefused();
            }
        }

        /// <summary>
        /// Every module receives the whole array and handles its own message types. All modules run
        /// even after one fails, and the result is true when any module returned false.
        /// </summary>
        private bool ProcessMessages(MessageContainer container)
        {
            bool someModuleReturnedUnProcessed = false;
            foreach (var module in featureModules)
            {
                if (!module.HandleMessagesReceived(container.Messages))
                {
                    someModuleReturnedUnProcessed = true;
                }
            }

            return someModuleReturnedUnProcessed;
        }


        #region Sending

        /// <summary>
        /// Sends contained messages from queue, if there are not messages waiting to confirm.
        /// </summary>
        private void SendFromQueue()
        {
            lock (sendReceiveLock)
            {

                if (socketLayer == null)
                {
                    return;
                }

                if (messageQueue.Length > 0)
                {
                    awaitingModuleSyncCheckCompletition = false;

                    if (messagesForSendOperation == null)
                    {
                        messagesForSendOperation = messageQueue.DequeueMessages(containerUsableSpace);

                        Log.Information("SendFromQueue() - queue to send has {0} messages & Messages waiting to confirm {1}. Going to send them.", new object[] { messageQueue.Length, messagesForSendOperation.Count() });
                        SendWaitingMessages(false, false);
                    }
                }
            }
        }

        private void RemoveFromWaitingQueue()
        {
            lock (removeFromWaitingQueueLock)
            {
                // Clearing the batch is what allows the following SendFromQueue to take the next
                // one.
                messagesForSendOperation = null;
                TimeWaitingQueueSent = 0;

                SendFromQueue();
            }
        }

        #endregion


        #region Container handling

        private void OnContainerDecoded(MessageContainer container)
        {
            Log.Information("Received container with {0} messages, from {1}, request response: {2}", container.Messages.Length, RemoteEndPoint, container.RequestingResponse);

            string messageTypesLog = "Received <--: ";
            foreach (var msg in container.Messages)
            {
                // Logs each message's short type name followed by its Time value.
                messageTypesLog += string.Format("{0}({1}), ", msg.GetType().ToString().Split(new char[] { '.' }).Last(), msg.Time);
            }
            Log.Information(messageTypesLog);
        }

        #endregion


        #region Confirmation

        /// <summary>
        /// The decodedOk argument fills ContainerDecodedOk. ProcessReceivedData passes the module
        /// processing result into it.
        /// </summary>
        private MessageResponseBase CreateReponse(bool decodedOk, bool authorized, SyncParameters syncParameters)
        {
            MessageResponseBriverenGeneric response = new MessageResponseBriverenGeneric()
            {
                ContainerDecodedOk = decodedOk,
                IsSessionValid = authorized,
                MyIntSyncParameters = syncParameters.IntSyncParameters
            };


            string paramsstr = string.Empty;
            foreach (var item in syncParameters.IntSyncParameters)
            {
                paramsstr += string.Format("{0}:{1}, ", item.Key, item.Value);
            }
            Log.Information("Returning response: Decoding Status: {0}, Session Status {1}, SyncParameters {2}, {3}", response.ContainerDecodedOk, response.IsSessionValid, syncParameters.IntSyncParameters.Count, paramsstr);

            return response;
        }

        /// <summary>
        /// Returns true if messages were confirmed.
        /// </summary>
        /// <param name="response"></param>
        /// <returns>True if messges were confirmed.</returns>
        private bool HandleResponse(MessageResponseBase response)
        {

            // A response that is not a generic one never confirms messages and has no other
            // effect.
            if (response == null)
                return false;


            bool messagesConfirmed = false;

            // response will be generic response
            if (response is MessageResponseBriverenGeneric)
            {
                var responseGeneric = response as MessageResponseBriverenGeneric;

                messagesConfirmed = responseGeneric.ContainerDecodedOk;
                if (!messagesConfirmed)
                {
                    // A failed decode on the server side triggers a counted resend of the same
                    // batch.
                    SendWaitingMessages(true, false);
                }


                if (!responseGeneric.IsSessionValid)
                {
                    Disconnect();

                    if (OnAuthorizationFailed != null)
                    {
                        OnAuthorizationFailed();
                    }
                }

                // Goes through the property, so the values are persisted and modules react,
                // possibly pushing messages, before the confirmation is handled.
                ServerSyncParameters = new SyncParameters(responseGeneric.MyIntSyncParameters);
            }

            return messagesConfirmed;
        }

        #endregion


        #region Synch

        private void FireInSyncWithServer()
        {
            // The handler is copied to a local first, so a handler removed between the check and
            // the call cannot cause a null invocation.
            var handler = InSyncWithServer;
            if (handler != null)
            {
                handler();
            }
        }

        #endregion

        #endregion


        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The socket is closed and disposed only on explicit disposal; the finalizer path does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Disconnect();

                if (socketLayer != null)
                {
                    socketLayer.Dispose();
                }
            }
        }

        ~MessagingLayer()
        {
            Dispose(false);
        }

        #endregion


        #region ISyncParametersProvider

        /// <summary>
        /// Returns 0 when there are no server parameters or the key is unknown.
        /// </summary>
        public int GetSyncVersion(int key)
        {
            if (ServerSyncParameters != null)
            {
                // we have peer params MUST contain
                if (ServerSyncParameters.IntSyncParameters.ContainsKey(key))
                {
                    return ServerSyncParameters.IntSyncParameters[key];
                }
            }

            return 0;
        }

        public void UpdateSyncVersion(int key, int version)
        {
            // Creating the object through the property persists and notifies once, with an empty
            // set. The key edits below change the dictionary directly and are not persisted.
            if (ServerSyncParameters == null)
            {
                ServerSyncParameters = new SyncParameters();
            }

            if (ServerSyncParameters.IntSyncParameters.ContainsKey(key))
            {
                ServerSyncParameters.IntSyncParameters[key] = version;
            }
            else
            {
                ServerSyncParameters.IntSyncParameters.Add(key, version);
            }
        }


        #endregion
    }
}
