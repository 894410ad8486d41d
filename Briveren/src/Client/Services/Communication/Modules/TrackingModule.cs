/*
 * Keeps the client's trip book in step with the server in both directions: tracks, track points,
 * track groups and expenses. Queued requests go out through ProcessRequest, guarded by "already
 * sent" flags. Incoming replies are either buffered in the three caches until a "responded"
 * message writes them to the repository in one batch, or, for trip book sync messages that carry a
 * Version, applied straight to the repository. Outgoing data starts in
 * PeerSessionParametersReceived, reached directly or through SynchroniseTracksToServer on every
 * tracker point, which pushes unsent tracks, points and local trip book changes.
 * HandleMessagesConfirmed compares the server's reported position with the last confirmed track
 * message and starts over when they disagree. Two locks divide the state: requestLock guards the
 * request flags and batch handling, and trackingSyncLock guards the push markers and change
 * scanning.
 */
namespace Briveren.Client.Services.Communication.Modules
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    using Briveren.BriverenServer.Messages;
    using Briveren.Client.Data.General;
    using Briveren.Client.Data.Model;
    using Briveren.Client.Services.Core;
    using Briveren.Client.Services.Db;
    using Briveren.Client.Services.Logging;
    using Briveren.Client.Services.Model;
    using Briveren.Client.Services.Resources;
    using Briveren.Client.Services.Services;
    using Briveren.Data.General;
    using Briveren.Data.Sync;
    using Briveren.Data.Tracking;

    /// <summary>
    /// Communication module responsible for tracking things
    /// </summary>
    public class TrackingModule : FeatureModuleBase
    {
        #region Constructor

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="session"></param>
        /// <param name="messagingLayer"></param>
        /// <param name="tracker"></param>
        public TrackingModule(Session session, MessagingLayer messagingLayer, Tracker tracker)
            : base(session, messagingLayer)
        {
            // The tracker may be null; every later use checks it before reading CurrentTrack or
            // CurrentTrackPoints, and with no tracker the module only syncs tracks stored in the
            // repository.
            this.tracker = tracker;

            // Tracker.OnPointAdded is reached through the type name, so it is a static event; with
            // it, every point recorded on the device starts a push pass through
            // TrackerOnPointAdded while the session is connected and authorized.
            if (this.tracker != null)
            {
                Tracker.OnPointAdded += this.TrackerOnPointAdded;
            }

            // Both handlers stay subscribed for the life of the module; only the completion event
            // does any work, and it reports through SyncCheckCompleted on the base class.
            ReverseGeocodingManager.ReverseGeocodingUpdated += this.OnReverseGeocodingUpdated;
            ReverseGeocodingManager.ReverseGeocodingCompleted += this.OnReverseGeocodingCompleted;
        }     

        #endregion

        #region Fields

        #region TripBookSyncVariables

        /// <summary>
        /// Synchronization object from TripBook.
        /// </summary>
        private readonly object trackingSyncLock = new object();

        /// <summary>
        /// Highest trip book change version already pushed to the server in this connection.
        /// CheckForTripBookChanges uses it so repeated calls before the server confirms do not
        /// resend the same changes. ResetSyncContext sets it back to 0.
        /// </summary>
        private int tripBookVersionAlreadyPushed = 0;

        /// <summary>
        /// Lazy cache behind InitialTripBookReceived: null means the repository has not been read
        /// yet. ProcessRequestMyTrackGroupsFromNowDone overwrites it directly after the first full
        /// download.
        /// </summary>
        private bool? initialTripBookReceived = null;

        /// <summary>
        /// Lazy cache behind ExpensesDownloaded: null means not yet checked.
        /// ProcessAllMyExpensesResponded sets it to true.
        /// </summary>
        private bool? expensesDownloaded = null;

        /// <summary>
        /// True while a MyTrackGroups or MyTrackGroupsFromNow request is outstanding.
        /// ProcessRequest refuses a second one while it is set, and ProcessPointFromServer buffers
        /// incoming points instead of storing them. The two "responded" handlers and
        /// HandleClientDisconnected clear it.
        /// </summary>
        private bool tripBookSyncRequestSent = false;

        /// <summary>
        /// Set together with tripBookSyncRequestSent when the from-now request goes out, and
        /// cleared together with it by both "responded" handlers and on disconnect.
        /// </summary>
        private bool tripBookSyncInitialRequestSent = false;

        /// <summary>
        /// Blocks a duplicate AllMyExpenses request until ProcessAllMyExpensesResponded or a
        /// disconnect clears it; ProcessMessageExpenseSync also checks it to log unsolicited
        /// expense rows.
        /// </summary>
        private bool allMyExpensesRequestSent = false;

        /// <summary>
        /// ValidToVersion from the TripBookEmpty reply. InsertTrackGroupCacheIntoRepository returns
        /// it when a batch arrives without any track group, because then no group message carries a
        /// version.
        /// </summary>
        private int versionWhenEmpty = 0;

        /// <summary>
        /// Holds a list of TrackGroupInfo received from Server.
        /// </summary>
        private List<MessageRequestResponseTrackGroupInfoSync> trackGroupInfoCache = null;

        /// <summary>
        /// Holds a list of Tracks received from Server.
        /// </summary>
        private Dictionary<Guid, List<MessageRequestResponseTrackSync>> trackCache = null;

        /// <summary>
        /// Holds a list of TrackPoins recevied from Server.
        /// </summary>
        private Dictionary<long, TrackPointsDataSet> trackPointsCache = null;

        /// <summary>
        /// Holds a list of new TrackGroups from Server.
        /// </summary>
        private Dictionary<Guid, TrackGroupInfo> newTrackGroupsFromServer = null;

        #endregion


        /// <summary>
        /// Guards the request flags, the batch-completion handlers and ProcessRequest. C# locks can
        /// be re-entered by the same thread, so ProcessRequest can take this lock again while
        /// HandleTrackingRequests already holds it through IsInSyncWithServer.
        /// </summary>
        private readonly object requestLock = new object();

        /// <summary>
        /// Describes possition of this module in TrackingStatusSync.
        /// </summary>
        private bool trackingInSync = false;

        /// <summary>
        /// Track ID pushed to queue - first call to queue.
        /// This is to prevent duplicates - tracker active invokes pushing tracks multiple times.
        /// </summary>
        private int alreadyPushedLastTrackId = 0;

        /// <summary>
        /// Is track already closed?
        /// This is to prevent duplicates - tracker active invokes pushing tracks multiple times.
        /// </summary>
        private bool alreadyPushedLastTrackClosed = false;

        /// <summary>
        /// Recorded time of the last point pushed to queue.
        /// This is to prevent duplicates - tracker active invokes pushing tracks multiple times.
        /// </summary>
        private int alreadyPushedLastPointRecordedOnSutc = 0;

        /// <summary>
        /// Tracker.
        /// </summary>
        private readonly Tracker tracker;

        #endregion

        #region Properties

        /// <summary>
        /// Casts the provider with "as"; if SyncParametersProvider were not a MessagingLayer the
        /// cast would give null and the property read would throw, so this assumes the base class
        /// was built with the MessagingLayer passed to the constructor.
        /// </summary>
        private bool IsConnected
        {
            get
            {
                return (SyncParametersProvider as MessagingLayer).IsConnected;
            }
        }

        private bool IsAuthorized
        {
            get
            {
                return (SyncParametersProvider as MessagingLayer).IsAuthorized;
            }
        }


        /// <summary>
        /// True once a full trip book has been downloaded at least once. Read lazily from the
        /// stored LastReceivedFromPeer value of LastTripBookChangeVersion and then cached.
        /// </summary>
        private bool InitialTripBookReceived
        {
            get
            {
                // Only the first read, or a read after the field was set back to null, hits the
                // repository; later reads return the cached answer.
                if (!this.initialTripBookReceived.HasValue)
                {
                    SyncParameterItem version = BriverenRepositoryService.GetSyncParameterValue(SyncParametersIdentifiers.LastTripBookChangeVersion, SyncParameterType.LastReceivedFromPeer);

                    // A missing parameter or a stored 0 both count as "never received"; for
                    // example a stored 57 makes the property true, while 0 keeps the client asking
                    // for the from-now download.
                    if (version == null || version.Value == 0)
                    {
                        this.initialTripBookReceived = false;
                    }
                    else
                    {
                        this.initialTripBookReceived = true;
                    }
                }

                return this.initialTripBookReceived.Value;
            }
        }

        /// <summary>
        /// True when expenses need no download. A pending DownloadExpenses after-upgrade task means
        /// the full expense list must still be fetched, and the answer is cached after the first
        /// check.
        /// </summary>
        private bool ExpensesDownloaded
        {
            get
            {
                if (this.expensesDownloaded.HasValue)
                    return this.expensesDownloaded.Value;
                else
                {
                    // ProcessAllMyExpensesResponded deletes this task, so after a restart the
                    // property reads true from the repository as well as from the cache.
                    var task = BriverenAppRepository.GetAfterDBUpgradeTask(AfterDBUpgradeTaskType.DownloadExpenses);
                    if (task != null)
                    {
                        this.expensesDownloaded = false;
                    }
                    else
                    {
                        this.expensesDownloaded = true;
                    }

                    return this.expensesDownloaded.Value;
                }
            }
        }

        #endregion
                 


        #region Override of CommunicationModuleBase

        /// <summary>
        /// Called after Briveren Server has Authorized.
        /// </summary>
        public override void OnAuthorized()
        {
            // Runs under requestLock so the enqueue decisions do not overlap ProcessRequest
            // changing the flags. Enqueueing twice does no harm because ProcessRequest rejects a
            // duplicate while the matching "sent" flag is set; the rejected request is dequeued
            // and dropped, not requeued.
            lock (this.requestLock)
            {
                //vazne but not a problem if repeated
                if (!this.InitialTripBookReceived)
                {
                    // The from-now request is the only trip book download ProcessRequest accepts
                    // before the initial trip book has been received.
                    CommunicationRequestsManager.EnqueueTrackingRequest(new TrackGroupsFromNowRequest());
                }

                if (!this.ExpensesDownloaded)
                {
                    CommunicationRequestsManager.EnqueueTrackingRequest(new AllMyExpensesRequest());
                }

                // Starts the geocoding check in the background; IsInSyncWithServer reports false
                // until the manager's status is AllDone.
                ReverseGeocodingManager.CheckForNonGeocodedItemsAsync();
            }           
        }

        /// <summary>
        /// Returns true if this modules has no outstanding task for syncing.
        /// </summary>
        /// <returns></returns>
        public override bool IsInSyncWithServer()
        {
            lock (this.requestLock)
            {
                // Queued tracking requests are released only after PeerSessionParametersReceived
                // has set trackingInSync and geocoding has finished, so downloads start only once
                // the outgoing pass has run.
                if (this.trackingInSync && ReverseGeocodingManager.ReverseGeocodingManagerStatus == ReverseGeocodingManagerStatus.AllDone)
                {
                    // The queue is drained on the same call that reports being in sync, still
                    // under requestLock.
                    this.HandleTrackingRequests();
                    return true;
                }

                return false;
            }
        }

        private void HandleTrackingRequests()
        {
            // Loops until the shared queue is empty; a null queue is treated as empty.
            while (CommunicationRequestsManager.TrackingRequests != null && CommunicationRequestsManager.TrackingRequests.Count > 0)
            {
                CommunicationRequestBase request = CommunicationRequestsManager.TrackingRequests.Dequeue();

                // ProcessRequest returns true only when it pushed a message; a false result drops
                // the request, because it was already dequeued.
                bool removeAfter = this.ProcessRequest(request);

                // this is forced send no matter the queue size so be carefull not to flood queue
                if (removeAfter)
                {
                    // Only requests that were actually sent are registered as awaiting a reply;
                    // HandleMessagesReceived later releases them by RequestId.
                    CommunicationRequestsManager.AwaitingResponse(request);
                }
            }
        }

        /// <summary>
        /// Cleans up this client session.
        /// </summary>
        public override void HandleClientDisconnected()
        {
            // Clearing the push markers makes the next session start from the positions the server
            // reports instead of from what this connection pushed.
            this.ResetSyncContext();
            // Partial download buffers are dropped because a reply interrupted by the disconnect
            // cannot be completed; the next session must request the data again.
            this.trackCache = null;
            this.trackGroupInfoCache = null;
            this.trackPointsCache = null;
            this.newTrackGroupsFromServer = null;
            // The "sent" flags are cleared so the requests can be issued again after reconnecting;
            // otherwise ProcessRequest would keep rejecting them.
            this.allMyExpensesRequestSent = false;
            this.tripBookSyncInitialRequestSent = false;
            this.tripBookSyncRequestSent = false;
        }

        /// <summary>
        /// Reset sync context variables.
        /// </summary>
        private void ResetSyncContext()
        {
            // With these markers at zero, PeerSessionParametersReceived falls back to the server's
            // values, and CheckForTripBookChanges scans again from the server's version, because
            // its "already pushed" test requires a value above zero.
            this.alreadyPushedLastTrackId = 0;
            this.alreadyPushedLastTrackClosed = false;
            this.alreadyPushedLastPointRecordedOnSutc = 0;
            this.tripBookVersionAlreadyPushed = 0;
        }

        /// <summary>
        /// Handles any messages received from Briveren Server after processing them. 
        /// </summary>
        /// <param name="messages">Consecutive messages received from Server</param>
        /// <returns>Returns false if any request was cancelled indicating to repeat process at next opportunity</returns>
        public override bool HandleMessagesReceived(Briveren.ServerBase.Messages.MessageBase[] messages)
        {
            // Messages are handled in the order received, which matters because item messages must
            // reach the caches before the matching "responded" message flushes them.
            foreach (Briveren.ServerBase.Messages.MessageBase msg in messages)
            {                
                // SerializedType is cast to this module's MessageType enum; values not listed fall
                // through to default and are ignored.
                switch ((MessageType)msg.SerializedType)
                {
                    #region Replys received                   
                    // The first five cases are replies to this client's own download requests and
                    // go to the buffers or the repository without a trip book Version.
                    case MessageType.TrackGroupInfoSync:
                        this.ProcessMessageTrackGroupInfoSync((MessageRequestResponseTrackGroupInfoSync)msg);
                        break;
                    case MessageType.TrackSync:
                        this.ProcessMessageTrackSync((MessageRequestResponseTrackSync)msg);
                        break;
                    case MessageType.TrackingStatusSyncWithoutPosition:
                        this.ProcessMessageTrackingStatusSyncWithoutPosition((MessageRequestResponseTrackingStatusSyncWithoutPosition)msg);
                        break;
                    case MessageType.TrackingStatusSyncWithPosition:
                        this.ProcessMessageTrackingStatusSyncWithPosition((MessageRequestResponseTrackingStatusSyncWithPosition)msg);
                        break;
                    case MessageType.TrackGroupSharingInfo:
                        this.ProcessMessageTrackGroupSharingInfo((MessageRequestResponseTrackGroupSharingInfo)msg);
                        break;                    
                    case MessageType.MyTrackGroupsFromNowResponded:
                        this.ProcessRequestMyTrackGroupsFromNowDone((MessageRequestMyTrackGroupsFromNowResponded)msg);
                        break;
                    case MessageType.MyTrackGroupsResponded:
                        this.ProcessRequestMyTrackGroupsDone((MessageRequestMyTrackGroupsResponded)msg);
                        break;
                    // TripBookEmpty carries only the version the empty trip book is valid to,
                    // which is stored for InsertTrackGroupCacheIntoRepository.
                    case MessageType.TripBookEmpty:
                        this.ProcessMessageRequestResponseTripBookEmpty((MessageRequestResponseTripBookEmpty)msg);
                        break;
                    // The TripBookSync cases are live change records; each handler passes the
                    // message's Version on to the repository together with the data.
                    case MessageType.TripBookSyncEmptyChange:
                        this.ProcessTripBookSyncEmptyChange((MessageTripBookSyncEmptyChange)msg);
                        break;
                    case MessageType.TripBookSyncTrackGroupNameChange:
                        this.ProcessTripBookSyncTrackGroupNameChange((MessageTripBookSyncTrackGroupNameChange)msg);
                        break;
                    case MessageType.TripBookSyncTrackGroupMovedToTrash:
                        this.ProcessTripBookSyncTrackGroupMovedToTrash((MessageTripBookSyncTrackGroupMovedToTrash)msg);
                        break;
                    case MessageType.TripBookSyncTrackGroupAttributesUpdated:
                        this.ProcessTripBookSyncTrackGroupAttributesUpdated((MessageTripBookSyncTrackGroupAttributesUpdated)msg);
                        break;
                    case MessageType.TripBookSyncTrackGroupPermissionChanged:
                        this.ProcessTripBookSyncTrackGroupPermissionChanged((MessageTripBookSyncTrackGroupPermissionChanged)msg);
                        break;
                    case MessageType.TripBookSyncTrackGroupCustomAddressFromChanged:
                        this.ProcessTripBookSyncTrackGroupCustomAddressFromChanged((MessageTripBookSyncTrackGroupCustomAddressFromChanged)msg);
                        break;
                    case MessageType.TripBookSyncTrackGroupCustomAddressToChanged:
                        this.ProcessTripBookSyncTrackGroupCustomAddressToChanged((MessageTripBookSyncTrackGroupCustomAddressToChanged)msg);
                        break;
                    case MessageType.TripBookSyncTrackGroupOdometerStartAdjustment:
                        this.ProcessTripBookSyncTrackGroupOdometerStartAdjustment((MessageTripBookSyncTrackGroupOdometerStartAdjustment)msg);
                        break;
                    case MessageType.TripBookSyncTrackGroupOdometerEndAdjustment:
                        this.ProcessTripBookSyncTrackGroupOdometerEndAdjustment((MessageTripBookSyncTrackGroupOdometerEndAdjustment)msg);
                        break;
                    case MessageType.TripBookSyncTrackStartGeocodingUpdate:
                        this.ProcessTripBookSyncTrackStartGeocodingUpdate((MessageTripBookSyncTrackStartGeocodingUpdate)msg);
                        break;
                    case MessageType.TripBookSyncTrackEndGeocodingUpdate:
                        this.ProcessTripBookSyncTrackEndGeocodingUpdate((MessageTripBookSyncTrackEndGeocodingUpdate)msg);
                        break;
                    case MessageType.TripBookSyncNewTrackGroupAdded:
                        this.ProcessTripBookSyncNewTrackGroupAdded((MessageTripBookSyncNewTrackGroupAdded)msg);
                        break;
                    case MessageType.TripBookSyncNewTrackAdded:
                        this.ProcessTripBookSyncNewTrackAdded((MessageTripBookSyncNewTrackAdded)msg);
                        break;
                    case MessageType.TripBookSyncNewTrackAddedShort:
                        this.ProcessTripBookSyncNewTrackAddedShort((MessageTripBookSyncNewTrackAddedShort)msg);
                        break;
                    case MessageType.TripBookSyncTrackClosed:
                        this.ProcessTripBookSyncTrackClosed((MessageTripBookSyncTrackClosed)msg);
                        break;
                    case MessageType.TripBookSyncTrackGroupClosed:
                        this.ProcessTripBookSyncTrackGroupClosed((MessageTripBookSyncTrackGroupClosed)msg);
                        break;
                    case MessageType.TripBookSyncTrackingStatusSyncWithPosition:
                        this.ProcessTripBookSyncTrackingStatusSyncWithPosition((MessageTripBookSyncTrackingStatusSyncWithPosition)msg);
                        break;
                    case MessageType.TripBookSyncTrackingStatusSyncWithoutPosition:
                        this.ProcessTripBookSyncTrackingStatusSyncWithoutPosition((MessageTripBookSyncTrackingStatusSyncWithoutPosition)msg);
                        break;
                    case MessageType.TripBookSyncTrackGroupSharingChange:
                        this.ProcessTripBookSyncTrackGroupSharingChange((MessageTripBookSyncTrackGroupSharingChange)msg);
                        break;
                    case MessageType.TripBookSyncTrackGroupDistanceAdjustmentChange:
                        this.ProcessTripBookSyncTrackGroupDistanceAdjustmentChange((MessageTripBookSyncTrackGroupDistanceAdjustmentChange)msg);
                        break;
                    case MessageType.TripBookSyncSetNonGpsTrackGroupStartPosition:
                        this.ProcessTripBookSyncSetNonGpsTrackGroupStartPosition((MessageTripBookSyncSetNonGpsTrackGroupStartPosition)msg);
                        break;
                    case MessageType.TripBookSyncSetNonGpsTrackGroupStartGeocoding:
                        this.ProcessTripBookSyncSetNonGpsTrackGroupStartGeocoding((MessageTripBookSyncSetNonGpsTrackGroupStartGeocoding)msg);
                        break;
                    case MessageType.TripBookSyncSetNonGpsTrackGroupEndPosition:
                        this.ProcessTripBookSyncSetNonGpsTrackGroupEndPosition((MessageTripBookSyncSetNonGpsTrackGroupEndPosition)msg);
                        break;
                    case MessageType.TripBookSyncSetNonGpsTrackGroupEndGeocoding:
                        this.ProcessTripBookSyncSetNonGpsTrackGroupEndGeocoding((MessageTripBookSyncSetNonGpsTrackGroupEndGeocoding)msg);
                        break;
                    // ExpenseSync rows come from the AllMyExpenses request, while the
                    // TripBookExpense and TripBookSyncExpense cases are live expense changes with
                    // a Version.
                    case MessageType.ExpenseSync:
                        this.ProcessMessageExpenseSync((MessageRequestResponseExpenseSync)msg);
                        break;
                    case MessageType.AllMyExpensesResponded:
                        this.ProcessAllMyExpensesResponded((MessageRequestAllMyExpensesResponded)msg);
                        break;
                    case MessageType.TripBookExpenseIsInTrashUpdated:
                        ProcessTripBookExpenseIsInTrashUpdated((MessageTripBookExpenseIsInTrashUpdated)msg);
                        break;
                    case MessageType.TripBookExpenseNoteUpdated:
                        ProcessTripBookExpenseNoteUpdated((MessageTripBookExpenseNoteUpdated)msg);
                        break;
                    case MessageType.TripBookExpenseCostUpdated:
                        ProcessTripBookExpenseCostUpdated((MessageTripBookExpenseCostUpdated)msg);
                        break;
                    case MessageType.TripBookExpenseMissedPreviousFillUpUpdated:
                        ProcessTripBookExpenseMissedPreviousFillUpUpdated((MessageTripBookExpenseMissedPreviousFillUpUpdated)msg);
                        break;
                    case MessageType.TripBookExpenseIsPartialFillUpUpdated:
                        ProcessTripBookExpenseIsPartialFillUpUpdated((MessageTripBookExpenseIsPartialFillUpUpdated)msg);
                        break;
                    case MessageType.TripBookExpenseOdometerUpdated:
                        ProcessTripBookExpenseOdometerUpdated((MessageTripBookExpenseOdometerUpdated)msg);
                        break;
                    case MessageType.TripBookExpenseSpentOnUpdated:
                        ProcessTripBookExpenseSpentOnUpdated((MessageTripBookExpenseSpentOnUpdated)msg);
                        break;
                    case MessageType.TripBookExpenseAssetUpdated:
                        ProcessTripBookExpenseAssetUpdated((MessageTripBookExpenseAssetUpdated)msg);
                        break;
                    case MessageType.TripBookSyncExpenseSpentByUpdated:
                        ProcessTripBookSyncExpenseSpentByUpdated((MessageTripBookSyncExpenseSpentByUpdated)msg);
                        break;
                    case MessageType.TripBookSyncExpenseAttributesUpdated:
                        ProcessTripBookSyncExpenseAttributesUpdated((MessageTripBookSyncExpenseAttributesUpdated)msg);
                        break;
                    case MessageType.TripBookSyncNewExpenseAdded:
                        ProcessTripBookSyncNewExpenseAdded((MessageTripBookSyncNewExpenseAdded)msg);
                        break;
                    case MessageType.TripBookSyncPrecalculatedConsumptionColumnsUpdated:
                        ProcessTripBookSyncPrecalculatedConsumptionColumnsUpdated((MessageTripBookSyncPrecalculatedConsumptionColumnsUpdated)msg);
                        break;
                    case MessageType.ExpenseConsumptionUpdate:
                        ProcessExpenseConsumptionUpdate((MessageRequestResponseExpenseConsumptionUpdate)msg);
                        break;
                    case MessageType.VehicleServiceScheduleUpdate:
                        ProcessExpenseVehicleServiceScheduleUpdate((MessageRequestResponseVehicleServiceScheduleUpdate)msg);
                        break;
                    #endregion
                    // These types are recognised on purpose and ignored; several of them are
                    // message kinds this module pushes itself, such as the client geocoding
                    // updates and the manual track group.
                    case MessageType.TripBookSyncTrackStartGeocodingUpdateFromClient:
                    case MessageType.TripBookSyncTrackEndGeocodingUpdateFromClient:
                    case MessageType.TripBookSyncNewManualTrackGroup:
                    case MessageType.TrackGroupSharingChange:
                    case MessageType.TrackGroupSharingChangeResponded:
                        
                        //noop messages
                        break;
                    default:
                        break;
                }

                //remember to keep this up to date with server list
                if (msg is Briveren.ServerBase.Messages.MessageRequestRespondedBase)
                {
                    // Runs after the switch, so the data handler finishes before the request
                    // manager is told the request with this RequestId has been answered.
                    CommunicationRequestsManager.RequestResponded((msg as Briveren.ServerBase.Messages.MessageRequestRespondedBase).RequestId);
                }
                //else -> not a problem skip without notification
            }

            // The method contains no other return, so it reports success for every batch.
            return true;
        }

        /// <summary>
        /// A request reply, not a trip book change, so the repository call receives no Version.
        /// </summary>
        private void ProcessExpenseVehicleServiceScheduleUpdate(MessageRequestResponseVehicleServiceScheduleUpdate m)
        {
            // Passes the whole schedule as the server calculated it: last service by expense, date
            // and odometer, the next service date and odometer, and the update time.
            BriverenRepositoryService.VehicleServiceScheduleUpdatedFromServer(m.AssetId, m.VehicleServiceAttributeValueId, m.LastServiceExpenseId, m.LastServiceOnSutc, m.LastServiceOnOdometer, m.NextServiceOnSutc, m.NextServiceOnOdometer, m.UpdatedOnSutc);
        }


        /// <summary>
        /// Asks the server for a fresh schedule for each vehicle whose schedule the client only
        /// pre-calculated locally. The requests wait in the queue until IsInSyncWithServer drains
        /// it, and ProcessRequest holds them back until expenses are downloaded.
        /// </summary>
        private void CheckForTemporaryVehicleSchedules()
        {
            var vehicleServiceSchedules = BriverenRepositoryService.GetTemporaryPrecalculatedVehicleServiceSchedules();
            foreach (var schedule in vehicleServiceSchedules)
            {
                CommunicationRequestsManager.EnqueueTrackingRequest(new UpdateMyVehicleServiceScheduleRequest() { AssetId = schedule.AssetId, VehicleServiceAttributeValueId = schedule.VehicleServiceAttributeValueId });
            }
        }

  
        private void ProcessExpenseConsumptionUpdate(MessageRequestResponseExpenseConsumptionUpdate m)
        {
            // The null first argument marks this as a request reply; the trip book sync variant of
            // the same repository call passes the change Version there instead.
            BriverenRepositoryService.TripBookSyncPrecalculatedConsumptionUpdatedFromServer(null, m.ExpenseId, m.LitersSinceLastFullTank, m.DistanceSinceLastFullTank, m.DistanceSinceLastFillUp, m.TotalCostSinceLastFullTankBm, m.PrecalculatedConsumptionColumnsUpdatedOnSutc);
        }

        /// <summary>
        /// Queues one UpdateMeWithConsumptionForExpense request for each expense whose consumption
        /// columns were only calculated locally, so the server's values can replace them.
        /// </summary>
        private void CheckForTemporaryConsumptionCalculations()
        {
            var expenses = BriverenRepositoryService.GetExpensesWithTemporaryConsumptionCalculation();
            foreach (var expense in expenses)
            {
                CommunicationRequestsManager.EnqueueTrackingRequest(new UpdateMeWithConsumptionForExpenseRequest() { ExpenseId = expense.ExpenseId});
            }
        }

        /// <summary>
        /// Process any Replys from Trip Book Synchronization.
        /// </summary>
        /// <returns></returns>
        private bool ProcessRequest(CommunicationRequestBase request)
        {
            // Each branch returns true when it pushed a message, so HandleTrackingRequests
            // registers the request as awaiting a reply, and false when the request must be
            // dropped.
            lock (requestLock)
            {
                // A bulk trip book request is rejected while another trip book download is
                // outstanding or before the initial from-now download has completed, because both
                // fill the same shared caches.
                if (request is TrackGroupsRequest)
                {
                    if (this.tripBookSyncRequestSent)
                        return false;

                    if (InitialTripBookReceived == false)
                        return false;                   

                    var trackint = request as TrackGroupsRequest;

                    // The flag is set before the push so reply messages handled on another thread
                    // already find the request marked as sent.
                    this.tripBookSyncRequestSent = true;

                    // Count and ToTimeSutc come from the queued request, which bounds the page of
                    // track groups the server returns.
                    this.PushMessage(new MessageRequestMyTrackGroups()
                    {
                        RequestId = request.RequestId,
                        Count = trackint.Count,
                        ToTimeSutc = trackint.TimeToSutc
                    });

                    return true;

                }
                else if (request is TrackGroupsFromNowRequest)
                {
                    // The from-now download has no precondition except that no other trip book
                    // download is outstanding; it is the request that first fills the trip book.
                    if (this.tripBookSyncRequestSent)
                        return false;

                    var trackint = request as TrackGroupsFromNowRequest;

                    this.tripBookSyncRequestSent = true;
                    // Marks this download as the initial one as well as outstanding; both flags
                    // are cleared together by the "responded" handlers.
                    this.tripBookSyncInitialRequestSent = true;

                    this.PushMessage(new MessageRequestMyTrackGroupsFromNow()
                    {
                        RequestId = request.RequestId,
                    });

                    return true;
                }
                else if (request is TrackGroupSharingChangeRequest)
                {
                    // Sharing changes carry no flag, so several can be outstanding at once; the
                    // server's answer arrives as TrackGroupSharingInfo.
                    TrackGroupSharingChangeRequest r = request as TrackGroupSharingChangeRequest;
                    this.PushMessage(new MessageRequestTrackGroupSharingChange()
                    {
                        RequestId = request.RequestId,
                        TrackGroupId = r.TrackGroupId,
                        IsShareRequest = r.IsShareRequest
                    });

                    return true;
                }
                else if (request is AllMyExpensesRequest)
                {
                    // Only one full expense download may be outstanding; the flag stays set until
                    // ProcessAllMyExpensesResponded or a disconnect.
                    if (this.allMyExpensesRequestSent)
                        return false;

                    this.allMyExpensesRequestSent = true;

                    var expenseInt = request as AllMyExpensesRequest;

                    this.PushMessage(new MessageRequestAllMyExpenses()
                    {
                        RequestId = request.RequestId,
                    });

                    return true;

                }
                else if (request is UpdateMeWithConsumptionForExpenseRequest)
                {
                    // Consumption updates wait for the full expense download; otherwise the
                    // server's reply could refer to an expense the client has not stored yet.
                    if (!this.ExpensesDownloaded)
                        return false;

                    var expenseInt = request as UpdateMeWithConsumptionForExpenseRequest;

                    this.PushMessage(new MessageRequestUpdateMeWithConsumptionForExpense()
                    {
                        RequestId = request.RequestId,
                        ExpenseId = expenseInt.ExpenseId
                    });

                    return true;

                }
                else if (request is UpdateMyVehicleServiceScheduleRequest)
                {
                    // Same precondition as the consumption request: schedules refer to expenses
                    // and assets, so the expense download must be complete.
                    if (!this.ExpensesDownloaded)
                        return false;

                    var serviceSchedule = request as UpdateMyVehicleServiceScheduleRequest;

                    this.PushMessage(new MessageRequestUpdateMyVehicleServiceSchedule()
                    {
                        RequestId = request.RequestId,
                        AssetId = serviceSchedule.AssetId,
                        VehicleServiceAttributeValueId = serviceSchedule.VehicleServiceAttributeValueId
                    });

                    return true;

                }

                // Unknown request types are reported as not sent and so are dropped by
                // HandleTrackingRequests.
                return false;
            }
        }

        private void ProcessAllMyExpensesResponded(MessageRequestAllMyExpensesResponded messageRequestAllMyExpensesResponded)
        {
            // Setting the cache directly means ExpensesDownloaded no longer needs to check the
            // repository in this process.
            this.expensesDownloaded = true;
            this.allMyExpensesRequestSent = false;

            //clean 
            BriverenAppRepository.DeleteAfterUpgradeTask(AfterDBUpgradeTaskType.DownloadExpenses);
        }

        private void ProcessMessageExpenseSync(MessageRequestResponseExpenseSync m)
        {
            // An unsolicited expense row is only logged; it is still stored below.
            if (!this.allMyExpensesRequestSent)
            {
                Log.Error("Expenses book request NOT sent, but got MessageRequestResponseExpenseSync !");
            }

            //for now expenses can not be updated - ie. newly added expenses
            BriverenRepositoryService.InsertExpenseFromServer(new Expense()
            {
                ExpenseId = m.ExpenseId,
                InstallationId = m.InstallationId,
                ExpenseType = m.ExpenseType,
                CreatedByAccountId = m.CreatedByAccountId,
                CreatedOnSutc = m.CreatedOnSutc,
                SpentByAccountId = m.SpentByAccountId,
                SpentByAccountIdUpdatedOnSutc = m.SpentByAccountIdUpdatedOnSutc,
                SpentOnSutc = m.SpentOnSutc,
                SpentOnUpdatedOnSutc = m.SpentOnUpdatedOnSutc,
                AssetId = m.AssetId,
                AssetUpdatedOnSutc = m.AssetUpdatedOnSutc,
                Odometer = m.Odometer,
                OdometerUpdatedOnSutc = m.OdometerUpdatedOnSutc,
                IsPartialFillUp = m.IsPartialFillUp,
                IsPartialFillUpUpdatedOnSutc = m.IsPartialFillUpUpdatedOnSutc,
                MissedPreviousFillUp = m.MissedPreviousFillUp,
                MissedPreviousFillUpUpdatedOnSutc = m.MissedPreviousFillUpUpdatedOnSutc,
                TotalCostBm = m.TotalCostBm,
                TotalCostBmUpdatedOnSutc = m.TotalCostUpdatedOnSutc,
                UnitCount = m.UnitCount,
                UnitCountUpdatedOnSutc = m.UnitCountUpdatedOnSutc,
                CostPerUnitDm = m.CostPerUnitDm,
                CostPerUnitDmUpdatedOnSutc = m.CostPerUnitUpdatedOnSutc,
                Note = m.Note,
                NoteUpdatedOnSutc = m.NoteUpdatedOnSutc,
                IsInTrash = m.IsInTrash,
                IsInTrashUpdatedOnSutc = m.IsInTrashUpdatedOnSutc,
                TrackGroupId = m.TrackGroupIdHint,
                AttributeValueIds = m.AttributeValues,
                AttributesUpdatedOnSutc = m.AttributeValuesUpdatedOnSutc,
                LitersSinceLastFullTank = m.LitersSinceLastFullTank,
                DistanceSinceLastFullTank = m.DistanceSinceLastFullTank,
                DistanceSinceLastFillUp = m.DistanceSinceLastFillUp,
                TotalCostSinceLastFullTankBm = m.TotalCostSinceLastFullTankBm,
                PrecalculatedConsumptionColumnsUpdatedOnSutc = m.PrecalculatedConsumptionColumnsUpdatedOnSutc,
                ConsumptionTemporaryPrecalculatedByClient = false
            });
        }

        /// <summary>
        /// A change record without an ExpenseId, or one whose expense no longer exists, pushes
        /// nothing, yet CheckForTripBookChanges still counts its version as pushed. The current
        /// asset and its timestamp are read from the expense, so the server gets the latest value,
        /// not the one from when the change was logged.
        /// </summary>
        private void ProcessExpenseAssetChange(TripBookChangeItem change)
        {
            if (!change.ExpenseId.HasValue)
                return;

            var expense = BriverenRepositoryService.GetExpense(change.ExpenseId.Value, false);
            if (expense == null)
                return;

            this.PushMessage(new MessageTripBookExpenseAssetUpdated()
            {
                Version = change.Version,
                ExpenseId = expense.ExpenseId,
                AssetId = expense.AssetId,
                AssetUpdatedOnSutc = expense.AssetUpdatedOnSutc
            });
        }

        /// <summary>
        /// Sends the complete expense as it is stored now, with every field's update timestamp, so
        /// the server can create the expense in one message.
        /// </summary>
        private void ProcessChangeSetNewExpenseAdded(TripBookChangeItem change)
        {
            if (!change.ExpenseId.HasValue)
                return;

            var expense = BriverenRepositoryService.GetExpense(change.ExpenseId.Value, true);
            if (expense == null)
                return;

            this.PushMessage(new MessageTripBookSyncNewExpenseAdded()
            {
                Version = change.Version,
                ExpenseId = expense.ExpenseId,
                InstallationId = expense.InstallationId,
                ExpenseType = expense.ExpenseType,
                CreatedByAccountId = expense.CreatedByAccountId,
                CreatedOnSutc = expense.CreatedOnSutc,
                SpentByAccountId = expense.SpentByAccountId,
                SpentByAccountIdUpdatedOnSutc = expense.SpentByAccountIdUpdatedOnSutc,
                SpentOnSutc = expense.SpentOnSutc,
                SpentOnUpdatedOnSutc = expense.SpentOnUpdatedOnSutc,
                TrackGroupIdHint = expense.TrackGroupId,
                AssetId = expense.AssetId,
                AssetUpdatedOnSutc = expense.AssetUpdatedOnSutc,
                Odometer = expense.Odometer,
                OdometerUpdatedOnSutc = expense.OdometerUpdatedOnSutc,
                IsPartialFillUp = expense.IsPartialFillUp,
                IsPartialFillUpUpdatedOnSutc = expense.IsPartialFillUpUpdatedOnSutc,
                MissedPreviousFillUp = expense.MissedPreviousFillUp,
                MissedPreviousFillUpUpdatedOnSutc = expense.MissedPreviousFillUpUpdatedOnSutc,
                TotalCostBm = expense.TotalCostBm,
                TotalCostUpdatedOnSutc = expense.TotalCostBmUpdatedOnSutc,
                UnitCount = expense.UnitCount,
                UnitCountUpdatedOnSutc = expense.UnitCountUpdatedOnSutc,
                CostPerUnitDm = expense.CostPerUnitDm,
                CostPerUnitUpdatedOnSutc = expense.CostPerUnitDmUpdatedOnSutc,
                Note = expense.Note,
                NoteUpdatedOnSutc = expense.NoteUpdatedOnSutc,
                IsInTrash = expense.IsInTrash,
                IsInTrashUpdatedOnSutc = expense.IsInTrashUpdatedOnSutc,
                AttributeValues = expense.AttributeValueIds,
                AttributeValuesUpdatedOnSutc = expense.AttributesUpdatedOnSutc
            });
        }

        /// <summary>
        /// The attribute timestamp on the expense must equal the change record's UpdatedOnSutc; if
        /// a later edit moved it, for example change at 1000 but expense now at 1200, only an empty
        /// change with this Version is sent, and the later change record will carry the data.
        /// </summary>
        private void ProcessExpenseAttributesChange(TripBookChangeItem change)
        {
            if (!change.ExpenseId.HasValue)
                return;

            var expense = BriverenRepositoryService.GetExpense(change.ExpenseId.Value, true);
            if (expense == null)
                return;

            if (expense.AttributesUpdatedOnSutc != change.UpdatedOnSutc)
            {
                //sync error / possible duplicate 
                this.PushMessage(new MessageTripBookSyncEmptyChange()
                {
                    //because this is not bull clean followup
                    Version = change.Version
                });
            }
            else
            {
                // The attribute ids are sent with their own timestamp, which matches
                // change.UpdatedOnSutc after the check above.
                this.PushMessage(new MessageTripBookSyncExpenseAttributesUpdated()
                {
                    Version = change.Version,
                    ExpenseId = expense.ExpenseId,
                    AttributeValues = expense.AttributeValueIds,
                    UpdatedOnSutc = expense.AttributesUpdatedOnSutc
                });
            }
        }

        /// <summary>
        /// Expense Note Updated.
        /// </summary>
        /// <param name="change"></param>
        private void ProcessExpenseNoteUpdated(TripBookChangeItem change)
        {
            // Expense field changes such as this one skip the timestamp check, so the note and its
            // timestamp as currently stored are sent under this change's Version.
            if (!change.ExpenseId.HasValue)
                return;

            var expense = BriverenRepositoryService.GetExpense(change.ExpenseId.Value, false);
            if (expense == null)
                return;

            this.PushMessage(new MessageTripBookExpenseNoteUpdated()
            {
                Version = change.Version,
                ExpenseId = expense.ExpenseId,
                Note = expense.Note,
                NoteUpdatedOnSutc = expense.NoteUpdatedOnSutc
            });
        }

        /// <summary>
        /// Expense IsInTrash Updated.
        /// </summary>
        /// <param name="change"></param>
        private void ProcessExpenseIsInTrashUpdated(TripBookChangeItem change)
        {
            // Sends the current trash state; restoring and trashing both use this message.
            if (!change.ExpenseId.HasValue)
                return;

            var expense = BriverenRepositoryService.GetExpense(change.ExpenseId.Value, false);
            if (expense == null)
                return;

            this.PushMessage(new MessageTripBookExpenseIsInTrashUpdated()
            {
                Version = change.Version,
                ExpenseId = expense.ExpenseId,
                IsInTrash = expense.IsInTrash,
                IsInTrashUpdatedOnSutc = expense.IsInTrashUpdatedOnSutc
            });
        }

        /// <summary>
        /// Expense SpentOn Updated.
        /// </summary>
        /// <param name="change"></param>
        private void ProcessExpenseSpentOnUpdated(TripBookChangeItem change)
        {
            // Sends the current spent-on time together with the time that field was last edited.
            if (!change.ExpenseId.HasValue)
                return;

            var expense = BriverenRepositoryService.GetExpense(change.ExpenseId.Value, false);
            if (expense == null)
                return;

            this.PushMessage(new MessageTripBookExpenseSpentOnUpdated()
            {
                Version = change.Version,
                ExpenseId = expense.ExpenseId,
                SpentOnSutc = expense.SpentOnSutc,
                SpentOnUpdatedOnSutc = expense.SpentOnUpdatedOnSutc
            });
        }

        /// <summary>
        /// Expense Cost Updated.
        /// </summary>
        /// <param name="change"></param>
        private void ProcessExpenseCostUpdated(TripBookChangeItem change)
        {
            // Cost per unit, total cost and unit count travel together, each with its own update
            // timestamp, because one cost edit can change all three.
            if (!change.ExpenseId.HasValue)
                return;

            var expense = BriverenRepositoryService.GetExpense(change.ExpenseId.Value, false);
            if (expense == null)
                return;

            this.PushMessage(new MessageTripBookExpenseCostUpdated()
            {
                Version = change.Version,
                ExpenseId = expense.ExpenseId,
                CostPerUnitDm = expense.CostPerUnitDm,
                CostPerUnitDmUpdatedOnSutc = expense.CostPerUnitDmUpdatedOnSutc,
                TotalCostBm = expense.TotalCostBm,
                TotalCostBmUpdatedOnSutc = expense.TotalCostBmUpdatedOnSutc,
                UnitCount = expense.UnitCount,
                UnitCountUpdatedOnSutc = expense.UnitCountUpdatedOnSutc,
            });
        }

        /// <summary>
        /// Expense MissedPreviousFillUp Updated.
        /// </summary>
        /// <param name="change"></param>
        private void ProcessExpenseMissedPreviousFillUpUpdated(TripBookChangeItem change)
        {
            // Sends the stored MissedPreviousFillUp flag and its timestamp.
            if (!change.ExpenseId.HasValue)
                return;

            var expense = BriverenRepositoryService.GetExpense(change.ExpenseId.Value, false);
            if (expense == null)
                return;

            this.PushMessage(new MessageTripBookExpenseMissedPreviousFillUpUpdated()
            {
                Version = change.Version,
                ExpenseId = expense.ExpenseId,
                MissedPreviousFillUp = expense.MissedPreviousFillUp,
                MissedPreviousFillUpUpdatedOnSutc = expense.MissedPreviousFillUpUpdatedOnSutc
            });
        }

        /// <summary>
        /// Expense IsPartialFillUp Updated.
        /// </summary>
        /// <param name="change"></param>
        private void ProcessExpenseIsPartialFillUpUpdated(TripBookChangeItem change)
        {
            // Sends the stored IsPartialFillUp flag and its timestamp.
            if (!change.ExpenseId.HasValue)
                return;

            var expense = BriverenRepositoryService.GetExpense(change.ExpenseId.Value, false);
            if (expense == null)
                return;

            this.PushMessage(new MessageTripBookExpenseIsPartialFillUpUpdated()
            {
                Version = change.Version,
                ExpenseId = expense.ExpenseId,
                IsPartialFillUp = expense.IsPartialFillUp,
                IsPartialFillUpUpdatedOnSutc = expense.IsPartialFillUpUpdatedOnSutc
            });
        }

        /// <summary>
        /// Expense Odometer Updated.
        /// </summary>
        /// <param name="change"></param>
        private void ProcessExpenseOdometerUpdated(TripBookChangeItem change)
        {
            // Sends the stored odometer reading and its timestamp.
            if (!change.ExpenseId.HasValue)
                return;

            var expense = BriverenRepositoryService.GetExpense(change.ExpenseId.Value, false);
            if (expense == null)
                return;

            this.PushMessage(new MessageTripBookExpenseOdometerUpdated()
            {
                Version = change.Version,
                ExpenseId = expense.ExpenseId,
                Odometer = expense.Odometer,
                OdometerUpdatedOnSutc = expense.OdometerUpdatedOnSutc
            });
        }

        /// <summary>
        /// Trip Book Sync Precalculated Consumption Columns Updated.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncPrecalculatedConsumptionColumnsUpdated(MessageTripBookSyncPrecalculatedConsumptionColumnsUpdated m)
        {
            // The same repository call as ProcessExpenseConsumptionUpdate, but with the change
            // Version, because this is a trip book sync change.
            BriverenRepositoryService.TripBookSyncPrecalculatedConsumptionUpdatedFromServer(m.Version, m.ExpenseId, m.LitersSinceLastFullTank, m.DistanceSinceLastFullTank, m.DistanceSinceLastFillUp, m.TotalCostSinceLastFullTankBm, m.UpdatedOnSutc);
        }

        private void ProcessTripBookSyncNewExpenseAdded(MessageTripBookSyncNewExpenseAdded m)
        {
            // Built from the sync message like the ExpenseSync row, with the consumption columns
            // marked as server-calculated.
            Expense newExpense = new Expense()
            {
                ExpenseId = m.ExpenseId,
                InstallationId = m.InstallationId,
                ExpenseType = m.ExpenseType,
                CreatedByAccountId = m.CreatedByAccountId,
                CreatedOnSutc = m.CreatedOnSutc,
                SpentByAccountId = m.SpentByAccountId,
                SpentByAccountIdUpdatedOnSutc = m.SpentByAccountIdUpdatedOnSutc,
                SpentOnSutc = m.SpentOnSutc,
                SpentOnUpdatedOnSutc = m.SpentOnUpdatedOnSutc,
                AssetId = m.AssetId,
                AssetUpdatedOnSutc = m.AssetUpdatedOnSutc,
                Odometer = m.Odometer,
                OdometerUpdatedOnSutc = m.OdometerUpdatedOnSutc,
                IsPartialFillUp = m.IsPartialFillUp,
                IsPartialFillUpUpdatedOnSutc = m.IsPartialFillUpUpdatedOnSutc,
                MissedPreviousFillUp = m.MissedPreviousFillUp,
                MissedPreviousFillUpUpdatedOnSutc = m.MissedPreviousFillUpUpdatedOnSutc,
                TotalCostBm = m.TotalCostBm,
                TotalCostBmUpdatedOnSutc = m.TotalCostUpdatedOnSutc,
                UnitCount = m.UnitCount,
                UnitCountUpdatedOnSutc = m.UnitCountUpdatedOnSutc,
                CostPerUnitDm = m.CostPerUnitDm,
                CostPerUnitDmUpdatedOnSutc = m.CostPerUnitUpdatedOnSutc,
                Note = m.Note,
                NoteUpdatedOnSutc = m.NoteUpdatedOnSutc,
                IsInTrash = m.IsInTrash,
                IsInTrashUpdatedOnSutc = m.IsInTrashUpdatedOnSutc,
                TrackGroupId = m.TrackGroupIdHint,
                AttributeValueIds = m.AttributeValues,
                AttributesUpdatedOnSutc = m.AttributeValuesUpdatedOnSutc,
                LitersSinceLastFullTank = m.LitersSinceLastFullTank,
                DistanceSinceLastFullTank = m.DistanceSinceLastFullTank,
                DistanceSinceLastFillUp = m.DistanceSinceLastFillUp,
                TotalCostSinceLastFullTankBm = m.TotalCostSinceLastFullTankBm,
                PrecalculatedConsumptionColumnsUpdatedOnSutc = m.PrecalculatedConsumptionColumnsUpdatedOnSutc,
                ConsumptionTemporaryPrecalculatedByClient = false
            };

            // The new expense and the change Version go to the repository in one call.
            Briveren.Client.Services.Services.BriverenRepositoryService.TripBookSyncNewExpenseAdded(m.Version, newExpense);
        }

        private void ProcessTripBookSyncExpenseAttributesUpdated(MessageTripBookSyncExpenseAttributesUpdated m)
        {
            // Forwards the expense attribute change and its Version; the handlers below forward
            // one expense field each the same way.
            BriverenRepositoryService.TripBookSyncExpenseAttributesUpdatedFromServer(m.Version, m.ExpenseId, m.AttributeValues, m.UpdatedOnSutc);
        }

        private void ProcessTripBookSyncExpenseSpentByUpdated(MessageTripBookSyncExpenseSpentByUpdated m)
        {
            // The spent-by account id and its edit time come from the message.
            BriverenRepositoryService.TripBookSyncExpenseSpentByUpdatedFromServer(m.Version, m.ExpenseId, m.SpentByAccountId, m.SpentByAccountIdUpdatedOnSutc);
        }

        private void ProcessTripBookExpenseAssetUpdated(MessageTripBookExpenseAssetUpdated m)
        {
            BriverenRepositoryService.TripBookSyncExpenseAssetUpdatedFromServer(m.Version, m.ExpenseId, m.AssetId, m.AssetUpdatedOnSutc);
        }

        private void ProcessTripBookExpenseSpentOnUpdated(MessageTripBookExpenseSpentOnUpdated m)
        {
            BriverenRepositoryService.TripBookSyncExpenseSpentOnUpdatedFromServer(m.Version, m.ExpenseId, m.SpentOnSutc, m.SpentOnUpdatedOnSutc);
        }

        private void ProcessTripBookExpenseOdometerUpdated(MessageTripBookExpenseOdometerUpdated m)
        {
            BriverenRepositoryService.TripBookSyncExpenseOdometerUpdatedFromServer(m.Version, m.ExpenseId, m.Odometer, m.OdometerUpdatedOnSutc);
        }

        private void ProcessTripBookExpenseIsPartialFillUpUpdated(MessageTripBookExpenseIsPartialFillUpUpdated m)
        {
            BriverenRepositoryService.TripBookSyncExpenseIsPartialFillUpUpdatedFromServer(m.Version, m.ExpenseId, m.IsPartialFillUp, m.IsPartialFillUpUpdatedOnSutc);
        }

        private void ProcessTripBookExpenseMissedPreviousFillUpUpdated(MessageTripBookExpenseMissedPreviousFillUpUpdated m)
        {
            BriverenRepositoryService.TripBookSyncExpenseMissedPreviousFillUpUpdatedFromServer(m.Version, m.ExpenseId, m.MissedPreviousFillUp, m.MissedPreviousFillUpUpdatedOnSutc);
        }

        private void ProcessTripBookExpenseCostUpdated(MessageTripBookExpenseCostUpdated m)
        {
            // Cost fields arrive as a group, in the order total, unit count and cost per unit,
            // each with its own timestamp.
            BriverenRepositoryService.TripBookSyncExpenseCostUpdatedFromServer(m.Version, m.ExpenseId, m.TotalCostBm, m.TotalCostBmUpdatedOnSutc, m.UnitCount, m.UnitCountUpdatedOnSutc, m.CostPerUnitDm, m.CostPerUnitDmUpdatedOnSutc);
        }

        private void ProcessTripBookExpenseNoteUpdated(MessageTripBookExpenseNoteUpdated m)
        {
            BriverenRepositoryService.TripBookSyncExpenseNoteUpdatedFromServer(m.Version, m.ExpenseId, m.Note, m.NoteUpdatedOnSutc);
        }

        private void ProcessTripBookExpenseIsInTrashUpdated(MessageTripBookExpenseIsInTrashUpdated m)
        {
            // The trash flag and its edit time come from the message.
            BriverenRepositoryService.TripBookSyncExpenseIsInTrashUpdatedFromServer(m.Version, m.ExpenseId, m.IsInTrash, m.IsInTrashUpdatedOnSutc);
        }


        /// <summary>
        /// Inspect Trip Book to see if there are any changes.
        /// unknownVehicle, public, asset, small, precision -> TrackGroupInfo
        /// ticks, latitude, longitude, altitude, gsm-signal,  -> TrackPoint
        /// </summary>
        private void CheckForTripBookChanges()
        {
            //use this lock to prevent multiple alike requests at the same time
            lock (trackingSyncLock)
            {
                //which is my highest known version
                int lastTripBookChangeVersion = SyncParametersProvider.GetSyncVersion(PeerSessionSyncParameter.LastTripBookChangeVersion);

                //get which version is highest currently                
                SyncParameterItem lastTripBookMyHighestVersionSyncParam = BriverenAppRepository.GetSyncParameterValue(SyncParametersIdentifiers.LastTripBookChangeVersion, SyncParameterType.MyHighest);
                // The highest change version stored locally; 0 when no parameter exists yet.
                int tripBookVersionDb = 0;
                if (lastTripBookMyHighestVersionSyncParam != null)
                {
                    tripBookVersionDb = lastTripBookMyHighestVersionSyncParam.Value;
                }

                // Nothing is pushed when the server already knows the local highest version, or
                // when everything up to the server's version was already pushed in this
                // connection. Example: server 40, local 45, pushed 0: changes from 40 go out and
                // pushed becomes 45; a second call while the server still says 40 starts from 45;
                // once the server reports 45 the first test returns.
                if (lastTripBookChangeVersion == tripBookVersionDb || (lastTripBookChangeVersion == this.tripBookVersionAlreadyPushed && this.tripBookVersionAlreadyPushed > 0))
                {
                    return;
                }
                else if (this.tripBookVersionAlreadyPushed > lastTripBookChangeVersion)
                {
                    // Resumes after the last pushed change instead of the server's older version,
                    // so changes already in the queue are not sent again.
                    lastTripBookChangeVersion = this.tripBookVersionAlreadyPushed;
                }

                //differs push everything in between
                //inspect all changes after this one
                foreach (TripBookChangeItem change in BriverenRepositoryService.GetTripBookChangeItems(lastTripBookChangeVersion))
                {
                    // Change types not listed here push nothing, but their version is still
                    // recorded below.
                    switch (change.ChangeType)
                    {
                        #region New Revolution change types

                        // Geocoding, track group edits, manual track groups and the non-GPS start
                        // and end values each have their own handler.
                        case TripBookChangeType.TrackStartGeocodingUpdate:
                            this.ProcessChangeTrackStartGeocodingUpdate(change);
                            break;
                        case TripBookChangeType.TrackEndGeocodingUpdate:
                            this.ProcessChangeTrackEndGeocodingUpdate(change);
                            break;
                        case TripBookChangeType.TrackGroupAttributesUpdated:
                            this.ProcessChangeTrackGroupAttributesUpdated(change);
                            break;
                        case TripBookChangeType.TrackGroupMovedToTrash:
                            this.ProcessChangeTrackGroupMovedToTrash(change);
                            break;
                        case TripBookChangeType.TrackGroupNameChange:
                            this.ProcessChangeTrackGroupNameChange(change);
                            break;
                        case TripBookChangeType.TrackGroupPermissionChanged:
                            this.ProcessChangeTrackGroupPermissionChanged(change);
                            break;
                        case TripBookChangeType.TrackGroupCustomAddressFromChanged:
                            this.ProcessChangeTrackGroupCustomAddressFromChanged(change);
                            break;
                        case TripBookChangeType.TrackGroupCustomAddressToChanged:
                            this.ProcessChangeTrackGroupCustomAddressToChanged(change);
                            break;
                        case TripBookChangeType.TrackGroupOdometerStartAdjustment:
                            this.ProcessChangeTrackGroupOdometerStartAdjustment(change);
                            break;
                        case TripBookChangeType.TrackGroupOdometerEndAdjustment:
                            this.ProcessChangeTrackGroupOdometerEndAdjustment(change);
                            break;
                        case TripBookChangeType.TrackGroupDistanceAdjustment:
                            this.ProcessChangeTrackGroupDistanceAdjustment(change);
                            break;

                        case TripBookChangeType.NewTrackGroupManuallyAddedOnMobileDevice:
                            this.ProcessChangeNewTrackGroupManuallyAddedOnMobileDevice(change);
                            break;


                        case TripBookChangeType.SetNonTrackGroupStartPosition:
                            this.ProcessChangeSetNonTrackGroupStartPosition(change);
                            break;
                        case TripBookChangeType.SetNonTrackGroupStartGeocoding:
                            this.ProcessChangeSetNonTrackGroupStartGeocoding(change);
                            break;
                        case TripBookChangeType.SetNonTrackGroupEndPosition:
                            this.ProcessChangeSetNonTrackGroupEndPosition(change);
                            break;
                        case TripBookChangeType.SetNonTrackGroupEndGeocoding:
                            this.ProcessChangeSetNonTrackGroupEndGeocoding(change);
                            break;
                        #endregion

                        #region Expenses Book 

                        // Expense changes use the same loop, so track and expense changes reach
                        // the server in version order.
                        case TripBookChangeType.SetNewExpenseAdded:
                            this.ProcessChangeSetNewExpenseAdded(change);
                            break;
                        case TripBookChangeType.ExpenseAssetUpdated:
                            this.ProcessExpenseAssetChange(change);
                            break;
                        case TripBookChangeType.ExpenseOdometerUpdated:
                            this.ProcessExpenseOdometerUpdated(change);
                            break;
                        case TripBookChangeType.ExpenseIsPartialFillUpUpdated:
                            this.ProcessExpenseIsPartialFillUpUpdated(change);
                            break;
                        case TripBookChangeType.ExpenseMissedPreviousFillUpUpdated:
                            this.ProcessExpenseMissedPreviousFillUpUpdated(change);
                            break;
                        case TripBookChangeType.ExpenseCostUpdated:
                            this.ProcessExpenseCostUpdated(change);
                            break;
                        case TripBookChangeType.ExpenseSpentOnUpdated:
                            this.ProcessExpenseSpentOnUpdated(change);
                            break;
                        case TripBookChangeType.ExpenseNoteUpdated:
                            this.ProcessExpenseNoteUpdated(change);
                            break;
                        case TripBookChangeType.ExpenseIsInTrashUpdated:
                            this.ProcessExpenseIsInTrashUpdated(change);
                            break;
                        case TripBookChangeType.ExpenseAttributesUpdated:
                            this.ProcessExpenseAttributesChange(change);
                            break;

                        #endregion
                    }

                    // Updated after every change, including those that pushed nothing, so the next
                    // scan resumes after this version.
                    this.tripBookVersionAlreadyPushed = change.Version;
                }
            }
        }

        /// <summary>
        /// Sends the start address of a track group that has no GPS track. The address comes from
        /// the group's first track, and the time from the group's
        /// NonGpsTrackGroupStartGeocodingUpdatedOnSutc. A missing group id, group or first track
        /// pushes nothing.
        /// </summary>
        private void ProcessChangeSetNonTrackGroupStartGeocoding(TripBookChangeItem change)
        {
            if (!change.TrackGroupId.HasValue)
                return;

            TrackGroup trackGroup = BriverenRepositoryService.GetTrackGroup(change.TrackGroupId.Value, true, true);
            if (trackGroup == null)
                return;

            Track firstTrack = trackGroup.FirstTrack;
            if (firstTrack == null)
                return;

            PushMessage(new MessageTripBookSyncSetNonGpsTrackGroupStartGeocoding()
            {
                Version = change.Version,
                TrackGroupId = trackGroup.TrackGroupId,
                UpdatedOnSutc = trackGroup.TrackGroupInfo.NonGpsTrackGroupStartGeocodingUpdatedOnSutc,
                LongAddress = firstTrack.LongAddressFrom,
                ShortAddress = firstTrack.ShortAddressFrom,
                SerializedReverseGeocoding = firstTrack.SerializedReverseGeocodingFrom
            });
        }

        /// <summary>
        /// The end counterpart: address fields come from the group's last track, and the time from
        /// the group's end geocoding timestamp.
        /// </summary>
        private void ProcessChangeSetNonTrackGroupEndGeocoding(TripBookChangeItem change)
        {
            if (!change.TrackGroupId.HasValue)
                return;

            TrackGroup trackGroup = BriverenRepositoryService.GetTrackGroup(change.TrackGroupId.Value, true, true);
            if (trackGroup == null)
                return;

            Track lastTrack = trackGroup.LastTrack;
            if (lastTrack == null)
                return;

            PushMessage(new MessageTripBookSyncSetNonGpsTrackGroupEndGeocoding()
            {
                Version = change.Version,
                TrackGroupId = trackGroup.TrackGroupId,
                UpdatedOnSutc = trackGroup.TrackGroupInfo.NonGpsTrackGroupEndGeocodingUpdatedOnSutc,
                LongAddress = lastTrack.LongAddressTo,
                ShortAddress = lastTrack.ShortAddressTo,
                SerializedReverseGeocoding = lastTrack.SerializedReverseGeocodingTo
            });
        }

        /// <summary>
        /// Sends the first track point of the group as the non-GPS start position. When the point
        /// or its position is missing, only IsPositionNull true is sent with the version, group id
        /// and timestamp.
        /// </summary>
        private void ProcessChangeSetNonTrackGroupStartPosition(TripBookChangeItem change)
        {
            if (!change.TrackGroupId.HasValue)
                return;

            TrackGroup trackGroup = BriverenRepositoryService.GetTrackGroup(change.TrackGroupId.Value, true, true);
            if (trackGroup == null)
                return;

            TrackPoint trackPoint = BriverenRepositoryService.GetTrackGroupFirstTrackPoint(trackGroup);
            if (trackPoint != null && trackPoint.Position != null)
            {
                // Distance and duration are stored as int and sent as uint, so the message fields
                // hold the stored non-negative values unchanged.
                PushMessage(new MessageTripBookSyncSetNonGpsTrackGroupStartPosition()
                {
                    Version = change.Version,
                    TrackGroupId = trackGroup.TrackGroupId,
                    UpdatedOnSutc = trackGroup.TrackGroupInfo.NonGpsTrackGroupStartPositionUpdatedOnSutc,
                    IsPositionNull = false,
                    BatteryStatus = trackPoint.BatteryStatus,
                    DistanceFromStart = (uint)trackPoint.DistanceFromStart,
                    DurationFromStart = (uint)trackPoint.DurationFromStart,
                    GSMSignal = trackPoint.GSMSignal,
                    InternetConnectivity = trackPoint.InternetConnectivity,
                    RecordedOnSutc = trackPoint.RecordedOnSutc,
                    HorizontalAccuracy = trackPoint.Position.HorizontalAccuracy,
                    VerticalAccuracy = trackPoint.Position.VerticalAccuracy,
                    Altitude = trackPoint.Position.Altitude,
                    Speed = trackPoint.Position.Speed,
                    X = trackPoint.Position.X,
                    Y = trackPoint.Position.Y
                });
            }
            else
            {
                PushMessage(new MessageTripBookSyncSetNonGpsTrackGroupStartPosition()
                {
                    Version = change.Version,
                    TrackGroupId = trackGroup.TrackGroupId,
                    UpdatedOnSutc = trackGroup.TrackGroupInfo.NonGpsTrackGroupStartPositionUpdatedOnSutc,
                    IsPositionNull = true
                });
            }
        }

        /// <summary>
        /// Mirror of the start position, using the group's last track point and the end timestamp.
        /// </summary>
        private void ProcessChangeSetNonTrackGroupEndPosition(TripBookChangeItem change)
        {
            if (!change.TrackGroupId.HasValue)
                return;

            TrackGroup trackGroup = BriverenRepositoryService.GetTrackGroup(change.TrackGroupId.Value, true, true);
            if (trackGroup == null)
                return;

            TrackPoint trackPoint = BriverenRepositoryService.GetTrackGroupLastTrackPoint(trackGroup);
            if (trackPoint != null && trackPoint.Position != null)
            {
                PushMessage(new MessageTripBookSyncSetNonGpsTrackGroupEndPosition()
                {
                    Version = change.Version,
                    TrackGroupId = trackGroup.TrackGroupId,
                    UpdatedOnSutc = trackGroup.TrackGroupInfo.NonGpsTrackGroupEndPositionUpdatedOnSutc,
                    IsPositionNull = false,
                    BatteryStatus = trackPoint.BatteryStatus,
                    DistanceFromStart = (uint)trackPoint.DistanceFromStart,
                    DurationFromStart = (uint)trackPoint.DurationFromStart,
                    GSMSignal = trackPoint.GSMSignal,
                    InternetConnectivity = trackPoint.InternetConnectivity,
                    RecordedOnSutc = trackPoint.RecordedOnSutc,
                    HorizontalAccuracy = trackPoint.Position.HorizontalAccuracy,
                    VerticalAccuracy = trackPoint.Position.VerticalAccuracy,
                    Altitude = trackPoint.Position.Altitude,
                    Speed = trackPoint.Position.Speed,
                    X = trackPoint.Position.X,
                    Y = trackPoint.Position.Y
                });
            }
            else
            {
                PushMessage(new MessageTripBookSyncSetNonGpsTrackGroupEndPosition()
                {
                    Version = change.Version,
                    TrackGroupId = trackGroup.TrackGroupId,
                    UpdatedOnSutc = trackGroup.TrackGroupInfo.NonGpsTrackGroupEndPositionUpdatedOnSutc,
                    IsPositionNull = true
                });
            }
        }

        /// <summary>
        /// Sends a track group entered by hand on this device. StartedOnSutc and FinishedOnSutc are
        /// read with .Value, so both must be set or the call throws. Place ids and coordinates are
        /// sent as null, and the installation id and platform come from the running app.
        /// </summary>
        private void ProcessChangeNewTrackGroupManuallyAddedOnMobileDevice(TripBookChangeItem change)
        {
            if (!change.TrackGroupId.HasValue)
                return;

            TrackGroup trackGroup = BriverenRepositoryService.GetTrackGroup(change.TrackGroupId.Value, true, true);
            if (trackGroup == null)
                return;

            this.PushMessage(new MessageTripBookSyncNewManualTrackGroup()
            {
                Version = change.Version,
                TrackGroupId = trackGroup.TrackGroupId,
                AssetId = trackGroup.AssetId,
                AttributeValues = trackGroup.AttributeValueIds.ToArray(),
                CustomAddressFrom = trackGroup.CustomAddressFrom,
                CustomAddressTo = trackGroup.CustomAddressTo,
                InstallationId = AppEnvironmentService.Instance.InstallationId,
                Name = trackGroup.Name,
                OdometerStart = trackGroup.OdometerStartMeasured,
                OdometerEnd = trackGroup.OdometerEndMeasured,
                StartedOnSutc = trackGroup.StartedOnSutc.Value,
                FinishedOnSutc = trackGroup.FinishedOnSutc.Value,
                Permission = trackGroup.Permission,
                PlaceIdFrom = null,
                PlaceIdTo = null,
                Platform = AppEnvironmentService.Instance.Platform,
                TrackOrigin = trackGroup.TrackOrigin,
                XFrom = null,
                YFrom = null,
                XTo = null,
                YTo = null,
                TrackLength = trackGroup.DistanceMeasured,
            });
        }

        /// <summary>
        /// The adjustment's update time must equal the change record's UpdatedOnSutc; otherwise an
        /// empty change keeps this Version moving without data, and the later change record will
        /// carry the value.
        /// </summary>
        private void ProcessChangeTrackGroupDistanceAdjustment(TripBookChangeItem change)
        {
            if (!change.TrackGroupId.HasValue)
                return;

            TrackGroupInfo tgInfo = BriverenRepositoryService.GetTrackGroupInfo(change.TrackGroupId.Value);
            if (tgInfo == null)
                return;

            if (tgInfo.DistanceAdjustmentUpdatedOnSutc != change.UpdatedOnSutc)
            {
                //sync error / possible duplicate 
                PushMessage(new MessageTripBookSyncEmptyChange()
                {
                    //because this is not bull clean followup
                    Version = change.Version,
                });

                return;
            }


            // A null adjustment timestamp is sent as 0; the equality check above has already
            // compared it with the change record.
            this.PushMessage(new MessageTripBookSyncTrackGroupDistanceAdjustmentChange()
            {
                Version = change.Version,
                TrackGroupId = tgInfo.TrackGroupId,
                DistanceAdjustment = tgInfo.DistanceAdjustment,
                DistanceAdjustmentUpdatedOnSutc = tgInfo.DistanceAdjustmentUpdatedOnSutc ?? 0
            });
        }

        /// <summary>
        /// Custom end address: checked against CustomAddressToUpdatedOnSutc, then sent with the
        /// change's timestamp.
        /// </summary>
        private void ProcessChangeTrackGroupCustomAddressToChanged(TripBookChangeItem change)
        {
            if (!change.TrackGroupId.HasValue)
                return;

            TrackGroupInfo tgInfo = BriverenRepositoryService.GetTrackGroupInfo(change.TrackGroupId.Value);
            if (tgInfo == null)
                return;

            if (tgInfo.CustomAddressToUpdatedOnSutc != change.UpdatedOnSutc)
            {
                //sync error / possible duplicate 
                PushMessage(new MessageTripBookSyncEmptyChange()
                {
                    //because this is not bull clean followup
                    Version = change.Version,
                });

                return;
            }

            this.PushMessage(new MessageTripBookSyncTrackGroupCustomAddressToChanged()
            {
                Version = change.Version,
                UpdatedOnSutc = change.UpdatedOnSutc,
                CustomAddress = tgInfo.CustomAddressTo,
                TrackGroupId = tgInfo.TrackGroupId
            });
        }

        /// <summary>
        /// Custom start address: same pattern as the end address, using the "from" fields.
        /// </summary>
        private void ProcessChangeTrackGroupCustomAddressFromChanged(TripBookChangeItem change)
        {
            if (!change.TrackGroupId.HasValue)
                return;

            TrackGroupInfo tgInfo = BriverenRepositoryService.GetTrackGroupInfo(change.TrackGroupId.Value);
            if (tgInfo == null)
                return;

            if (tgInfo.CustomAddressFromUpdatedOnSutc != change.UpdatedOnSutc)
            {
                //sync error / possible duplicate 
                PushMessage(new MessageTripBookSyncEmptyChange()
                {
                    //because this is not bull clean followup
                    Version = change.Version,
                });

                return;
            }

            this.PushMessage(new MessageTripBookSyncTrackGroupCustomAddressFromChanged()
            {
                Version = change.Version,
                UpdatedOnSutc = change.UpdatedOnSutc,
                CustomAddress = tgInfo.CustomAddressFrom,
                TrackGroupId = tgInfo.TrackGroupId
            });
        }

        /// <summary>
        /// Permission change: checked against PermissionUpdatedOnSutc, then sends the current
        /// permission.
        /// </summary>
        private void ProcessChangeTrackGroupPermissionChanged(TripBookChangeItem change)
        {
            if (!change.TrackGroupId.HasValue)
                return;

            TrackGroupInfo tgInfo = BriverenRepositoryService.GetTrackGroupInfo(change.TrackGroupId.Value);
            if (tgInfo == null)
                return;

            if (tgInfo.PermissionUpdatedOnSutc != change.UpdatedOnSutc)
            {
                //sync error / possible duplicate 
                PushMessage(new MessageTripBookSyncEmptyChange()
                {
                    //because this is not bull clean followup
                    Version = change.Version,
                });

                return;
            }

            this.PushMessage(new MessageTripBookSyncTrackGroupPermissionChanged()
            {
                Version = change.Version,
                UpdatedOnSutc = change.UpdatedOnSutc,
                Permission = tgInfo.Permission,
                TrackGroupId = tgInfo.TrackGroupId
            });
        }

        /// <summary>
        /// Rename: checked against NameUpdatedOnSutc, then sends the current name.
        /// </summary>
        private void ProcessChangeTrackGroupNameChange(TripBookChangeItem change)
        {
            if (!change.TrackGroupId.HasValue)
                return;

            TrackGroupInfo tgInfo = BriverenRepositoryService.GetTrackGroupInfo(change.TrackGroupId.Value);
            if (tgInfo == null)
                return;

            if (tgInfo.NameUpdatedOnSutc != change.UpdatedOnSutc)
            {
                //sync error / possible duplicate 
                PushMessage(new MessageTripBookSyncEmptyChange()
                {
                    //because this is not bull clean followup
                    Version = change.Version,
                });

                return;
            }

            this.PushMessage(new MessageTripBookSyncTrackGroupNameChange()
            {
                Version = change.Version,
                UpdatedOnSutc = change.UpdatedOnSutc,
                Name = tgInfo.Name,
                TrackGroupId = tgInfo.TrackGroupId
            });
        }

        /// <summary>
        /// Move to trash: checked against IsInTrashUpdatedOnSutc; the message carries only the
        /// group id and time, not the flag value.
        /// </summary>
        private void ProcessChangeTrackGroupMovedToTrash(TripBookChangeItem change)
        {
            if (!change.TrackGroupId.HasValue)
                return;

            TrackGroupInfo tgInfo = BriverenRepositoryService.GetTrackGroupInfo(change.TrackGroupId.Value);
            if (tgInfo == null)
                return;

            if (tgInfo.IsInTrashUpdatedOnSutc != change.UpdatedOnSutc)
            {
                //sync error / possible duplicate 
                this.PushMessage(new MessageTripBookSyncEmptyChange()
                {
                    //because this is not bull clean followup
                    Version = change.Version,
                });

                return;
            }

            PushMessage(new MessageTripBookSyncTrackGroupMovedToTrash()
            {
                Version = change.Version,
                UpdatedOnSutc = change.UpdatedOnSutc,
                TrackGroupId = tgInfo.TrackGroupId
            });
        }

        /// <summary>
        /// Attribute change: checked against AttributesUpdatedOnSutc before the values are loaded.
        /// </summary>
        private void ProcessChangeTrackGroupAttributesUpdated(TripBookChangeItem change)
        {
            if (!change.TrackGroupId.HasValue)
                return;

            TrackGroupInfo tgInfo = BriverenRepositoryService.GetTrackGroupInfo(change.TrackGroupId.Value);
            if (tgInfo == null)
                return;

            if (tgInfo.AttributesUpdatedOnSutc != change.UpdatedOnSutc)
            {
                //sync error / possible duplicate 
                PushMessage(new MessageTripBookSyncEmptyChange()
                {
                    //because this is not bull clean followup
                    Version = change.Version,
                });

                return;
            }

            // TrackGroupInfo from GetTrackGroupInfo does not come with its attribute ids, so they
            // are loaded into tgInfo before the push.
            BriverenRepositoryService.RetrieveTrackGroupAttributeValues(tgInfo);

            this.PushMessage(new MessageTripBookSyncTrackGroupAttributesUpdated()
            {
                Version = change.Version,
                AttributeValues = tgInfo.AttributeValueIds,
                UpdatedOnSutc = change.UpdatedOnSutc,
                TrackGroupId = tgInfo.TrackGroupId
            });
        }

        /// <summary>
        /// Start odometer adjustment: after the timestamp check the value is read with .Value, so a
        /// matching change record is expected to have an adjustment set.
        /// </summary>
        private void ProcessChangeTrackGroupOdometerStartAdjustment(TripBookChangeItem change)
        {
            if (!change.TrackGroupId.HasValue)
                return;

            TrackGroupInfo tgInfo = BriverenRepositoryService.GetTrackGroupInfo(change.TrackGroupId.Value);
            if (tgInfo == null)
                return;

            if (tgInfo.OdometerStartAdjustmentUpdatedOnSutc != change.UpdatedOnSutc)
            {
                //sync error / possible duplicate 
                PushMessage(new MessageTripBookSyncEmptyChange()
                {
                    //because this is not bull clean followup
                    Version = change.Version,
                });

                return;
            }

            PushMessage(new MessageTripBookSyncTrackGroupOdometerStartAdjustment()
            {
                Version = change.Version,
                Odometer = tgInfo.OdometerStartAdjustment.Value,
                UpdatedOnSutc = change.UpdatedOnSutc,
                TrackGroupId = tgInfo.TrackGroupId
            });
        }

        /// <summary>
        /// End odometer adjustment: same pattern with the end fields.
        /// </summary>
        private void ProcessChangeTrackGroupOdometerEndAdjustment(TripBookChangeItem change)
        {
            if (!change.TrackGroupId.HasValue)
                return;

            TrackGroupInfo tgInfo = BriverenRepositoryService.GetTrackGroupInfo(change.TrackGroupId.Value);
            if (tgInfo == null)
                return;

            if (tgInfo.OdometerEndAdjustmentUpdatedOnSutc != change.UpdatedOnSutc)
            {
                //sync error / possible duplicate 
                PushMessage(new MessageTripBookSyncEmptyChange()
                {
                    //because this is not bull clean followup
                    Version = change.Version,
                });

                return;
            }

            PushMessage(new MessageTripBookSyncTrackGroupOdometerEndAdjustment()
            {
                Version = change.Version,
                Odometer = tgInfo.OdometerEndAdjustment.Value,
                UpdatedOnSutc = change.UpdatedOnSutc,
                TrackGroupId = tgInfo.TrackGroupId
            });
        }

        /// <summary>
        /// Sends a track's start address. Nothing new is sent if the server already holds the start
        /// geocoding, so only an empty change keeps the version. A track recorded by this
        /// installation is named by its local TrackId in a FromClient message; a track from another
        /// installation must be named by its ServerTrackId, and without one only an empty change is
        /// sent.
        /// </summary>
        private void ProcessChangeTrackStartGeocodingUpdate(TripBookChangeItem change)
        {
            if (!change.TrackId.HasValue)
                return;

            Track track = BriverenRepositoryService.GetTrack(change.TrackId.Value);
            if (track == null)
                return;

            if (track.ReverseGeocodingFromOnServer)
            {
                //sync error / possible duplicate 
                PushMessage(new MessageTripBookSyncEmptyChange()
                {
                    //because this is not bull clean followup
                    Version = change.Version,
                });

                return;
            }

            // Tracks from this installation are matched on the server by ClientTrackId, so they
            // need no server id.
            if (track.InstallationId == AppEnvironmentService.Instance.InstallationId)
            {
                this.PushMessage(new MessageTripBookSyncTrackStartGeocodingUpdateFromClient()
                {
                    Version = change.Version,
                    ClientTrackId = track.TrackId,
                    LongAddress = track.LongAddressFrom,
                    ShortAddress = track.ShortAddressFrom,
                    SerializedReverseGeocoding = track.SerializedReverseGeocodingFrom,
                });
            }
            else
            {
                if (!track.ServerTrackId.HasValue)
                {
                    //sync error / possible duplicate 
                    PushMessage(new MessageTripBookSyncEmptyChange()
                    {
                        //because this is not bull clean followup
                        Version = change.Version,
                    });

                    return;
                }

                this.PushMessage(new MessageTripBookSyncTrackStartGeocodingUpdate()
                {
                    Version = change.Version,
                    TrackId = track.ServerTrackId.HasValue ? track.ServerTrackId.Value : 0,
                    LongAddress = track.LongAddressFrom,
                    ShortAddress = track.ShortAddressFrom,
                    SerializedReverseGeocoding = track.SerializedReverseGeocodingFrom,
                });
            }
        }

        /// <summary>
        /// End address counterpart, using the "to" fields and ReverseGeocodingToOnServer.
        /// </summary>
        private void ProcessChangeTrackEndGeocodingUpdate(TripBookChangeItem change)
        {
            if (!change.TrackId.HasValue)
                return;

            Track track = BriverenRepositoryService.GetTrack(change.TrackId.Value);
            if (track == null)
                return;

            if (track.ReverseGeocodingToOnServer)
            {
                //sync error / possible duplicate 
                PushMessage(new MessageTripBookSyncEmptyChange()
                {
                    //because this is not bull clean followup
                    Version = change.Version,
                });

                return;
            }

            if (track.InstallationId == AppEnvironmentService.Instance.InstallationId)
            {
                this.PushMessage(new MessageTripBookSyncTrackEndGeocodingUpdateFromClient()
                {
                    Version = change.Version,
                    ClientTrackId = track.TrackId,
                    LongAddress = track.LongAddressTo,
                    ShortAddress = track.ShortAddressTo,
                    SerializedReverseGeocoding = track.SerializedReverseGeocodingTo,
                });
            }
            else
            {
                if (!track.ServerTrackId.HasValue)
                {
                    //sync error / possible duplicate 
                    PushMessage(new MessageTripBookSyncEmptyChange()
                    {
                        //because this is not bull clean followup
                        Version = change.Version,
                    });

                    return;
                }

                this.PushMessage(new MessageTripBookSyncTrackEndGeocodingUpdate()
                {
                    Version = change.Version,
                    TrackId = track.ServerTrackId.HasValue ? track.ServerTrackId.Value : 0,
                    LongAddress = track.LongAddressTo,
                    ShortAddress = track.ShortAddressTo,
                    SerializedReverseGeocoding = track.SerializedReverseGeocodingTo,
                });
            }
        }

        /// <summary>
        /// Process TrackGroup info Sync message.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessMessageTrackGroupInfoSync(MessageRequestResponseTrackGroupInfoSync m)
        {
            // An unsolicited group is logged but still buffered; it stays in the cache until a
            // "responded" message or a disconnect.
            if (!this.tripBookSyncRequestSent)
            {
                Log.Error("Trip book request NOT sent, but got MessageTrackGroupInfoSync !");
            }

            if (this.trackGroupInfoCache == null)
            {
                // The list is created on first use and set back to null after each batch, so a
                // null list means nothing has arrived.
                this.trackGroupInfoCache = new List<MessageRequestResponseTrackGroupInfoSync>();
            }

            this.trackGroupInfoCache.Add(m);
        }

        /// <summary>
        /// Process Track Sync message.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessMessageTrackSync(MessageRequestResponseTrackSync m)
        {
            // Tracks are buffered per TrackGroupId so InsertTrackGroupCacheIntoRepository can
            // check each group's TracksCount.
            if (!this.tripBookSyncRequestSent)
            {
                Log.Error("Trip book request NOT sent, but got MessageTrackSync !");
            }

            if (this.trackCache == null)
            {
                this.trackCache = new Dictionary<Guid, List<MessageRequestResponseTrackSync>>();
            }

            // The inner list is created the first time a group id appears.
            if (!this.trackCache.ContainsKey(m.TrackGroupId))
            {
                this.trackCache.Add(m.TrackGroupId, new List<MessageRequestResponseTrackSync>());
            }

            this.trackCache[m.TrackGroupId].Add(m);
        }

        /// <summary>
        /// Process TrackingStatusSyncWithPosition message.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessMessageTrackingStatusSyncWithPosition(MessageRequestResponseTrackingStatusSyncWithPosition m)
        {            
            // Builds a point with its position from the reply and hands it to
            // ProcessPointFromServer, which decides between buffering and storing.
            if (!this.tripBookSyncRequestSent)
            {
                Log.Error("Trip book request NOT sent, but got MessageTrackingStatusSyncWithPosition !");
            }

            var point = new TrackPoint()
            {
                RecordedOnSutc = m.RecordedOnSutc,
                BatteryStatus = m.BatteryStatus,
                DistanceFromStart = (int)m.DistanceFromStart,
                DurationFromStart = (int)m.DurationFromStart,
                GSMSignal = m.GSMSignal,
                InternetConnectivity = m.InternetConnectivity,
                Position = new Position()
                {
                    Altitude = m.Altitude,
                    HorizontalAccuracy = m.HorizontalAccuracy,
                    RecordedOnSutc = m.RecordedOnSutc,
                    Speed = m.Speed,
                    VerticalAccuracy = m.VerticalAccuracy,
                    X = m.X,
                    Y = m.Y
                }
            };

            this.ProcessPointFromServer(m.ServerTrackId, point);
        }

        /// <summary>
        /// Process TrackingStatusSyncWithoutPosition message.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessMessageTrackingStatusSyncWithoutPosition(MessageRequestResponseTrackingStatusSyncWithoutPosition m)
        {            
            // The variant without position stores the status values with a null Position; Position
            // null is what CloseTrack and the push code test to tell these points apart.
            var point = new TrackPoint()
            {
                RecordedOnSutc = m.RecordedOnSutc,
                BatteryStatus = m.BatteryStatus,
                DistanceFromStart = (int)m.DistanceFromStart,
                DurationFromStart = (int)m.DurationFromStart,
                GSMSignal = m.GSMSignal,
                InternetConnectivity = m.InternetConnectivity,
                Position =  null
            };
            
            this.ProcessPointFromServer(m.ServerTrackId, point);
        }

        /// <summary>
        /// Process point sent from Server.
        /// </summary>
        /// <param name="serverTrackId"></param>
        /// <param name="point"></param>
        private void ProcessPointFromServer(long serverTrackId, TrackPoint point)
        {
            // While a trip book download is outstanding, points are buffered per server track id,
            // because the tracks they belong to may not be stored locally yet. Otherwise they are
            // merged into the stored points of the local track straight away.
            if (this.tripBookSyncRequestSent)
            {
                if (this.trackPointsCache == null)
                {
                    this.trackPointsCache = new Dictionary<long, TrackPointsDataSet>();
                }

                if (!this.trackPointsCache.ContainsKey(serverTrackId))
                {
                    this.trackPointsCache.Add(serverTrackId, new TrackPointsDataSet());
                }

                // Duplicates are not filtered in the buffer; they are stored exactly as received.
                this.trackPointsCache[serverTrackId].TrackPointsList.Add(point);
            }
            else
            {
                // The server track id is mapped to the local track; without a local track the
                // point is dropped.
                Track track = BriverenRepositoryService.GetTrackByServerId(serverTrackId);
                if (track == null)
                {
                    //this happens when 
                    //trackpoints with position for null trackif and some one is untracking a trip very fast or deleting a trip (which is also the same thing)
                    return;
                }

                TrackPointsDataSet trackPointsDb = BriverenRepositoryService.GetTrackPoints(track.TrackId);
                if (trackPointsDb == null)
                    trackPointsDb = new TrackPointsDataSet();

                //if point does not exist by recordedOnSutc add it
                if (!trackPointsDb.TrackPointsList.Where((p) => { return p.RecordedOnSutc == point.RecordedOnSutc; }).Any())
                {
                    trackPointsDb.TrackPointsList.Add(point);
                }

                // The whole set is written back, even when nothing was added.
                BriverenRepositoryService.PutTrackPoints(track.TrackId, trackPointsDb);
            }
        }

        /// <summary>
        /// Process TrackGroupInfoSharing message.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessMessageTrackGroupSharingInfo(MessageRequestResponseTrackGroupSharingInfo m)
        {
            // Uses the same repository call as a live sharing change, with a null Version because
            // this is a reply to a sharing request.
            lock (requestLock)
            {
                // Process message - same as Trip Book sync
                BriverenRepositoryService.TripBookSyncTrackGroupSharingChangeFromServer(null, m.TrackGroupId, m.ShareToken, m.LastShareByAccountId, m.LastShareOnSutc, m.LastUnshareByAccountId, m.LastUnshareOnSutc);
            }
        }


        /// <summary>
        /// Process TrackDataRequestDone message.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessRequestMyTrackGroupsFromNowDone(MessageRequestMyTrackGroupsFromNowResponded m)
        {
            // Completes the initial download: writes the buffers to the repository, records the
            // server's version, clears the buffers and flags, and then pushes local data.
            lock (this.requestLock)
            {
                if (!tripBookSyncRequestSent)
                {
                    Log.Error("Trip book request NOT sent, but got MessageRequestMyTracksFromNowDone !");
                }

                if (this.trackGroupInfoCache == null || this.trackGroupInfoCache.Count == 0)
                {
                    // Only a warning, because an empty trip book can arrive without any group, in
                    // which case versionWhenEmpty holds the version.
                    Log.Warning("Got MessageRequestMyTracksFromNowDone, but nothing before");
                }

                // Returns the last group's ValidToVersion, or versionWhenEmpty for an empty book,
                // or 0 when a track count did not match and nothing was stored.
                int tripBookVersionServer = this.InsertTrackGroupCacheIntoRepository();
                
                //some tracks were received
                //this is not sufficient 
                BriverenAppRepository.UpdateSyncParameter(SyncParametersIdentifiers.LastTripBookChangeVersion, SyncParameterType.LastReceivedFromPeer, tripBookVersionServer);

                // A 0 result leaves the trip book marked as not received, so the next OnAuthorized
                // asks for the from-now download again.
                this.initialTripBookReceived = tripBookVersionServer != 0;

                // Buffers are cleared even when the insert was abandoned, so a later download
                // starts clean.
                this.trackGroupInfoCache = null;
                this.trackCache = null;
                this.trackPointsCache = null;

                // Cleared before SynchroniseTracksToServer, so points arriving afterwards are
                // stored directly instead of buffered.
                this.tripBookSyncRequestSent = false;
                this.tripBookSyncInitialRequestSent = false;

                //trigger checks anyway since it may send up missing tracks I have (trackcount sync)
                this.SynchroniseTracksToServer();
            }
        }


        /// <summary>
        /// Process message Request ready when trip book is empty so version should instead be loaded from this message and not from MessageRequestResponseTrackGroupInfoSync or similar.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessMessageRequestResponseTripBookEmpty(MessageRequestResponseTripBookEmpty m)
        {
            lock (this.requestLock)
            {                
                // Held until the "responded" message; replaces any earlier value.
                this.versionWhenEmpty = m.ValidToVersion;
            }
        }

        /// <summary>
        /// Process TrackDataRequestDone message.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessRequestMyTrackGroupsDone(MessageRequestMyTrackGroupsResponded m)
        {
            // Completes a paged download. Unlike the from-now reply it neither records the
            // returned version nor changes InitialTripBookReceived.
            lock (this.requestLock)
            {
                if (!tripBookSyncRequestSent)
                {
                    Log.Error("Trip book request NOT sent, but got MessageRequestMyTrackGroupsDone !");
                }

                // The flags are cleared before the insert here, so a new trip book request can
                // pass ProcessRequest as soon as this lock is released.
                this.tripBookSyncRequestSent = false;
                this.tripBookSyncInitialRequestSent = false;


                if (this.trackGroupInfoCache == null || this.trackGroupInfoCache.Count == 0)
                {
                    Log.Warning("Got MessageRequestMyTrackGroupsDone, but nothing before");
                }

                // The returned version is not used by this handler.
                int version = this.InsertTrackGroupCacheIntoRepository();

                this.trackGroupInfoCache = null;
                this.trackCache = null;
                this.trackPointsCache = null;

                // Pushes local tracks afterwards, since the downloaded batch may have changed
                // which tracks the server knows.
                this.SynchroniseTracksToServer();
                
            }
        }

        /// <summary>
        /// Inserts data into repository.
        /// </summary>
        private int InsertTrackGroupCacheIntoRepository()
        {
            int version = 0;

            // Empty trip book case: with no group buffered, the version from TripBookEmpty is
            // returned, for example 12, and nothing is written.
            if (this.versionWhenEmpty > 0 && (this.trackGroupInfoCache == null || this.trackGroupInfoCache.Count == 0))
            {
                return this.versionWhenEmpty;
            }

            //check that track count match.
            if (this.trackGroupInfoCache != null)
            {
                // First pass only validates: every buffered group must have exactly TracksCount
                // buffered tracks. One mismatch, for example TracksCount 3 with 2 tracks received,
                // abandons the whole batch and returns 0 without writing any group.
                foreach (MessageRequestResponseTrackGroupInfoSync trackGroupInfo in this.trackGroupInfoCache)
                {
                    int currentTrackCount = 0;

                    if (this.trackCache != null && this.trackCache.ContainsKey(trackGroupInfo.TrackGroupId) && this.trackCache[trackGroupInfo.TrackGroupId] != null && this.trackCache[trackGroupInfo.TrackGroupId].Count > 0)
                    {
                        currentTrackCount = trackCache[trackGroupInfo.TrackGroupId].Count;
                    }

                    if (currentTrackCount != trackGroupInfo.TracksCount)
                    {
                        Log.Error("Tracks count for Track group doesn't match  ! TrackGroupId: {0}, Tracks: {1}");
                        return version;
                    }

                }
            }

            if (this.trackGroupInfoCache != null)
            {

                foreach (MessageRequestResponseTrackGroupInfoSync tgMessage in this.trackGroupInfoCache)
                {

                    // Groups are taken in arrival order, so the result is the ValidToVersion of
                    // the last group.
                    version = tgMessage.ValidToVersion;

                    // Create TrackGroup.
                    TrackGroupInfo trackGroupInfo = this.GetTrackGroupInfoFromMessage(tgMessage);

                    List<Track> trackList = new List<Track>();
                    // When TracksCount is above 0 the validation pass guarantees the group has a
                    // list in trackCache, so the indexer cannot miss.
                    if (tgMessage.TracksCount > 0 && this.trackCache != null)
                    {
                        trackList.AddRange(this.trackCache[tgMessage.TrackGroupId].Select(t => this.GetTrackFromMessage(t)));
                    }
                    

                    // Data Set.
                    Dictionary<Track, TrackPointsDataSet> dataSet = new Dictionary<Track, TrackPointsDataSet>();
                    foreach (Track t in trackList)
                    {
                        // Points are buffered by server track id; a track without ServerTrackId is
                        // looked up under 0.
                        if (this.trackPointsCache != null && this.trackPointsCache.ContainsKey(t.ServerTrackId ?? 0))
                        {
                            TrackPointsDataSet tpDataSet = this.trackPointsCache[t.ServerTrackId ?? 0];
                            dataSet.Add(t, tpDataSet);
                        }
                        else
                        {
                            // Tracks with no buffered points are still given an entry, with a null
                            // data set.
                            dataSet.Add(t, null);
                        }
                    }

                    // Initiate storing of requested Track informations.
                    BriverenRepositoryService.InsertTrackGroupFromServer(trackGroupInfo, trackList.AsEnumerable(), dataSet);
                }
            }

            return version;
        }

        /// <summary>
        /// Converts from Briveren protocol message to local  model.
        /// </summary>
        /// <param name="m">Received message from Briveren Server</param>
        /// <returns>Local entity representing TrackGroupInfo</returns>
        private Track GetTrackFromMessage(MessageRequestResponseTrackSync m)
        {
            // A missing client track id becomes TrackId 0, and missing odometer readings become 0.
            Track dbItem = new Track
                               {
                                   TrackId = m.ClientTrackId ?? 0,
                                   ServerTrackId = m.ServerTrackId,
                                   Platform = m.Platform,
                                   TrackGroupId = m.TrackGroupId,
                                   TrackOrigin = m.TrackOrigin,
                                   InstallationId = m.InstallationId,

                                   IsClosed = m.IsClosed,
                                   AssetId = m.AssetId,
                                   EndCutReason = m.EndCutReason,

                                   Duration = m.Duration,
                                   TrackLength = m.TrackLength,
                                   Speeding = m.Speeding,

                                   RightBoundary = m.RightBoundary,
                                   LeftBoundary = m.LeftBoundary,
                                   TopBoundary = m.TopBoundary,
                                   BottomBoundary = m.BottomBoundary,

                                   StartedOnSutc = m.StartedOnSutc,
                                   FinishedOnSutc = m.FinishedOnSutc,
                                   OdometerStart = m.OdometerStart ?? 0,
                                   XFrom = m.XFrom,
                                   YFrom = m.YFrom,
                                   LongAddressFrom = m.LongAddressFrom,
                                   ShortAddressFrom = m.ShortAddressFrom,
                                   SerializedReverseGeocodingFrom = m.SerializedReverseGeocodingFrom,
                                   OdometerEnd = m.OdometerEnd ?? 0,
                                   XTo = m.XTo,
                                   YTo = m.YTo,
                                   LongAddressTo = m.LongAddressTo,
                                   ShortAddressTo = m.ShortAddressTo,
                                   SerializedReverseGeocodingTo = m.SerializedReverseGeocodingTo,

                                   AverageSpeedPrecomputed = m.AverageSpeed,
                                   MinSpeed = m.MinSpeed,
                                   MaxSpeed = m.MaxSpeed,


                                   AverageAltPrecomputed = m.AverageAlt,
                                   DownAlt = m.DownAlt,
                                   UpAlt = m.UpAlt,
                                   MaxAlt = m.MaxAlt,
                                   MinAlt = m.MinAlt,
                               };


            return dbItem;
        }

        /// <summary>
        /// Converts from Briveren protocol message to local  model.
        /// </summary>
        /// <param name="m">Received message from Briveren Server</param>
        /// <returns>Local entity representing TrackGroupInfo</returns>
        private TrackGroupInfo GetTrackGroupInfoFromMessage(MessageRequestResponseTrackGroupInfoSync m)
        {
            // Copies every group field with its update timestamp; the server's
            // DistanceAdjustedOnSutc fills DistanceAdjustmentUpdatedOnSutc.
            TrackGroupInfo dbItem = new TrackGroupInfo
            {
                TrackGroupId = m.TrackGroupId,
                TrackOrigin = m.TrackOrigin,
                InstallationId = m.InstallationId,
                Platform = m.Platform,
                Permission = m.Permission,
                PermissionUpdatedOnSutc = m.PermissionUpdatedOnSutc,
                Name = m.Name,
                NameUpdatedOnSutc = m.NameUpdatedOnSutc,
                IsInTrash = m.IsInTrash,
                IsInTrashUpdatedOnSutc = m.IsInTrashUpdatedOnSutc,
                CustomAddressFrom = m.CustomAddressFrom,
                CustomAddressFromUpdatedOnSutc = m.CustomAddressFromUpdatedOnSutc,
                CustomAddressTo = m.CustomAddressTo,
                CustomAddressToUpdatedOnSutc = m.CustomAddressToUpdatedOnSutc,
                OdometerStartAdjustment = m.OdometerStartAdjustment,
                OdometerStartAdjustmentUpdatedOnSutc = m.OdometerStartAdjustmentUpdatedOnSutc,
                OdometerEndAdjustment = m.OdometerEndAdjustment,
                OdometerEndAdjustmentUpdatedOnSutc = m.OdometerEndAdjustmentUpdatedOnSutc,
                AttributeValueIds = m.AttributeValues,
                AttributesUpdatedOnSutc = m.AttributesUpdatedOnSutc,
                ShareToken = m.ShareToken,
                LastShareByAccountId = m.LastShareByAccountId,
                LastShareOnSutc = m.LastShareOnSutc,
                LastUnshareByAccountId = m.LastUnshareByAccountId,
                LastUnshareOnSutc = m.LastUnshareOnSutc,
                DistanceAdjustment = m.DistanceAdjustment, 
                DistanceAdjustmentUpdatedOnSutc = m.DistanceAdjustedOnSutc, 
                StartReason = m.StartReason,
                StartReasonInfo = m.StartReasonInfo,
                StopReason = m.StopReason,
                StopReasonInfo = m.StopReasonInfo,
            };

            return dbItem;
        }


        /// <summary>
        /// Process Empty change TripBookSync.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncEmptyChange(MessageTripBookSyncEmptyChange m)
        {
            // An empty change from the server only advances the local record of received versions.
            BriverenRepositoryService.TripBookSyncEmptyChange(m.Version);
        }

        private void ProcessTripBookSyncSetNonGpsTrackGroupStartGeocoding(MessageTripBookSyncSetNonGpsTrackGroupStartGeocoding m)
        {
            // The geocoding arrives serialized and is turned back into a ReverseGeoCodingResult
            // before being stored for the non-GPS group start.
            ReverseGeoCodingResult reverseGeoCodingResult = ReverseGeoCodingResult.Deserialize(m.SerializedReverseGeocoding);
            if (reverseGeoCodingResult == null)
                //sync error / possible duplicate 
                BriverenRepositoryService.TripBookSyncEmptyChange(m.Version);

            BriverenRepositoryService.TripBookSyncSetNonGpsTrackStartGeocodingFromServer(m.Version, m.TrackGroupId, reverseGeoCodingResult, m.UpdatedOnSutc);
        }

        private void ProcessTripBookSyncSetNonGpsTrackGroupEndGeocoding(MessageTripBookSyncSetNonGpsTrackGroupEndGeocoding m)
        {
            // End counterpart of the non-GPS geocoding update.
            ReverseGeoCodingResult reverseGeoCodingResult = ReverseGeoCodingResult.Deserialize(m.SerializedReverseGeocoding);
            if (reverseGeoCodingResult == null)
                //sync error / possible duplicate 
                BriverenRepositoryService.TripBookSyncEmptyChange(m.Version);

            BriverenRepositoryService.TripBookSyncSetNonGpsTrackEndGeocodingFromServer(m.Version, m.TrackGroupId, reverseGeoCodingResult, m.UpdatedOnSutc);
        }

        private void ProcessTripBookSyncSetNonGpsTrackGroupStartPosition(MessageTripBookSyncSetNonGpsTrackGroupStartPosition m)
        {
            // Stays null when the server reports no position, so the stored point carries status
            // values only.
            Position position = null;

            if (!m.IsPositionNull)
            {
                position = new Position()
                {
                    Altitude = m.Altitude,
                    HorizontalAccuracy = m.HorizontalAccuracy,
                    RecordedOnSutc = m.RecordedOnSutc,
                    Speed = m.Speed,
                    VerticalAccuracy = m.VerticalAccuracy,
                    X = m.X,
                    Y = m.Y
                };
            }

            // RecordedOnSutc is set on both the point and its position, matching points built
            // elsewhere in this module.
            TrackPoint trackPoint = new TrackPoint()
            {
                RecordedOnSutc = m.RecordedOnSutc,
                BatteryStatus = m.BatteryStatus,
                DistanceFromStart = (int)m.DistanceFromStart,
                DurationFromStart = (int)m.DurationFromStart,
                GSMSignal = m.GSMSignal,
                InternetConnectivity = m.InternetConnectivity,
                Position = position
            };

            // The point and its update time are stored as the group's non-GPS start position.
            BriverenRepositoryService.TripBookSyncSetNonGpsTrackStartPositionFromServer(m.Version, m.TrackGroupId, trackPoint, m.UpdatedOnSutc);
        }

        /// <summary>
        /// End counterpart of the start position handler.
        /// </summary>
        private void ProcessTripBookSyncSetNonGpsTrackGroupEndPosition(MessageTripBookSyncSetNonGpsTrackGroupEndPosition m)
        {
            Position position = null;

            if (!m.IsPositionNull)
            {
                position = new Position()
                {
                    Altitude = m.Altitude,
                    HorizontalAccuracy = m.HorizontalAccuracy,
                    RecordedOnSutc = m.RecordedOnSutc,
                    Speed = m.Speed,
                    VerticalAccuracy = m.VerticalAccuracy,
                    X = m.X,
                    Y = m.Y
                };
            }
           
            TrackPoint trackPoint = new TrackPoint()
            {
              RecordedOnSutc = m.RecordedOnSutc,
                BatteryStatus = m.BatteryStatus,
                DistanceFromStart = (int)m.DistanceFromStart,
                DurationFromStart = (int)m.DurationFromStart,
                GSMSignal = m.GSMSignal,
                InternetConnectivity = m.InternetConnectivity,
                Position = position
            };

            BriverenRepositoryService.TripBookSyncSetNonGpsTrackEndPositionFromServer(m.Version, m.TrackGroupId, trackPoint, m.UpdatedOnSutc);
        }

        private void ProcessTripBookSyncTrackGroupDistanceAdjustmentChange(MessageTripBookSyncTrackGroupDistanceAdjustmentChange m)
        {
            // Stores the distance adjustment and its timestamp under the message Version.
            BriverenRepositoryService.TripBookSyncTrackGroupDistanceAdjustmentFromServer(m.Version, m.TrackGroupId, m.DistanceAdjustment, m.DistanceAdjustmentUpdatedOnSutc);
        }

        /// <summary>
        /// Process Track Group Sharing Finance change TripBookSync.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncTrackGroupSharingChange(MessageTripBookSyncTrackGroupSharingChange m)
        {
            // Sharing token and last share and unshare details are stored with the change Version.
            BriverenRepositoryService.TripBookSyncTrackGroupSharingChangeFromServer(m.Version, m.TrackGroupId, m.ShareToken, m.LastShareByAccountId, m.LastShareOnSutc, m.LastUnshareByAccountId, m.LastUnshareOnSutc);
        }

        /// <summary>
        /// Process TrackGroupName change TripBookSync.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncTrackGroupNameChange(MessageTripBookSyncTrackGroupNameChange m)
        {
            BriverenRepositoryService.TripBookSyncTrackGroupRenameFromServer(m.Version, m.TrackGroupId, m.Name, m.UpdatedOnSutc);
        }

        /// <summary>
        /// Process TrackGroup Moved to Trash TripBookSync.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncTrackGroupMovedToTrash(MessageTripBookSyncTrackGroupMovedToTrash m)
        {
            BriverenRepositoryService.TripBookSyncTrackGroupMovedToTrashFromServer(m.Version, m.TrackGroupId, m.UpdatedOnSutc);
        }

        /// <summary>
        /// Process New TrackAdded TripBookSync.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncNewTrackAddedShort(MessageTripBookSyncNewTrackAddedShort m)
        {
            // The short form only links the client track id to the server track id the server
            // assigned.
            BriverenRepositoryService.TripBookSyncNewTrackAddedShortOnServer(m.Version, m.ClientTrackId, m.ServerTrackId);
        }

        /// <summary>
        /// Process TrackGroup attributes change TripBookSync.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncTrackGroupAttributesUpdated(MessageTripBookSyncTrackGroupAttributesUpdated m)
        {
            BriverenRepositoryService.TripBookSyncTrackGroupAttributesUpdatedFromServer(m.Version, m.TrackGroupId, m.AttributeValues, m.UpdatedOnSutc);
        }

        /// <summary>
        /// Process TrackGroup permission change TripBookSync.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncTrackGroupPermissionChanged(MessageTripBookSyncTrackGroupPermissionChanged m)
        {
            BriverenRepositoryService.TripBookSyncTrackGroupPermissionChangedFromServer(m.Version, m.TrackGroupId, m.Permission, m.UpdatedOnSutc);
        }

        /// <summary>
        /// Process TrackGroup custom address from change TripBookSync.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncTrackGroupCustomAddressFromChanged(MessageTripBookSyncTrackGroupCustomAddressFromChanged m)
        {
            BriverenRepositoryService.TripBookSyncTrackGroupCustomAddressFromChangedFromServer(m.Version, m.TrackGroupId, m.CustomAddress, m.UpdatedOnSutc);
        }

        /// <summary>
        /// Process TrackGroup custom address to change TripBookSync.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncTrackGroupCustomAddressToChanged(MessageTripBookSyncTrackGroupCustomAddressToChanged m)
        {
            BriverenRepositoryService.TripBookSyncTrackGroupCustomAddressToChangedFromServer(m.Version, m.TrackGroupId, m.CustomAddress, m.UpdatedOnSutc);
        }

        /// <summary>
        /// Process TrackGroup Odometer Start adjustment TripBookSync.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncTrackGroupOdometerStartAdjustment(MessageTripBookSyncTrackGroupOdometerStartAdjustment m)
        {
            // Forwards the start odometer adjustment with its Version; the end variant below is
            // the same.
            BriverenRepositoryService.TripBookSyncTripBookSyncTrackGroupOdometerStartAdjustmentFromServer(m.Version, m.TrackGroupId, m.Odometer, m.UpdatedOnSutc);
        }

        /// <summary>
        /// Process TrackGroup Odometer End adjustment TripBookSync.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncTrackGroupOdometerEndAdjustment(MessageTripBookSyncTrackGroupOdometerEndAdjustment m)
        {
            BriverenRepositoryService.TripBookSyncTripBookSyncTrackGroupOdometerEndAdjustmentFromServer(m.Version, m.TrackGroupId, m.Odometer, m.UpdatedOnSutc);
        }

        /// <summary>
        /// Process TrackStartGeocoding update TripBookSync.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncTrackStartGeocodingUpdate(MessageTripBookSyncTrackStartGeocodingUpdate m)
        {
            // The server addresses the track by its server id here; the repository resolves it.
            BriverenRepositoryService.TripBookSyncTripBookSyncTrackStartGeocodingUpdateFromServer(m.Version, m.TrackId, m.ShortAddress, m.LongAddress, m.SerializedReverseGeocoding);
        }

        /// <summary>
        /// Process TrackEndGeocoding update TripBookSync.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncTrackEndGeocodingUpdate(MessageTripBookSyncTrackEndGeocodingUpdate m)
        {
            BriverenRepositoryService.TripBookSyncTripBookSyncTrackEndGeocodingUpdateFromServer(m.Version, m.TrackId, m.ShortAddress, m.LongAddress, m.SerializedReverseGeocoding);
        }

        /// <summary>
        /// Process New TrackGroup added TripBookSync.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncNewTrackGroupAdded(MessageTripBookSyncNewTrackGroupAdded m)
        {
            // Only the start-side fields are known when a group is created; end fields arrive
            // later with TrackGroupClosed.
            TrackGroupInfo item = new TrackGroupInfo
            {
                TrackGroupId = m.TrackGroupId,
                TrackOrigin = m.TrackOrigin,
                InstallationId = m.InstallationId,
                Platform = m.Platform,
                Permission = m.Permission,
                PermissionUpdatedOnSutc = m.PermissionUpdatedOnSutc,
                Name = m.Name,
                NameUpdatedOnSutc = m.NameUpdatedOnSutc,
                IsInTrash = m.IsInTrash,
                IsInTrashUpdatedOnSutc = m.IsInTrashUpdatedOnSutc,
                CustomAddressFrom = m.CustomAddressFrom,
                CustomAddressFromUpdatedOnSutc = m.CustomAddressFromUpdatedOnSutc,
                OdometerStartAdjustment = m.OdometerStartAdjustment,
                OdometerStartAdjustmentUpdatedOnSutc = m.OdometerStartAdjustmentUpdatedOnSutc,
                AttributeValueIds = m.AttributeValues,
                AttributesUpdatedOnSutc = m.AttributesUpdatedOnSutc,
                ShareToken = m.ShareToken,
                LastShareByAccountId = m.LastShareByAccountId,
                LastShareOnSutc = m.LastShareOnSutc,
                LastUnshareByAccountId = m.LastUnshareByAccountId,
                LastUnshareOnSutc = m.LastUnshareOnSutc,
                StartReason = m.StartReason,
                StartReasonInfo = m.StartReasonInfo
            };

            // New groups are held in memory, not written here; ProcessTripBookSyncNewTrackAdded
            // passes the held info with the group's first track.
            if (this.newTrackGroupsFromServer == null)
            {
                this.newTrackGroupsFromServer = new Dictionary<Guid, TrackGroupInfo>();
            }

            // The first info received for a group id is kept and later copies are ignored.
            if (this.newTrackGroupsFromServer.ContainsKey(m.TrackGroupId))
                // already added from another peer, should be the same values                
                return;

            this.newTrackGroupsFromServer.Add(m.TrackGroupId, item);
        }

        /// <summary>
        /// Process New TrackAdded TripBookSync.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncNewTrackAdded(MessageTripBookSyncNewTrackAdded m)
        {
            // A track announced by the server starts open, with only start-side values;
            // ProcessTripBookSyncTrackClosed later fills in the end.
            var tempTrack = new Track
            {
                TrackId = m.ClientTrackId ?? 0,
                ServerTrackId = m.ServerTrackId,
                Platform = m.Platform,
                TrackGroupId = m.TrackGroupId,
                TrackOrigin = m.TrackOrigin,
                InstallationId = m.InstallationId,

                IsClosed = false,
                AssetId = m.AssetId,
                EndCutReason = m.EndCutReason,

                Duration = m.Duration,
                TrackLength = m.TrackLength,

                RightBoundary = m.RightBoundary,
                LeftBoundary = m.LeftBoundary,
                TopBoundary = m.TopBoundary,
                BottomBoundary = m.BottomBoundary,

                StartedOnSutc = m.StartedOnSutc,
                FinishedOnSutc = m.FinishedOnSutc,
                OdometerStart = m.OdometerStart ?? 0,
                XFrom = m.XFrom,
                YFrom = m.YFrom,
                LongAddressFrom = m.LongAddressFrom,
                ShortAddressFrom = m.ShortAddressFrom,
                SerializedReverseGeocodingFrom = m.SerializedReverseGeocodingFrom
            };

            // tgInfo stays null when the group was not announced in this session, and the
            // repository receives the track alone.
            TrackGroupInfo tgInfo = null;
            if (newTrackGroupsFromServer != null && newTrackGroupsFromServer.ContainsKey(tempTrack.TrackGroupId))
            {
                tgInfo = newTrackGroupsFromServer[tempTrack.TrackGroupId];
            }

            BriverenRepositoryService.TripBookSyncTripBookSyncNewTrackAdded(m.Version, tgInfo, tempTrack);
        }

        /// <summary>
        /// Process Track closed TripBookSync.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncTrackClosed(MessageTripBookSyncTrackClosed m)
        {
            // Only tracks already stored locally are updated; an unknown server id drops the
            // message.
            Track dbItem = BriverenRepositoryService.GetTrackByServerId(m.ServerTrackId);
            if (dbItem == null)
                return;

            // Every end-side value and every statistic is overwritten with the server's figures
            // before the track is saved as closed.
            dbItem.FinishedOnSutc = m.FinishedOnSutc;
            dbItem.OdometerEnd = m.OdometerEnd ?? 0;
            dbItem.XTo = m.XTo;
            dbItem.YTo = m.YTo;
            dbItem.LongAddressTo = m.LongAddressTo;
            dbItem.ShortAddressTo = m.ShortAddressTo;
            dbItem.SerializedReverseGeocodingTo = m.SerializedReverseGeocodingTo;
            dbItem.Duration = m.Duration;
            dbItem.TrackLength = m.TrackLength;
            dbItem.Speeding = m.Speeding;
            dbItem.AverageSpeedPrecomputed = m.AverageSpeed;
            dbItem.MinSpeed = m.MinSpeed;
            dbItem.MaxSpeed = m.MaxSpeed;
            dbItem.AverageAltPrecomputed = m.AverageAlt;
            dbItem.DownAlt = m.DownAlt;
            dbItem.UpAlt = m.UpAlt;
            dbItem.MinAlt = m.MinAlt;
            dbItem.MaxAlt = m.MaxAlt;
            dbItem.LeftBoundary = m.LeftBoundary;
            dbItem.RightBoundary = m.RightBoundary;
            dbItem.TopBoundary = m.TopBoundary;
            dbItem.BottomBoundary = m.BottomBoundary;

            BriverenRepositoryService.TripBookSyncTripBookSyncTrackClosed(m.Version, dbItem);
        }

        /// <summary>
        /// Process TrackGroup closed from server
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncTrackGroupClosed(MessageTripBookSyncTrackGroupClosed m)
        {
            // Applies the group's end values, meaning end address, end odometer adjustment and
            // stop reason, to the stored group.
            TrackGroupInfo tgInfo = BriverenRepositoryService.GetTrackGroupInfo(m.TrackGroupId);
            if (tgInfo == null)
                return;

            tgInfo.CustomAddressTo = m.CustomAddressTo;
            tgInfo.CustomAddressToUpdatedOnSutc = m.CustomAddressToUpdatedOnSutc;
            tgInfo.OdometerEndAdjustment = m.OdometerEndAdjustment;
            tgInfo.OdometerEndAdjustmentUpdatedOnSutc = m.OdometerEndAdjustmentUpdatedOnSutc;
            tgInfo.StopReason = m.StopReason;
            tgInfo.StopReasonInfo = m.StopReasonInfo;

            BriverenRepositoryService.TripBookSyncTripBookSyncTrackGroupClosed(m.Version, tgInfo);
        }

        /// <summary>
        /// Process TripBookSyncWithPosition message.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncTrackingStatusSyncWithPosition(MessageTripBookSyncTrackingStatusSyncWithPosition m)
        {
            // Live points from other devices are always merged directly; unlike reply points they
            // are never buffered.
            TrackPoint trackPoint = new TrackPoint()
            {
                RecordedOnSutc = m.RecordedOnSutc,
                BatteryStatus = m.BatteryStatus,
                DistanceFromStart = (int) m.DistanceFromStart,
                DurationFromStart = (int) m.DurationFromStart,
                GSMSignal = m.GSMSignal,
                InternetConnectivity = m.InternetConnectivity,
                Position = new Position()
                               {
                                   Altitude = m.Altitude,
                                   HorizontalAccuracy = m.HorizontalAccuracy,
                                   RecordedOnSutc = m.RecordedOnSutc,
                                   Speed = m.Speed,
                                   VerticalAccuracy = m.VerticalAccuracy,
                                   X = m.X,
                                   Y = m.Y
                               }
            };

            ProcessTripBookSyncPointFromServer(m.ServerTrackId, trackPoint);
        }

        /// <summary>
        /// Process TripBookSyncWithoutPosition message.
        /// </summary>
        /// <param name="m"></param>
        private void ProcessTripBookSyncTrackingStatusSyncWithoutPosition(MessageTripBookSyncTrackingStatusSyncWithoutPosition m)
        {
            TrackPoint trackPoint = new TrackPoint()
            {
                RecordedOnSutc = m.RecordedOnSutc,
                BatteryStatus = m.BatteryStatus,
                DistanceFromStart = (int)m.DistanceFromStart,
                DurationFromStart = (int)m.DurationFromStart,
                GSMSignal = m.GSMSignal,
                InternetConnectivity = m.InternetConnectivity,
                Position = null
            };

            ProcessTripBookSyncPointFromServer(m.ServerTrackId, trackPoint);
        }

        /// <summary>
        /// Process point sent from Server.
        /// </summary>
        /// <param name="serverTrackId"></param>
        /// <param name="point"></param>
        private void ProcessTripBookSyncPointFromServer(long serverTrackId, TrackPoint point)
        {
            // Same merge as the direct branch of ProcessPointFromServer: unknown tracks are
            // skipped, and points are de-duplicated by RecordedOnSutc.
            Track dbItem = BriverenRepositoryService.GetTrackByServerId(serverTrackId);
            if (dbItem == null)
                return;

            TrackPointsDataSet trackPointsDb = BriverenRepositoryService.GetTrackPoints(dbItem.TrackId);
            if (trackPointsDb == null)
                trackPointsDb = new TrackPointsDataSet();

            //if point does not exist by recordedOnSutc add it
            if (!trackPointsDb.TrackPointsList.Where((p)=>
            {
                return p.RecordedOnSutc == point.RecordedOnSutc;
            }).Any())
            {
                trackPointsDb.TrackPointsList.Add(point);
            }


            BriverenRepositoryService.PutTrackPoints(dbItem.TrackId, trackPointsDb);
        }

        /// <summary>
        /// Called when peer session parameters are known; pushes outstanding tracks and trip book changes to server.
        /// </summary>
        public override void PeerSessionParametersReceived()
        {
            // Runs under trackingSyncLock, which HandleMessagesConfirmed also takes, so a push
            // pass and a confirmation check do not interleave.
            lock (trackingSyncLock)
            {
                // Before the first full download, nothing is pushed, but trackingInSync is still
                // set; without it IsInSyncWithServer would never drain the queue, and the from-now
                // request waiting there would never go out.
                if (!this.InitialTripBookReceived)
                {
                    this.trackingInSync = true;
                    return;
                }

                // The server's last received track id, whether that track was closed, and the time
                // of its last point.
                int serverLastTrackId = SyncParametersProvider.GetSyncVersion(PeerSessionSyncParameter.LastReceivedTrackId);
                int lastTrackId = serverLastTrackId;
                bool lastTrackClosed = SyncParametersProvider.GetSyncVersion(PeerSessionSyncParameter.LastReceiveTrackClosedBool) != 0;
                int lastPointRecordedOnSutc = SyncParametersProvider.GetSyncVersion(PeerSessionSyncParameter.LastReceiveTrackPointRecordedOnSutc);

                //continue from what was already pushed if server is not ahead of it
                if (serverLastTrackId <= this.alreadyPushedLastTrackId)
                {
                    // If the server is not ahead of what this connection has already queued,
                    // pushing resumes from the local markers. Example: server reports track 7,
                    // pushed track is 9 with last point at 5000, so pushing continues from track 9
                    // after time 5000. If the server reported 10, its values would be used.
                    lastTrackId = this.alreadyPushedLastTrackId;
                    lastTrackClosed = this.alreadyPushedLastTrackClosed;
                    lastPointRecordedOnSutc = this.alreadyPushedLastPointRecordedOnSutc;
                }

                // Tracks go first, then trip book changes, then the temporary consumption and
                // schedule requests are queued.
                this.PushTracksToQueue(lastTrackId, lastTrackClosed, lastPointRecordedOnSutc);
                this.CheckForTripBookChanges();
                this.CheckForTemporaryConsumptionCalculations();
                this.CheckForTemporaryVehicleSchedules();

                // Marks the outgoing pass as done, which lets IsInSyncWithServer release queued
                // requests.
                this.trackingInSync = true;
            }
        }

        /// <summary>
        /// Notify that one item sent has been responded.
        /// </summary>
        /// <param name="messages"></param>
        /// <param name="syncParams"></param>
        public override void HandleMessagesConfirmed(Briveren.ServerBase.Messages.MessageBase[] messages, Briveren.ServerBase.Main.SyncParameters syncParams)
        {
            //@VALIDATION - LIKE SERVER WE DO THIS TO CHECK END OF SYNC INTEGRITY ALSO

            lock (trackingSyncLock)
            {
                // The server's view after it accepted this batch.
                int lastTrackId = syncParams.GetIntParameter(PeerSessionSyncParameter.LastReceivedTrackId);
                bool lastTrackClosed = syncParams.GetIntParameter(PeerSessionSyncParameter.LastReceiveTrackClosedBool) != 0;
                int lastPointRecordedOnSutc = syncParams.GetIntParameter(PeerSessionSyncParameter.LastReceiveTrackPointRecordedOnSutc);

                // Only the last track start, end or status message in the batch is checked,
                // because the server's parameters describe its state after the whole batch.
                var lastMessage = messages.Where((m) => (m.GetType() == typeof(MessageTrackEnd) || m.GetType() == typeof(MessageTrackStart) || m.GetType() == typeof(MessageTrackingStatusWithPosition) || m.GetType() == typeof(MessageTrackingStatusWithoutPosition))).LastOrDefault();
                if (lastMessage != null)
                {
                    if (lastMessage is MessageTrackEnd)
                    {
                        MessageTrackEnd endMessage = (MessageTrackEnd)lastMessage;

                        // After a confirmed track end the server must report that same track as
                        // its last one, and closed. Example: server says track 12 open after our
                        // end of 12, so the markers are reset, queued track messages are removed
                        // and all tracks are pushed again from the server's position.
                        if (lastTrackId != endMessage.ClientTrackId || !lastTrackClosed)
                        {
                            Log.Information("Sync error - Server track is {0}, my last track end message was {1}", lastTrackId, endMessage.ClientTrackId);
                            this.ResetSyncContext();

                            this.RemoveSyncMessagesFromQueue();
                            this.SynchroniseTracksToServer();

                            return;
                        }

                        if (lastTrackId == endMessage.ClientTrackId && lastTrackClosed)
                        {
                            // The track end is recorded locally as known to the server.
                            BriverenRepositoryService.SetTrackEndOnServer((int)endMessage.ClientTrackId);
                        }

                        // An end message sent with geocoding means the server now holds the end
                        // address, which ProcessChangeTrackEndGeocodingUpdate checks before
                        // resending.
                        if (!string.IsNullOrEmpty(endMessage.SerializedReverseGeocoding))
                        {
                            BriverenRepositoryService.SetTrackReverseGeocodingToOnServer((int)endMessage.ClientTrackId);
                        }
                    }

                    if (lastMessage is MessageTrackStart)
                    {
                        MessageTrackStart startMessage = (MessageTrackStart)lastMessage;
                        // After a confirmed track start the server must report that same track and
                        // still open.
                        if (lastTrackId != startMessage.ClientTrackId || lastTrackClosed)
                        {
                            Log.Information("Sync error - Server track is {0}, my last track start message was {1}", lastTrackId, startMessage.ClientTrackId);
                            this.ResetSyncContext();

                            this.RemoveSyncMessagesFromQueue();
                            this.SynchroniseTracksToServer();

                            return;
                        }

                        if (lastTrackId == startMessage.ClientTrackId && !lastTrackClosed)
                        {
                            BriverenRepositoryService.SetTrackStartOnServer((int)startMessage.ClientTrackId);
                        }

                        // Records the start address as held by the server, so
                        // ProcessChangeTrackStartGeocodingUpdate will not send it again.
                        if (!string.IsNullOrEmpty(startMessage.SerializedReverseGeocoding))
                        {
                            BriverenRepositoryService.SetTrackReverseGeocodingFromOnServer((int)startMessage.ClientTrackId);
                        }
                    }

                    if (lastMessage is MessageTrackingStatusWithoutPosition || lastMessage is MessageTrackingStatusWithPosition)
                    {
                        // Both status message kinds carry the client track id and point time;
                        // these locals hold whichever kind was last.
                        int cid = 0;
                        int recordedOnSutc = 0;

                        if (lastMessage is MessageTrackingStatusWithoutPosition)
                        {
                            cid = ((MessageTrackingStatusWithoutPosition)lastMessage).ClientTrackId;
                            recordedOnSutc = ((MessageTrackingStatusWithoutPosition)lastMessage).RecordedOnSutc;
                        }

                        if (lastMessage is MessageTrackingStatusWithPosition)
                        {
                            cid = ((MessageTrackingStatusWithPosition)lastMessage).ClientTrackId;
                            recordedOnSutc = ((MessageTrackingStatusWithPosition)lastMessage).RecordedOnSutc;
                        }

                        // The server's track and last point time must both match the confirmed
                        // point, and the track must be open; for example our point at 5000 against
                        // a server time of 4990 starts the reset and resend.
                        if (!(lastTrackId == cid && lastPointRecordedOnSutc == recordedOnSutc) || lastTrackClosed)
                        {
                            Log.Information("Sync error - Server track is {0}, time {1}, my last track status message was to track {2}, time {3}", lastTrackId, lastPointRecordedOnSutc, cid, recordedOnSutc);
                            this.ResetSyncContext();

                            this.RemoveSyncMessagesFromQueue();
                            this.SynchroniseTracksToServer();

                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Remove all sync messages from communication queue.
        /// </summary>
        private void RemoveSyncMessagesFromQueue()
        {
            // Both tracking status sync types are in this list.
            List<ushort> messageTypes = new List<ushort>();
            // Removes only track start, end, point and track sync messages; trip book change
            // messages stay in the queue.
            messageTypes.Add((ushort)MessageType.TrackingStatusSyncWithPosition);
            messageTypes.Add((ushort)MessageType.TrackSync);
            messageTypes.Add((ushort)MessageType.TrackStart);
            messageTypes.Add((ushort)MessageType.TrackEnd);
            messageTypes.Add((ushort)MessageType.TrackingStatusSyncWithoutPosition);
            
            RemoveFromQueue(messageTypes);
        }

        void OnReverseGeocodingUpdated(int x, int y, ReverseGeoCodingResult reverseGeoCodingResult)
        {
            //COMPLETELY MISSING FROM MESSAGING - BUT BASICALLY EXCEPTING UPDATING OF UNDERLYING TRACKS IDENTIFIED BY X, Y WE DON'T HAVE ANY IDEA WHAT TO TELL SERVER
        }

        /// <summary>
        /// Completion of geocoding is reported through the base class's SyncCheckCompleted.
        /// </summary>
        void OnReverseGeocodingCompleted(int updated)
        {
            //message to server should be enough
            this.SyncCheckCompleted();
        }

        /// <summary>
        /// This event handler is invoked by Tracker weather user tracking is closed or not.
        /// </summary>
        void TrackerOnPointAdded(Tracker sender, TrackPoint point)
        {
            // Each point added while connected and authorized triggers a full push pass; the
            // alreadyPushed markers keep points already queued from going out again.
            if (IsConnected && IsAuthorized)
            {
                this.SynchroniseTracksToServer();
            }
        }

        /// <summary>
        /// Pushes local tracks and trip book changes to server.
        /// </summary>
        public void SynchroniseTracksToServer()
        {
            // Takes the same path as a fresh set of session parameters, including the lock; the
            // lock can be re-entered, so calls from HandleMessagesConfirmed and the "responded"
            // handlers do not deadlock.
            PeerSessionParametersReceived();
        }

        /// <summary>
        /// Adds Track into become it exists in client.
        /// </summary>
        /// <param name="serverTrackId"></param>        
        /// <param name="serverTrackIsClosed"></param>
        /// <param name="lastPointRecordedOnSutc"></param>
        private void PushTracksToQueue(int serverTrackId, bool serverTrackIsClosed, int lastPointRecordedOnSutc)
        {
            // Two cases. If the server's last track is the tracker's live track, only its new
            // points and possibly its end are pushed. Otherwise stored tracks are walked from the
            // server's track onward, sending starts, points and ends for everything the server
            // lacks.
            TrackGroupInfo tgInfo = null;

            //server does not know about my currently active track yet?
            if (this.tracker != null && this.tracker.CurrentTrack != null && this.tracker.CurrentTrack.TrackId == serverTrackId)
            {
                // When the server reports the live track closed, this branch pushes nothing.
                var currentTrack = this.tracker.CurrentTrack;

                //latest track is active
                if (!serverTrackIsClosed)
                {
                    //make sure what server knows I have, and push it on wire
                    this.PushTrackPoints(currentTrack, lastPointRecordedOnSutc);

                    //since current track is currently in game - violating equality to local model - 
                    //only place that we check if to close track on server is here - when we are sending 
                    //thus we can present server with more closed tracks than local client model - visibly the same
                    //but the key behind is track groups sharing that will work on server model NOT on local client model
                    if (currentTrack.IsClosed)
                    {
                        // The end uses the group info from the repository, or a placeholder
                        // inserted by GetTrackGroupInfo.
                        tgInfo = GetTrackGroupInfo(currentTrack);
                        this.PushTrackEnd(currentTrack, tgInfo);

                        // Recording the closed end makes the next pass resume after this track.
                        alreadyPushedLastTrackId = currentTrack.TrackId;
                        alreadyPushedLastTrackClosed = true;
                    }
                }
            }
            else
            {
                // A nonzero server track id that does not exist locally is answered with
                // MessageTrackUnknownToClient, and nothing else is pushed in this pass.
                if (serverTrackId != 0)
                {
                    if (BriverenRepositoryService.GetTrack(serverTrackId) == null)
                    {
                        //server reports that we have limbo track id ? fake news ! =]
                        this.PushMessage(new MessageTrackUnknownToClient()
                        {
                            ClientTrackId = serverTrackId
                        });
                        return;
                    }
                }

                // The first flag marks the track the server already knows;
                // closedTrackIdForCurrentGeoPoint holds the previous track's id for
                // PushTrackStart; closedTrackOnCurrentGeoPoint holds whether that previous track
                // was closed, and stays null until a track has been handled.
                bool nextTrackIsFirstTrackAfterControlPoint = true;
                int closedTrackIdForCurrentGeoPoint = 0;
                bool? closedTrackOnCurrentGeoPoint = null;

                // When serverTrackId is nonzero, the first returned track must be that same track,
                // which the check below enforces.
                foreach (Track track in BriverenRepositoryService.GetMeasuredTracksFromId(serverTrackId))
                {
                    if (nextTrackIsFirstTrackAfterControlPoint)
                    {
                        // A first track different from the server's own id means the local
                        // sequence does not contain it, and the pass stops after reporting it.
                        if (serverTrackId != track.TrackId && serverTrackId != 0)
                        {
                            //first track does not match the one server reports
                            this.PushMessage(new MessageTrackUnknownToClient()
                            {
                                ClientTrackId = serverTrackId
                            });
                            return;
                        }
                    }

                    //we just added new track after the one that server maintains
                    if (nextTrackIsFirstTrackAfterControlPoint && serverTrackIsClosed)
                    {
                        //remember track id i skip to use it as previous trackId next if we need to add track in next item
                        //or use it in last if if server track was pushed but not closed
                        closedTrackIdForCurrentGeoPoint = track.TrackId;

                        //no other check right here to skip rather then to sent to remove odd if/elsing inside and code complexity overall
                        nextTrackIsFirstTrackAfterControlPoint = false;
                        // The server already has this track closed, so it is skipped, and its id
                        // becomes the previous id of the next start. Example: server track 5
                        // closed, local 5, 6 and 7: track 5 is skipped, then track 6 starts with
                        // previous id 5.
                        continue;
                    }

                    //client has new track(s) that server does not know of yet
                    if (!nextTrackIsFirstTrackAfterControlPoint || serverTrackId == 0)
                    {
                        //never used before - cache it
                        if (tgInfo == null || tgInfo.TrackGroupId != track.TrackGroupId)
                        {
                            // Group info is fetched once per run of consecutive tracks in the same
                            // group, with attribute ids loaded, because the start message carries
                            // them.
                            tgInfo = GetTrackGroupInfo(track);
                            BriverenRepositoryService.RetrieveTrackGroupAttributeValues(tgInfo);
                        }

                        // If the previous track is still open while a newer one follows, it is
                        // closed locally first. Example: server has track 5 open; if 5 is not
                        // closed locally and track 6 exists, CloseTrack(5) runs before the start
                        // of 6 is pushed.
                        if (closedTrackOnCurrentGeoPoint.HasValue && closedTrackOnCurrentGeoPoint.Value == false)
                            //since in this case closed track is the same one
                            //that track got closed since last communication with server (before pushing points)
                            this.CloseTrack(closedTrackIdForCurrentGeoPoint);

                        // The start carries the previous track id, 0 for the very first track when
                        // the server knows none, so the server can check the order.
                        this.PushTrackStart(closedTrackIdForCurrentGeoPoint, tgInfo, track);


                        // The new track counts as pushed but open until its end is sent.
                        alreadyPushedLastTrackId = track.TrackId;
                        alreadyPushedLastTrackClosed = false;
                    }

                    //push track points. Is I am pushing points of last track server knew it does not know any points yet, so all points are unknown
                    if (nextTrackIsFirstTrackAfterControlPoint)
                    {
                        // The server's own track only needs the points after its last known point
                        // time.
                        this.PushTrackPoints(track, lastPointRecordedOnSutc);
                    } //or start new with no points - or somehting is wrong since this flow does not exist in current sync
                    else
                    {
                        //i have more then one track - or never server does not have any points yt start with a clean sheet
                        this.PushTrackPoints(track);
                    }


                    // The end is sent right after the points, so the server receives start, points
                    // and end in order.
                    if (track.IsClosed)
                    {
                        if (tgInfo == null || tgInfo.TrackGroupId != track.TrackGroupId)
                            tgInfo = GetTrackGroupInfo(track);
                        this.PushTrackEnd(track, tgInfo);

                        alreadyPushedLastTrackId = track.TrackId;
                        alreadyPushedLastTrackClosed = true;

                        // Cleared so the next track fetches fresh group info, with attribute ids
                        // loaded, for its start.
                        tgInfo = null;
                    }

                    // Remembered as the previous track for the next iteration, together with
                    // whether it was closed.
                    closedTrackIdForCurrentGeoPoint = track.TrackId;
                    closedTrackOnCurrentGeoPoint = track.IsClosed;

                    if (nextTrackIsFirstTrackAfterControlPoint)
                    {
                        //skip first -
                        nextTrackIsFirstTrackAfterControlPoint = false;                        
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored group info for the track. If none exists, a placeholder is built and
        /// inserted, with a fixed name, zero timestamps, read-only member permission, no
        /// attributes, and the track's installation and origin. The placeholder is not passed
        /// through RetrieveTrackGroupAttributeValues.
        /// </summary>
        private static TrackGroupInfo GetTrackGroupInfo(Track track)
        {
            TrackGroupInfo tgInfo = BriverenRepositoryService.GetTrackGroupInfo(track.TrackGroupId);
            if (tgInfo == null)
            {
                //link track to track group info, when trackgroup is transfered overwrite 

                tgInfo = new TrackGroupInfo
                {
                    TrackGroupId = track.TrackGroupId,
                    Name = "Unknown Name",
                    NameUpdatedOnSutc = 0,
                    Permission = Permission.MemberReadOnly,
                    PermissionUpdatedOnSutc = 0,
                    AttributeValueIds = new int[0],
                    InstallationId = track.InstallationId,
                    Platform = AppEnvironmentService.Instance.Platform,
                    TrackOrigin = track.TrackOrigin,
                };

                BriverenRepositoryService.InsertTrackGroupInfo(tgInfo);
            }

            return tgInfo;
        }

        /// <summary>
        /// Ugly - but a tracking that has been closed in limbo for long ago should close itself - when another track is added
        /// however this is an exceptional error handling fix -> it completely does not belong to sync logic
        /// </summary>
        /// <param name="trackId"></param>
        private void CloseTrack(int trackId)
        {
            // Closes a track left open when a newer track already exists, using its last point
            // that has a position; without such a point only the end time and cut reason are set.
            Track closedTrack = BriverenRepositoryService.GetTrack(trackId);
            if (closedTrack == null)
            {
                Log.Critical("Trying to fix tracks sequence, closing track {0}, but can not find this track ! Maybe corrupted DB.", trackId);
                return;
            }

            TrackPointsDataSet tracePointsDataSet = BriverenRepositoryService.GetTrackPoints(trackId);

            Position position = null;
            TrackPoint lastTrackPoint = null;

            if (tracePointsDataSet != null)
            {
                // Points without a position are skipped, so the end is the last real fix, not the
                // last status report.
                lastTrackPoint = tracePointsDataSet.TrackPointsList.Where((tp) => { return tp.Position != null; }).LastOrDefault();
                if (lastTrackPoint != null)
                    position = lastTrackPoint.Position;
            }

            if (position != null)
            {
                //update you where
                Place placeTo = BriverenRepositoryService.TryMatchPlace(position.X, position.Y);
                if (placeTo != null)
                {
                    closedTrack.PlaceIdTo = placeTo.PlaceId;
                }
                // The track length becomes the last fix's distance from the start, and the end
                // coordinates become that fix's position.
                closedTrack.TrackLength = lastTrackPoint.DistanceFromStart;
                closedTrack.XTo = position.X;
                closedTrack.YTo = position.Y;
            }

            // Marks the cut as undefined, since no real end was recorded.
            closedTrack.EndCutReason = CutReason.Undefined;

            //if we lost our driving story for longer then 24 hours most drivers would already be back home or to some accident :)
            //thus we don't care about last position where to where..... its just rubbish thus no changes saved in local model right now
            //do this for last point
            if (lastTrackPoint != null)
            {
                // With no usable point the track ends when it started, giving it zero duration.
                closedTrack.FinishedOnSutc = lastTrackPoint.RecordedOnSutc;
            }
            else
            {
                closedTrack.FinishedOnSutc = closedTrack.StartedOnSutc;
            }

            if (closedTrack.AssetId.HasValue)
            {
                // Example: start 10000, offset 200 and length 5000 give an end odometer of 14800;
                // only tracks with an asset get an end odometer.
                closedTrack.OdometerEnd = closedTrack.OdometerStart - closedTrack.OdometerOffset + closedTrack.TrackLength;
            }


            // The repository saves the closed track; PushTracksToQueue then pushes the end of this
            // track in a later pass.
            BriverenRepositoryService.CloseTrack(closedTrack);
        }

        /// <summary>
        /// Pushes track end to queue waiting for send. 
        /// </summary>    
        private void PushTrackEnd(Track track, TrackGroupInfo tgInfo)
        {
            // The message is built by the track's ToMessageLocationTrackEnd with the group info,
            // and is queued, not sent.
            PushMessage(track.ToMessageLocationTrackEnd(tgInfo));
            if (track.AssetId.HasValue)
            {
                // For tracks with an asset, the end odometer value and time sent to the server are
                // also recorded locally.
                BriverenRepositoryService.InsertOdometerSynchronisationSentToServer(new OdometerSynchronisationSentToServer
                {
                    AssetId = track.AssetId.Value,
                    Odometer = track.OdometerEnd,
                    SyncOnSutc = track.FinishedOnSutc
                });
            }

            Log.Information("Pushing track end {0}", track.TrackId);
        }

        /// <summary>
        /// Pushes track start to queue waiting for send.
        /// </summary>        
        private void PushTrackStart(int prevTrackId, TrackGroupInfo tgInfo, Track track)
        {
            // The start message carries the group info and the previous track id; as with the end,
            // an asset adds an odometer record, here for the start value.
            PushMessage(track.ToMessageLocationTrackStart(tgInfo, prevTrackId));
            if (track.AssetId.HasValue)
            {
                BriverenRepositoryService.InsertOdometerSynchronisationSentToServer(new OdometerSynchronisationSentToServer
                {
                    AssetId = track.AssetId.Value,
                    Odometer = track.OdometerStart,
                    SyncOnSutc = track.StartedOnSutc
                });
            }
            Log.Information("Pushing track start {0}", track.TrackId);
        }

        /// <summary>
        /// Push each geo point to queue waiting for send. Sends only points with recordedOnSutc greater then lastPointRecordedOnSutc.
        /// </summary>        
        /// <param name="lastPointRecordedOnSutc">I will client send points with recordedOnSutc > lastPointRecordedOnSutc to server</param>
        private void PushTrackPoints(Track track, int lastPointRecordedOnSutc = 0)
        {
            // The live track's points come from the tracker's memory, which may hold points not
            // yet stored; other tracks' points are read from the repository.
            TrackPointsDataSet trackPointsDataSet;
            if (tracker != null && tracker.CurrentTrackPoints != null && tracker.CurrentTrack.TrackId == track.TrackId)
                trackPointsDataSet = tracker.CurrentTrackPoints;
            else
                trackPointsDataSet = BriverenRepositoryService.GetTrackPoints(track.TrackId);

            if (trackPointsDataSet == null)
                return;

            // Only points strictly later than the given time are sent; example: last 5000 with
            // points at 4990, 5000 and 5010 sends only 5010. The default 0 sends every point with
            // a positive time.
            TrackPoint[] points = (from tp in trackPointsDataSet.TrackPointsList where (tp.RecordedOnSutc > lastPointRecordedOnSutc) select tp).ToArray();
            if (points == null || points.Length == 0)
                return;

            foreach (TrackPoint point in points)
            {
                PushMessage(point.ToMessageLocationTrackingStatus(track.TrackId));
                // The markers move with each point, so after the loop they hold this track and the
                // time of its last queued point.
                alreadyPushedLastTrackId = track.TrackId;
                alreadyPushedLastTrackClosed = false;
                alreadyPushedLastPointRecordedOnSutc = point.RecordedOnSutc;
            }
        }
        #endregion

        /// <summary>
        /// Update sync parameters for future Sync requests.
        /// </summary>
        /// <param name="syncParams"></param>
        public override void UpdateMySyncParameters(Briveren.ServerBase.Main.SyncParameters syncParams)
        {
            // Reports to the server the trip book version last received from it; when the
            // parameter is missing, the outgoing sync parameters are left unchanged.
            SyncParameterItem tripBookVersion = BriverenRepositoryService.GetSyncParameterValue(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer);

            if (tripBookVersion != null)
            {
                syncParams.Update(PeerSessionSyncParameter.LastTripBookChangeVersion, tripBookVersion.Value);
            }
        }
    }
}
