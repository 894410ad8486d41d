/*
 * Applies trip-book changes received from the server to the local repository, and raises static
 * events so listeners learn what changed. Each sync handler takes the shared `locker`, writes
 * through BriverenAppRepository, then stores the change version as LastTripBookChangeVersion of
 * type LastReceivedFromPeer, so sync progress moves forward with the data under the same lock.
 * Most handlers raise their event only when the repository reports affected rows. Local edits run
 * the other way: UpdateTrackGroup compares wanted values with the stored group and calls one
 * targeted change method per differing field. UpdateTrackGroupName shows the local pattern of
 * advancing a per-field timestamp and queuing a TripBookChangeItem.
 */
namespace Briveren.Client.Services.Services
{
    using Data.Model;
    using Db;
    using Briveren.Data.General;
    using Model;
    using Cyradex;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Briveren.Data.Tracking;

    public partial class BriverenRepositoryService
    {
        #region Events

        /// <summary>
        /// Raised by both rename paths in this class: a local rename, and a server rename that
        /// changed at least one row.
        /// </summary>
        public static event OnTrackGroupRenamedHandler OnTrackGroupRenamed;

        
        /// <summary>
        /// Raised only when a server sharing change updated a stored row; the token and the share
        /// and unshare values are passed on unchanged.
        /// </summary>
        public static event OnTrackGroupSharingChangeHandler OnTrackGroupSharingChange;

        /// <summary>
        /// Copies the delegate into a local before the null check, so a subscriber removed on
        /// another thread between the check and the call cannot cause a null invocation; every Fire
        /// helper in this class uses the same pattern.
        /// </summary>
        private static void FireOnSharingRequestResponse(Guid trackGroupId, Guid? shareToken, Guid? lastShareByAccountId, int? lastShareOnSutc, Guid? lastUnshareByAccountId, int? lastUnshareOnSutc)
        {
            OnSharingRequestResponseHandler handler = OnSharingRequestResponse;
            if (handler != null)
            {
                handler(trackGroupId, shareToken, lastShareByAccountId, lastShareOnSutc, lastUnshareByAccountId, lastUnshareOnSutc);
            }
        }

        /// <summary>
        /// Carries only the group id, so listeners learn which group's sharing request failed but
        /// get no sharing values.
        /// </summary>
        private static void FireOnSharingRequestResponseFailed(Guid trackGroupId)
        {
            OnSharingRequestResponseFailedHandler handler = OnSharingRequestResponseFailed;
            if (handler != null)
            {
                handler(trackGroupId);
            }
        }


        /// <summary>
        /// Marks the start of a sharing request for one group; like its Complete counterpart, it
        /// carries no result.
        /// </summary>
        private static void FireOnSharingRequestStart(Guid trackGroupId)
        {
            OnSharingRequestStartHandler handler = OnSharingRequestStart;
            if (handler != null)
            {
                handler(trackGroupId);
            }
        }

        private static void FireOnSharingRequestComplete(Guid trackGroupId)
        {
            OnSharingRequestCompleteHandler handler = OnSharingRequestComplete;
            if (handler != null)
            {
                handler(trackGroupId);
            }
        }

        
        /// <summary>
        /// Takes no arguments, so listeners cannot tell which group a trip-book request concerns.
        /// </summary>
        private static void FireOnTripBookRequestStart()
        {
            OnTripBookRequestStartHandler handler = OnTripBookRequestStart;
            if (handler != null)
            {
                handler();
            }
        }

        private static void FireOnTripBookRequestComplete()
        {
            OnTripBookRequestCompleteHandler handler = OnTripBookRequestComplete;
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// Raised only when the server's trash move changed at least one local row.
        /// </summary>
        public static event OnTrackGroupMovedToTrashHandler OnTrackGroupMovedToTrash;


        /// <summary>
        /// Raised after every server attribute update, including skipped stale ones; in that case
        /// it carries an empty id array.
        /// </summary>
        public static event OnTrackGroupAttributesUpdatedHandler OnTrackGroupAttributesUpdated;

        /// <summary>
        /// This event and the custom-address, odometer, distance and geocoding events below are
        /// raised by the matching FromServer handlers, and only when a row was affected.
        /// </summary>
        public static event OnTrackGroupPermissionChangedHandler OnTrackGroupPermissionChanged;

        public static event OnTrackGroupCustomAddressFromChangedHandler OnTrackGroupCustomAddressFromChanged;

        public static event OnTrackGroupCustomAddressToChangedHandler OnTrackGroupCustomAddressToChanged;


        public static event OnTrackGroupOdometerStartAdjustmentHandler OnTrackGroupOdometerStartAdjustment;

        public static event OnTrackGroupOdometerEndAdjustmentHandler OnTrackGroupOdometerEndAdjustment;

        public static event OnTrackGroupDistanceAdjustmentHandler OnTrackGroupDistanceAdjustment;

        public static event OnTrackStartGeocodingUpdatedHandler OnTrackStartGeocodingUpdated;

        public static event OnTrackEndGeocodingUpdatedHandler OnTrackEndGeocodingUpdated;

        /// <summary>
        /// Raised when a new track arrives for a group that had no local record before the handler
        /// ran.
        /// </summary>
        public static event OnTrackGroupAddedHandler OnTrackGroupAdded;

        public static event OnTrackClosedHandler OnTrackClosed;

        public static event OnNonGpsTrackGroupStartPositionSetHandler OnNonGpsTrackGroupStartPositionSet;

        public static event OnNonGpsTrackGroupEndPositionSetHandler OnNonGpsTrackGroupEndPositionSet;

        public static event OnNonGpsTrackGroupStartGeocodingSetHandler OnNonGpsTrackGroupGeocodingSet;
        #endregion

        
        /// <summary>
        /// Upserts a group and its tracks from the server. Attribute mappings are added only when
        /// the group is new; an existing group keeps its current mappings. tgInfo.AttributeValueIds
        /// must be non-null, and trackPoints must hold an entry for every track from another
        /// installation, because the indexer is read without a key check.
        /// </summary>
        internal static void InsertTrackGroupFromServer(TrackGroupInfo tgInfo, IEnumerable<Track> tracks, Dictionary<Track, TrackPointsDataSet> trackPoints)
        {
            lock (locker)
            {
                var trackGroupInfo = BriverenAppRepository.GetTrackGroupInfo(tgInfo.TrackGroupId);
                if (trackGroupInfo != null)
                {
                    BriverenAppRepository.UpdateTrackGroupInfo(tgInfo);
                }
                else
                {
                    BriverenAppRepository.InsertTrackGroupInfo(tgInfo);

                    if (tgInfo.AttributeValueIds.Length > 0)
                        AddAttributeValuesToTrackGroup(tgInfo, tgInfo.AttributeValueIds);
                }
                
                if (tracks != null)
                    foreach (var track in tracks)
                    {
                        Track oldTrack;
                        // Tracks recorded on this installation already have a local TrackId, so
                        // they are matched directly. Tracks from other installations can only be
                        // matched through their server id.
                        if (myInstallationId == track.InstallationId)
                            oldTrack = BriverenAppRepository.GetTrack(track.TrackId);
                        else
                        {
                            // A track with no server id is looked up as server id 0.
                            oldTrack = BriverenAppRepository.GetTrackByServerId(track.ServerTrackId ?? 0);
                            // The stored local TrackId is copied onto the incoming track so that
                            // UpdateTrack targets the existing row instead of the server's id.
                            if (oldTrack != null)
                                track.TrackId = oldTrack.TrackId;
                        }
                        if (oldTrack != null)
                            BriverenAppRepository.UpdateTrack(track);
                        else
                            BriverenAppRepository.InsertTrack(track);

                        // Points are stored only for tracks from other installations; a null entry
                        // in trackPoints skips storing points for that track.
                        if (track.InstallationId != myInstallationId)
                            if (trackPoints[track] != null)
                                BriverenAppRepository.PutTrackPoints(track.TrackId, trackPoints[track]);
                    }
            }
        }

        /// <summary>
        /// Reads the queued change items starting from the given version, under the same lock the
        /// writers use, so a read never sees a half-applied change.
        /// </summary>
        public static IEnumerable<TripBookChangeItem> GetTripBookChangeItems(int versionFrom)
        {
            lock (locker)
            {
                return BriverenAppRepository.GetTripBookChangeItems(versionFrom);
            }
        }

        /// <summary>
        /// A version with no data change is still recorded, so the next pull does not request that
        /// version again.
        /// </summary>
        public static void TripBookSyncEmptyChange(int version)
        {
            lock (locker)
            {
                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);
            }
        }

        /// <summary>
        /// The group info is saved before it is reloaded through GetTrackGroup, so
        /// ReasssignTrackGroupExpenses works on the closed values; swapping the two steps would
        /// reassign against stale data.
        /// </summary>
        public static void TripBookSyncTripBookSyncTrackGroupClosed(int version, TrackGroupInfo tg)
        {
            lock (locker)
            {
                BriverenAppRepository.UpdateTrackGroupInfo(tg);

                var trackGroup = GetTrackGroup(tg.TrackGroupId);
                ReasssignTrackGroupExpenses(trackGroup);

                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);
            }
        }

        /// <summary>
        /// The track is closed before the version is recorded, so progress is stored only once
        /// CloseTrack has returned.
        /// </summary>
        public static void TripBookSyncTripBookSyncTrackClosed(int version, Track track)
        {
            lock (locker)
            {
                CloseTrack(track);

                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);
            }
        }

        /// <summary>
        /// Chooses one of four cases from whether the server sent group info (tg) and whether a
        /// local group exists, looked up by track.TrackGroupId. With neither, it returns early and
        /// the version is not recorded. With only a local group, only the track is inserted. With
        /// both, the group is updated first. With only tg, the group and its attributes are created
        /// before the track.
        /// </summary>
        public static void TripBookSyncTripBookSyncNewTrackAdded(int version, TrackGroupInfo tg, Track track)
        {
            lock (locker)
            {
                var trackGroup = BriverenAppRepository.GetTrackGroupInfo(track.TrackGroupId);

                if (tg == null && trackGroup == null)
                    return;
                if (tg == null && trackGroup != null)
                {
                    BriverenAppRepository.InsertTrack(track);
                }
                if (tg != null && trackGroup != null)
                {
                    BriverenAppRepository.UpdateTrackGroupInfo(tg);

                    //refresh atributes clientuov podla attributevalueids zo servera
                    if (tg.AttributeValueIds.Length != 0)
                    {
                        // An empty id array from the server leaves the existing mappings in place
                        // rather than clearing them.
                        BriverenAppRepository.DeleteAllTrackGroupAttributeValuesMappings(tg.TrackGroupId);
                        AddAttributeValuesToTrackGroup(tg, tg.AttributeValueIds);
                    }
                    BriverenAppRepository.InsertTrack(track);
                }
                if (tg != null && trackGroup == null)
                {
                    BriverenAppRepository.InsertTrackGroupInfo(tg);
                    if (tg.AttributeValueIds.Length > 0)
                        AddAttributeValuesToTrackGroup(tg, tg.AttributeValueIds);
                    
                    BriverenAppRepository.InsertTrack(track);
                }

                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);

                // trackGroup was read before any insert, so null here means this call created the
                // group, and only then is OnTrackGroupAdded raised.
                if (trackGroup == null)
                    FireOnTrackGroupAdded(track.TrackGroupId);
            }
        }

        /// <summary>
        /// Links a track created on this client to the id the server assigned, which the later
        /// GetTrackByServerId lookups in this class depend on.
        /// </summary>
        internal static void TripBookSyncNewTrackAddedShortOnServer(int version, int clientTrackId, long serverTrackId)
        {
            lock (locker)
            {
                BriverenAppRepository.UpdateTrackWithServerId(clientTrackId, serverTrackId);

                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);
            }
        }

        //to je ten tras z pohladu serveru
        public static void TripBookSyncTrackGroupMovedToTrashFromServer(int version, Guid trackGroupId, int updatedOnSutc)
        {
            // The version is recorded and expenses are disconnected whatever the affected-row
            // count; only the event depends on a row having been changed.
            lock (locker)
            {
                var affectedRows = BriverenAppRepository.MoveTrackGroupToTrashFromServer(trackGroupId, updatedOnSutc);
                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);

                BriverenAppRepository.DisconnectTrackGroupExpenses(trackGroupId);

                if (affectedRows > 0) FireOnTrackGroupMovedToTrash(trackGroupId, updatedOnSutc);
            }
        }

        /// <summary>
        /// A null version applies the sharing values without advancing LastTripBookChangeVersion.
        /// </summary>
        public static void TripBookSyncTrackGroupSharingChangeFromServer(int? version, Guid trackGroupId, Guid? shareToken, Guid? lastShareByAccountId, int? lastShareOnSutc, Guid? lastUnshareByAccountId, int? lastUnshareOnSutc)
        {
            lock (locker)
            {
                var affectedRows = BriverenAppRepository.TrackGroupSharingChangeFromServer(trackGroupId, shareToken, lastShareByAccountId, lastShareOnSutc, lastUnshareByAccountId, lastUnshareOnSutc);
                if (version.HasValue)
                    BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version.Value);

                if (affectedRows > 0) FireOnTrackGroupSharingChange(trackGroupId, shareToken, lastShareByAccountId, lastShareOnSutc, lastUnshareByAccountId, lastUnshareOnSutc);
            }
        }

        /// <summary>
        /// The repository receives updatedOnSutc along with the name; when it reports no affected
        /// rows, no event is raised.
        /// </summary>
        public static void TripBookSyncTrackGroupRenameFromServer(int version, Guid trackGroupId, string name, int updatedOnSutc)
        {
            lock (locker)
            {
                var affectedRows = BriverenAppRepository.TrackGroupRenameFromServer(trackGroupId, name, updatedOnSutc);

                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);

                if (affectedRows > 0) FireOnTrackGroupRenamed(trackGroupId, name, updatedOnSutc);
            }
        }
                
        /// <summary>
        /// Sets the start-address fields on the track found by server id. An unknown server id
        /// still records the version, but no event is raised.
        /// </summary>
        internal static void TripBookSyncTripBookSyncTrackStartGeocodingUpdateFromServer(int version, long serverTrackId, string shortAddress, string longAddress, string serializedReverseGeocoding)
        {
            lock (locker)
            {
                var affectedRows = 0;

                // The geocoding values are set on the loaded object and saved; affectedRows counts a
                // found track.
                var track = BriverenAppRepository.GetTrackByServerId(serverTrackId);
                if (track != null)
                {
                    track.ShortAddressFrom = shortAddress;
                    track.LongAddressFrom = longAddress;
                    track.SerializedReverseGeocodingFrom = serializedReverseGeocoding;
                    BriverenAppRepository.UpdateTrack(track);

                    affectedRows++;
                }

                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);

                // track is non-null here, because affectedRows is incremented only inside the
                // found-track branch.
                if (affectedRows > 0)
                    FireOnTrackStartGeocodingUpdated(track.TrackGroupId, track.TrackId, shortAddress, longAddress);
            }
        }

        /// <summary>
        /// Mirrors the start-geocoding handler, but writes the "To" address fields.
        /// </summary>
        internal static void TripBookSyncTripBookSyncTrackEndGeocodingUpdateFromServer(int version, long serverTrackId, string shortAddress, string longAddress, string serializedReverseGeocoding)
        {
            lock (locker)
            {
                var affectedRows = 0;

                var track = BriverenAppRepository.GetTrackByServerId(serverTrackId);
                if (track != null)
                {
                    track.ShortAddressTo = shortAddress;
                    track.LongAddressTo = longAddress;
                    track.SerializedReverseGeocodingTo = serializedReverseGeocoding;
                    BriverenAppRepository.UpdateTrack(track);

                    affectedRows++;
                }

                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);

                if (affectedRows > 0)
                    FireOnTrackEndGeocodingUpdated(track.TrackGroupId, track.TrackId, shortAddress, longAddress);
            }
        }

        /// <summary>
        /// Passes true and the server's updatedOnSutc to SetNonGpsTrackGroupEndPosition, while the
        /// local path in UpdateTrackGroup passes false and -1 to the same method. point must be
        /// non-null, since its Position is read without a check.
        /// </summary>
        internal static void TripBookSyncSetNonGpsTrackEndPositionFromServer(int version, Guid trackGroupId, TrackPoint point, int updatedOnSutc)
        {
            lock (locker)
            {
                SetNonGpsTrackGroupEndPosition(trackGroupId, point.Position, true, updatedOnSutc);
                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);
            }
        }

        /// <summary>
        /// Same flow as the end-position handler, applied to the group's start position.
        /// </summary>
        internal static void TripBookSyncSetNonGpsTrackStartPositionFromServer(int version, Guid trackGroupId, TrackPoint point, int updatedOnSutc)
        {
            lock (locker)
            {
                SetNonGpsTrackGroupStartPosition(trackGroupId, point.Position, true, updatedOnSutc);
                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);
            }
        }

        /// <summary>
        /// Calls the group-level SetNonGpsTrackGroupStartGeocoding with a group id, whereas
        /// UpdateTrackGroup calls the track-level SetNonGpsTrackStartGeocoding with the first
        /// track's id.
        /// </summary>
        internal static void TripBookSyncSetNonGpsTrackStartGeocodingFromServer(int version, Guid trackGroupId, ReverseGeoCodingResult reverseGeocoding, int updatedOnSutc)
        {
            lock (locker)
            {
                SetNonGpsTrackGroupStartGeocoding(trackGroupId, reverseGeocoding, true, updatedOnSutc);
                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);
            }
        }

        internal static void TripBookSyncSetNonGpsTrackEndGeocodingFromServer(int version, Guid trackGroupId, ReverseGeoCodingResult reverseGeocoding, int updatedOnSutc)
        {
            lock (locker)
            {
                SetNonGpsTrackGroupEndGeocoding(trackGroupId, reverseGeocoding, true, updatedOnSutc);
                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);
            }
        }

        /// <summary>
        /// A null distanceAdjustment is passed through to both the repository and the event
        /// unchanged.
        /// </summary>
        internal static void TripBookSyncTrackGroupDistanceAdjustmentFromServer(int version, Guid trackGroupId, int? distanceAdjustment, int updatedOnSutc)
        {
            lock (locker)
            {
                var affectedRows = BriverenAppRepository.TrackGroupDistanceAdjustmentFromServer(trackGroupId, distanceAdjustment, updatedOnSutc);

                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);

                if (affectedRows > 0)
                    FireOnTrackGroupDistanceAdjustment(trackGroupId, distanceAdjustment, updatedOnSutc);
            }
        }

        /// <summary>
        /// Expenses are reassigned from a freshly loaded group even when no row was affected; only
        /// the event is conditional.
        /// </summary>
        internal static void TripBookSyncTripBookSyncTrackGroupOdometerStartAdjustmentFromServer(int version, Guid trackGroupId, long odometer, int updatedOnSutc)
        {
            lock (locker)
            {
                var affectedRows = BriverenAppRepository.TrackGroupOdometerStartAdjustmentFromServer(trackGroupId, odometer, updatedOnSutc);

                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);

                var trackGroup = GetTrackGroup(trackGroupId);
                ReasssignTrackGroupExpenses(trackGroup);

                if (affectedRows > 0)
                    FireOnTrackGroupOdometerStartAdjustment(trackGroupId, odometer, updatedOnSutc);
            }
        }

        /// <summary>
        /// Same flow as the odometer start handler, applied to the end odometer, with expenses
        /// reassigned after the write.
        /// </summary>
        internal static void TripBookSyncTripBookSyncTrackGroupOdometerEndAdjustmentFromServer(int version, Guid trackGroupId, long odometer, int updatedOnSutc)
        {
            lock (locker)
            {
                var affectedRows = BriverenAppRepository.TrackGroupOdometerEndAdjustmentFromServer(trackGroupId, odometer, updatedOnSutc);

                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);

                var trackGroup = GetTrackGroup(trackGroupId);
                ReasssignTrackGroupExpenses(trackGroup);
                
                if (affectedRows > 0)
                    FireOnTrackGroupOdometerEndAdjustment(trackGroupId, odometer, updatedOnSutc);
            }
        }

        /// <summary>
        /// Hands the custom start address and timestamp to the repository; the event follows only
        /// when a row changed.
        /// </summary>
        internal static void TripBookSyncTrackGroupCustomAddressFromChangedFromServer(int version, Guid trackGroupId, string customAddress, int updatedOnSutc)
        {
            lock (locker)
            {
                var affectedRows = BriverenAppRepository.TrackGroupCustomAddressFromChangeFromServer(trackGroupId, customAddress, updatedOnSutc);
                
                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);

                if (affectedRows > 0)
                    FireOnTrackGroupCustomAddressFromChanged(trackGroupId, customAddress, updatedOnSutc);
            }
        }

        /// <summary>
        /// Counterpart of the custom start-address handler, applied to the destination address.
        /// </summary>
        internal static void TripBookSyncTrackGroupCustomAddressToChangedFromServer(int version, Guid trackGroupId, string customAddress, int updatedOnSutc)
        {
            lock (locker)
            {
                var affectedRows = BriverenAppRepository.TrackGroupCustomAddressToChangeFromServer(trackGroupId, customAddress, updatedOnSutc);
                
                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);

                if (affectedRows > 0)
                    FireOnTrackGroupCustomAddressToChanged(trackGroupId, customAddress, updatedOnSutc);
            }
        }

        /// <summary>
        /// Applies the permission through the repository; the event is raised only when a row
        /// changed.
        /// </summary>
        internal static void TripBookSyncTrackGroupPermissionChangedFromServer(int version, Guid trackGroupId, Permission permission, int updatedOnSutc)
        {
            lock (locker)
            {
                var affectedRows = BriverenAppRepository.TrackGroupPermissionChangeFromServer(trackGroupId, permission, updatedOnSutc);

                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);

                if (affectedRows > 0)
                    FireOnTrackGroupPermissionChanged(trackGroupId, permission, updatedOnSutc);
            }
        }

        /// <summary>
        /// Applies the attributes only when the stored AttributesUpdatedOnSutc is 0 or older than
        /// updatedOnSutc. With a stored 1000, an incoming 900 or 1000 is skipped and the event
        /// carries an empty array, while 1200 replaces the mappings and stores 1200. The event
        /// fires in both cases.
        /// </summary>
        internal static void TripBookSyncTrackGroupAttributesUpdatedFromServer(int version, Guid trackGroupId, int[] attributeValueIds, int updatedOnSutc)
        {
            lock (locker)
            {
                var trackGroupInfo = BriverenAppRepository.GetTrackGroupInfo(trackGroupId);
                List<int> newAttrIds = null;
                if (trackGroupInfo != null && (trackGroupInfo.AttributesUpdatedOnSutc == 0 || trackGroupInfo.AttributesUpdatedOnSutc < updatedOnSutc))
                {
                    // The mappings are rebuilt from the in-memory attribute cache, so ids missing
                    // from that cache are dropped. The selection yields the AttributeValueIds
                    // received.
                    newAttrIds = attributesInMemoryCache.AttributeValues.Values.Where(av => attributeValueIds.Contains(av.AttributeValueId)).Select(av => av.AttributeValueId).ToList();
                    
                    // Existing mappings are deleted before the new set is written, so the result
                    // is a full replacement rather than a merge.
                    BriverenAppRepository.DeleteAllTrackGroupAttributeValuesMappings(trackGroupInfo.TrackGroupId);
                    BriverenAppRepository.AddTrackGroupAttributeValuesToDb(trackGroupInfo, newAttrIds.ToArray());

                    // Storing the applied timestamp makes a replayed or older update fail the
                    // check above on later calls.
                    trackGroupInfo.AttributesUpdatedOnSutc = updatedOnSutc;

                    BriverenAppRepository.UpdateTrackGroupInfo(trackGroupInfo);
                }

                BriverenAppRepository.UpdateSyncParameter(Briveren.Data.Sync.SyncParametersIdentifiers.LastTripBookChangeVersion, Briveren.Data.Sync.SyncParameterType.LastReceivedFromPeer, version);
                FireOnTrackGroupAttributesUpdated(trackGroupId, newAttrIds == null ? new int[0] : newAttrIds.ToArray(), updatedOnSutc);
            }
        }

        /// <summary>
        /// Local edit of a group. It loads the current values and calls only the change methods for
        /// fields that differ, so unchanged fields produce no change. A null distance leaves the
        /// distance untouched. Position and geocoding changes are skipped for GPX groups, and
        /// FirstTrack and LastTrack must be non-null.
        /// </summary>
        public static void UpdateTrackGroup(Guid trackGroupId, string name, Permission visibilityPermission, int[] attributeValueIds, long odometerStart, long odometerEnd, int? distance, string customAddressFrom, string customAddressTo, Position positionFrom, ReverseGeoCodingResult reverseGeocodingFrom, Position positionTo, ReverseGeoCodingResult reverseGeocodingTo)
        {
            lock (locker)
            {
                var trackGroup = GetTrackGroup(trackGroupId, true, false);

                if (trackGroup.Name != name)
                    UpdateTrackGroupName(trackGroupId, name);

                if (trackGroup.PermissionId != (int)visibilityPermission)
                    ChangeTrackGroupPermission(trackGroupId, visibilityPermission);

                // Attributes are replaced whenever IsEqualTo reports that the stored and requested
                // id arrays differ.
                if (!trackGroup.AttributeValueIds.ToArray().IsEqualTo(attributeValueIds))
                    ChangeTrackGroupAttributes(trackGroupId, attributeValueIds);

                if (trackGroup.OdometerStart != odometerStart)
                    TrackGroupOdometerStartAdjustment(trackGroupId, odometerStart);

                if (trackGroup.OdometerEnd != odometerEnd)
                    TrackGroupOdometerEndAdjustment(trackGroupId, odometerEnd);

                if (distance.HasValue && trackGroup.Distance != distance)
                    TrackGroupDistanceAdjustment(trackGroupId, distance.Value);

                // A custom address is set only when the value differs from both the shown address
                // and the stored custom one. For example, AddressFrom "A" with an incoming "A"
                // changes nothing.
                if (trackGroup.AddressFrom != customAddressFrom && trackGroup.CustomAddressFrom != customAddressFrom)
                    ChangeTrackGroupCustomAddressFrom(trackGroupId, customAddressFrom);

                if (trackGroup.AddressTo != customAddressTo && trackGroup.CustomAddressTo != customAddressTo)
                    ChangeTrackGroupCustomAddressTo(trackGroupId, customAddressTo);

                var firstTrackPoint = GetTrackGroupFirstTrackPoint(trackGroup);
                Position firstTpPosition = null;
                if (firstTrackPoint != null)
                    firstTpPosition = firstTrackPoint.Position;
                // Updates the start position when exactly one of the two positions is null, or
                // when both exist and X or Y differ. For example, a stored (10,20) against a
                // requested (10,21) differs in Y, so the position is set.
                if (trackGroup.TrackOrigin != TrackOrigin.Gpx && ((firstTpPosition == null) != (positionFrom == null) || (firstTpPosition != null && positionFrom != null && firstTpPosition.X != positionFrom.X || (firstTpPosition != null && positionFrom != null && firstTpPosition.Y != positionFrom.Y))))
                    SetNonGpsTrackGroupStartPosition(trackGroupId, positionFrom, false, -1);

                var firstTrackGeocoding = trackGroup.FirstTrack.ReverseGeocodingFrom;
                // Only LongAddress is compared, so a request that changes only other geocoding
                // fields is not applied.
                if (trackGroup.TrackOrigin != TrackOrigin.Gpx && ((firstTrackGeocoding == null) != (reverseGeocodingFrom == null) || (firstTrackGeocoding != null && reverseGeocodingFrom != null && firstTrackGeocoding.LongAddress != reverseGeocodingFrom.LongAddress)))
                    SetNonGpsTrackStartGeocoding(trackGroup.FirstTrack.TrackId, reverseGeocodingFrom, false, -1);

                var lastTrackPoint = GetTrackGroupLastTrackPoint(trackGroup);
                Position lastTpPosition = null;
                if (lastTrackPoint != null)
                    lastTpPosition = lastTrackPoint.Position;
                // Same test as the start position, applied to the group's last track point against
                // positionTo.
                if (trackGroup.TrackOrigin != TrackOrigin.Gpx && ((lastTpPosition == null) != (positionTo == null) || (lastTpPosition != null && positionTo != null && lastTpPosition.X != positionTo.X || (lastTpPosition != null && positionTo != null && lastTpPosition.Y != positionTo.Y))))
                    SetNonGpsTrackGroupEndPosition(trackGroupId, positionTo, false, -1);

                var lastTrackGeocoding = trackGroup.LastTrack.ReverseGeocodingTo;
                // Compares the last track's end geocoding by LongAddress only, then writes it on
                // that track's id.
                if (trackGroup.TrackOrigin != TrackOrigin.Gpx && ((lastTrackGeocoding == null) != (reverseGeocodingTo == null) || (lastTrackGeocoding != null && reverseGeocodingTo != null && lastTrackGeocoding.LongAddress != reverseGeocodingTo.LongAddress)))
                    SetNonGpsTrackEndGeocoding(trackGroup.LastTrack.TrackId, reverseGeocodingTo, false, -1);
            }
        }

        /// <summary>
        /// Renames a group locally and returns silently if no group info exists. NameUpdatedOnSutc
        /// is kept strictly increasing: a stored 500 at now 500 becomes 501, while a stored 400 at
        /// now 500 becomes 500.
        /// </summary>
        public static void UpdateTrackGroupName(Guid trackGroupId, string name)
        {
            lock (locker)
            {
                var info = BriverenAppRepository.GetTrackGroupInfo(trackGroupId);
                if (info == null) return;

                info.Name = name;
                var now = Time.Now;
                if (info.NameUpdatedOnSutc >= now)
                    info.NameUpdatedOnSutc++;
                else
                    info.NameUpdatedOnSutc = now;
                
                BriverenAppRepository.UpdateTrackGroupInfo(info);
                // The queued change carries the same timestamp that was just stored on the group
                // info.
                BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem
                {
                    ChangeType = TripBookChangeType.TrackGroupChangedName,
                    TrackGroupId = trackGroupId,
                    UpdatedOnSutc = info.NameUpdatedOnSutc
                });


                // The event receives now, which is one less than the stored NameUpdatedOnSutc when
                // the timestamp was bumped.
                FireOnTrackGroupRenamed(trackGroupId, name, now);
            }
        }
    }
}
