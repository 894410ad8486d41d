/*
 * Serializes, through one shared lock, all reads and writes of tracks, track groups, tracker end
 * parameters and places against the local app repository, and keeps the in-memory current track
 * and current track group in step with what is written. Reverse-geocoding results and
 * server-acknowledgement flags go to both the cached current track and the stored rows. Place
 * matching picks the closest stored place whose radius contains a point. Trip-book paging and
 * sharing requests first answer from local data, then queue a request to the server and subscribe
 * to the communication manager's response and failure events until the matching request finishes.
 * Nested calls that take the same lock work because C# lock is re-entrant on the same thread.
 */
using Briveren.Client.Data.General;
using Briveren.Client.Data.Model;
using Briveren.Client.Services.Communication.Modules;
using Briveren.Client.Services.Core;
using Briveren.Client.Services.Db;
using Briveren.Client.Services.Model;
using Briveren.Data.General;
using Briveren.Data.Tracking;
using Briveren.Cyradex;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briveren.Client.Services.Services
{
    public partial class BriverenRepositoryService
    {
        #region LocalDb Region
        /// <summary>
        /// Returns whatever position the repository reports as still lacking reverse geocoding,
        /// read under the shared lock.
        /// </summary>
        public static CyradexCoordinates GetNextPositionWithoutReverseGeocoding()
        {
            lock (locker)
            {
                return BriverenAppRepository.GetNextPositionWithoutReverseGeocoding();
            }
        }
        /// <summary>
        /// Applies one geocoding result to every endpoint at coordinates (x, y), both on the cached
        /// current track and on stored tracks. The result must not be null when any stored track
        /// matches, because its LongAddress is read for each one.
        /// </summary>
        internal static void UpdateTracksWithReverseGeocodingInfo(int x, int y, ReverseGeoCodingResult reverseGeocoding)
        {
            lock (locker)
            {
                // The cached current track is updated without the address-difference check used
                // below, so it always takes the new result when its coordinates match.
                if (currentTrack != null && currentTrack.XFrom == x && currentTrack.YFrom == y)
                    currentTrack.ReverseGeocodingFrom = reverseGeocoding;
                if (currentTrack != null && currentTrack.XTo == x && currentTrack.YTo == y)
                    currentTrack.ReverseGeocodingTo = reverseGeocoding;

                // Only stored tracks returned for these coordinates are visited; a track whose
                // start and end both sit at (x, y) can have both ends updated in one pass.
                var tracks = BriverenAppRepository.GetTracksWithoutReverseGeocodingWithCoords(x, y);
                foreach (var track in tracks)
                {
                    var startUpdated = false;
                    var endUpdated = false;
                    // The endpoint is rewritten only when the new long address differs, so
                    // repeating the same result gives no change records and no start event for
                    // that endpoint.
                    if (track.XFrom!=null && track.XFrom == x && track.YFrom != null && track.YFrom == y && track.LongAddressFrom != reverseGeocoding.LongAddress)
                    {
                        track.ReverseGeocodingFrom = reverseGeocoding;
                        // Trip-book tracks record a change item for later processing, while
                        // measured tracks go through the non-GPS start-geocoding path with false
                        // as the last argument; any other origin only gets the in-memory field
                        // set.
                        if (track.TrackOrigin == TrackOrigin.NormalTripBook)
                        {
                            BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem() { ChangeType = TripBookChangeType.TrackStartGeocodingChanged, TrackId = track.TrackId, UpdatedOnSutc = Time.Now });
                        }
                        else if (track.TrackOrigin == TrackOrigin.AutoMeasured || track.TrackOrigin == TrackOrigin.ManualMeasured)
                        {
                            SetNonGpsTrackStartGeocoding(track.TrackId, reverseGeocoding, false);
                        }
                        startUpdated = true;
                    }
                    if (track.XTo != null && track.XTo == x && track.YTo != null && track.YTo == y && track.LongAddressTo != reverseGeocoding.LongAddress)
                    {
                        track.ReverseGeocodingTo = reverseGeocoding;
                        if (track.TrackOrigin == TrackOrigin.NormalTripBook)
                        {
                            BriverenAppRepository.InsertTripBookChange(new TripBookChangeItem() { ChangeType = TripBookChangeType.TrackEndGeocodingChanged, TrackId = track.TrackId, UpdatedOnSutc = Time.Now });
                        }
                        else if (track.TrackOrigin == TrackOrigin.AutoMeasured || track.TrackOrigin == TrackOrigin.ManualMeasured)
                        {
                            SetNonGpsTrackEndGeocoding(track.TrackId, reverseGeocoding, false);
                        }
                        endUpdated = true;
                    }
                    // Every visited track is written back, even when neither endpoint changed.
                    BriverenAppRepository.UpdateTrack(track);
                    // Events fire only after the row is saved, so listeners that reload the track
                    // see the new address.
                    if (startUpdated)
                        FireOnTrackStartGeocodingUpdated(track.TrackGroupId, track.TrackId, reverseGeocoding.ShortAddress, reverseGeocoding.LongAddress);
                    if (endUpdated)
                        FireOnTrackEndGeocodingUpdated(track.TrackGroupId, track.TrackId, reverseGeocoding.ShortAddress, reverseGeocoding.LongAddress);
                }
            }
        }
        /// <summary>
        /// Marks the end geocoding as acknowledged by the server, on the cached current track when
        /// its id matches exactly and on the stored row.
        /// </summary>
        internal static void SetTrackReverseGeocodingToOnServer(int trackId)
        {
            lock (locker)
            {
                if (currentTrack != null && trackId == currentTrack.TrackId)
                    currentTrack.ReverseGeocodingToOnServer = true;

                BriverenAppRepository.SetTrackReverseGeocodingToOnServer(trackId);
            }
        }
        internal static void SetTrackReverseGeocodingFromOnServer(int trackId)
        {
            lock (locker)
            {
                if (currentTrack != null && trackId == currentTrack.TrackId)
                    currentTrack.ReverseGeocodingFromOnServer = true;

                BriverenAppRepository.SetTrackReverseGeocodingFromOnServer(trackId);
            }
        }
        /// <summary>
        /// Unlike the geocoding flags, these acknowledgement flags compare ids by order, not
        /// equality, on the cached current track.
        /// </summary>
        internal static void SetTrackStartOnServer(int trackId)
        {
            lock (locker)
            {
                // The start flag is set when the current track's id is at most trackId; for
                // example current id 5 and trackId 5 sets only the start flag here.
                if (currentTrack != null && currentTrack.TrackId <= trackId)
                    currentTrack.IsStartOnServer = true;

                // With a strictly lower id the end flag is set too; for example current id 5 and
                // trackId 7 sets both flags.
                if (currentTrack != null && currentTrack.TrackId < trackId)
                    currentTrack.IsEndOnServer = true;

                BriverenAppRepository.SetTrackStartOnServer(trackId);
            }
        }
        /// <summary>
        /// Any current track with id at most trackId gets both flags; for example current id 5 and
        /// trackId 5 sets start and end.
        /// </summary>
        internal static void SetTrackEndOnServer(int trackId)
        {
            lock (locker)
            {
                if (currentTrack != null && currentTrack.TrackId <= trackId)
                    currentTrack.IsStartOnServer = true;

                if (currentTrack != null && currentTrack.TrackId <= trackId)
                    currentTrack.IsEndOnServer = true;

                BriverenAppRepository.SetTrackEndOnServer(trackId);
            }
        }

        /// <summary>
        /// Replaces the cached track reference that geocoding updates, server flags and
        /// GetTrackGroup rely on; passing null turns those cache updates off.
        /// </summary>
        internal static void SetCurrentTrackInstance(Track track)
        {
            lock (locker)
            {
                currentTrack = track;
            }
        }
        internal static void SetCurrentTrackGroupInstance(TrackGroup trackGroup)
        {
            lock (locker)
            {
                currentTrackGroup = trackGroup;
            }
        }

        public static TrackGroupInfo GetTrackGroupInfo(Guid trackGroupId)
        {
            lock (locker)
            {
                return BriverenAppRepository.GetTrackGroupInfo(trackGroupId);
            }
        }
        /// <summary>
        /// Expects an info record for the group to exist, since its fields are set without a null
        /// check.
        /// </summary>
        internal static void UpdateTrackGroupStopReason(Guid trackGroupId, StartStopReason stopReason, string stopReasonInfo)
        {
            lock (locker)
            {
                var currentTgi = GetTrackGroupInfo(trackGroupId);
                currentTgi.StopReason = stopReason;
                currentTgi.StopReasonInfo = stopReasonInfo;
                BriverenAppRepository.UpdateTrackGroupInfo(currentTgi);

                // The cached current group is patched as well, so its info matches the stored
                // record without a reload.
                if (currentTrackGroup!=null && currentTrackGroup.TrackGroupId == trackGroupId)
                {
                    currentTrackGroup.TrackGroupInfo.StopReason = stopReason;
                    currentTrackGroup.TrackGroupInfo.StopReasonInfo = stopReasonInfo;
                }
            }
        }
        /// <summary>
        /// Returns null when the repository gives no id list. Each id is loaded separately with
        /// GetTrackGroup, so an id with no tracks yields a null entry in the list.
        /// </summary>
        public static List<TrackGroup> GetTrackGroups(int toTime, int count, bool includeAttributeValues = false)
        {
            lock (locker)
            {
                var trackGroupIds = BriverenAppRepository.GetNotDeletedTrackGroupIds(toTime, count);

                if (trackGroupIds == null) return null;
                return trackGroupIds.Select((tgid) => { return GetTrackGroup(tgid, includeAttributeValues: includeAttributeValues); }).ToList();
            }
        }

        /// <summary>
        /// get trackGroup
        /// </summary>
        /// <param name="trackGroupId"></param>
        /// <returns>trackGroup or null if trackGroup with trackGroupId doesn't exist</returns>
        public static TrackGroup GetTrackGroup(Guid trackGroupId, bool includeAttributeValues = false, bool matchPlaces = false)
        {
            // Builds a group from its stored tracks and info; a missing track list means no group,
            // and a missing info record is replaced with one holding only the id.
            lock (locker)
            {
                TrackGroup trackGroup = null;
                var tracks = BriverenAppRepository.GetTracks(trackGroupId);
                var trackGroupInfo = BriverenAppRepository.GetTrackGroupInfo(trackGroupId);

                if (tracks == null)
                {
                    return null;
                }

                if (trackGroupInfo == null)
                {
                    trackGroupInfo = new TrackGroupInfo() { TrackGroupId = trackGroupId };
                }

                trackGroup = new TrackGroup(tracks, trackGroupInfo);
                // The cached current track, which may be null, is handed to the group after
                // construction.
                trackGroup.ReplaceTrackById(currentTrack);

                if (includeAttributeValues)
                {
                    if (trackGroup != null && trackGroup.TrackCount > 0)
                    {
                        trackGroupInfo.AttributeValueIds = BriverenAppRepository.GetTrackGroupAttributeValues(trackGroupInfo.TrackGroupId);
                    }
                }

                // Place matching uses the first and last tracks with a valid position; their
                // coordinates are read with .Value, so those tracks must have both coordinates
                // set.
                if (matchPlaces && trackGroup != null && trackGroup.TrackCount > 0)
                {
                    if (trackGroup.FirstTrackWithValidPosition != null)
                    {
                        // Each TryMatchPlace call reloads all available places, so matching both
                        // ends reads the place list twice.
                        var placeFrom = TryMatchPlace(trackGroup.FirstTrackWithValidPosition.XFrom.Value, trackGroup.FirstTrackWithValidPosition.YFrom.Value);
                        trackGroup.PlaceFromId = placeFrom != null ? placeFrom.PlaceId : (int?)null;
                    }
                    if (trackGroup.LastTrackWithValidPosition != null)
                    {
                        var placeTo = TryMatchPlace(trackGroup.LastTrackWithValidPosition.XTo.Value, trackGroup.LastTrackWithValidPosition.YTo.Value);
                        trackGroup.PlaceToId = placeTo != null ? placeTo.PlaceId : (int?)null;
                    }
                }

                return trackGroup;

            }
        }

        public static TrackerStartEndPositionParameters? GetTrackerStartEndPositionParameters()
        {
            lock (locker)
            {
                return BriverenAppRepository.GetTrackerStartEndPositionParameters();
            }
        }
        public static void PutTrackerEndParameters(TrackerStartEndPositionParameters? value)
        {
            lock (locker)
            {
                BriverenAppRepository.PutTrackerEndPositionParameters(value);
            }
        }
        /// <summary>
        /// Read-modify-write under the lock: the stored end parameters, or new ones when none
        /// exist, get the position and are saved again, keeping any geocoding already stored.
        /// </summary>
        public static void PutTrackerEndParameterPosition(Position position)
        {
            lock (locker)
            {
                // The geocoding variant below follows the same pattern and keeps any stored
                // position.
                var parameters = BriverenAppRepository.GetTrackerStartEndPositionParameters() ?? new TrackerStartEndPositionParameters();
                parameters.Position = position;
                BriverenAppRepository.PutTrackerEndPositionParameters(parameters);
            }
        }
        public static void PutTrackerEndParameterGeocoding(ReverseGeoCodingResult geocoding)
        {
            lock (locker)
            {
                var parameters = BriverenAppRepository.GetTrackerStartEndPositionParameters() ?? new TrackerStartEndPositionParameters();
                parameters.ReverseGeocoding = geocoding;
                BriverenAppRepository.PutTrackerEndPositionParameters(parameters);

            }
        }
        /// <summary>
        /// Routes an end-position change either to the tracker's pending end parameters, when the
        /// group is the one being tracked, or straight to the stored group with false as the last
        /// argument.
        /// </summary>
        public static void SetNonGpsMeasuredTrackEndPosition(Guid trackGroupId, Position position)
        {
            lock (locker)
            {
                var trackGroup = AppEnvironmentService.Instance.Tracker.CurrentTrackGroup;
                // we can't update db if this is currentTrackGroup, because this will update currentTracker values and start 
                // OnTrackerEnded with incorrect values
                if (trackGroup!=null && trackGroup.TrackGroupId == trackGroupId)
                {
                    PutTrackerEndParameterPosition(position);
                }
                else
                {
                    SetNonGpsTrackGroupEndPosition(trackGroupId, position, false);
                }
            }
        }
        public static void SetNonGpsMeasuredTrackEndGeocoding(Guid trackGroupId, ReverseGeoCodingResult geocoding)
        {
            lock (locker)
            {
                var trackGroup = AppEnvironmentService.Instance.Tracker.CurrentTrackGroup;
                // we can't update db if this is currentTrackGroup, because this will update currentTracker values and start 
                // OnTrackerEnded with incorrect values
                if (trackGroup != null && trackGroup.TrackGroupId == trackGroupId)
                {
                    PutTrackerEndParameterGeocoding(geocoding);
                }
                else
                {
                    SetNonGpsTrackGroupEndGeocoding(trackGroupId, geocoding, false);
                }
            }
        }
        /// <summary>
        /// This handler and the ones after it mirror a change already made elsewhere into the
        /// cached current group's info, only when its id matches; they take no lock themselves.
        /// </summary>
        private static void BriverenRepositoryService_OnTrackGroupRenamed(Guid trackGroupId, string name, int updatedOnSutc)
        {
            if (currentTrackGroup != null && currentTrackGroup.TrackGroupId == trackGroupId)
            {
                currentTrackGroup.TrackGroupInfo.Name = name;
                currentTrackGroup.TrackGroupInfo.NameUpdatedOnSutc = updatedOnSutc;
            }
        }
        private static void BriverenRepositoryService_OnTrackGroupSharingChange(Guid trackGroupId, Guid? shareToken, Guid? lastShareByAccountId, int? lastShareOnSutc, Guid? lastUnshareByAccountId, int? lastUnshareOnSutc)
        {
            if (currentTrackGroup != null && currentTrackGroup.TrackGroupId == trackGroupId)
            {
                currentTrackGroup.TrackGroupInfo.ShareToken = shareToken;
                currentTrackGroup.TrackGroupInfo.LastShareByAccountId = lastShareByAccountId;
                currentTrackGroup.TrackGroupInfo.LastShareOnSutc = lastShareOnSutc;
                currentTrackGroup.TrackGroupInfo.LastUnshareByAccountId = lastUnshareByAccountId;
                currentTrackGroup.TrackGroupInfo.LastUnshareOnSutc = lastUnshareOnSutc;
            }
        }
        private static void BriverenRepositoryService_OnTrackGroupMovedToTrash(Guid trackGroupId, int updatedOnSutc)
        {
            if (currentTrackGroup != null && currentTrackGroup.TrackGroupId == trackGroupId)
            {
                currentTrackGroup.TrackGroupInfo.IsInTrash = true;
                currentTrackGroup.TrackGroupInfo.IsInTrashUpdatedOnSutc = updatedOnSutc;
            }
        }
        private static void BriverenRepositoryService_OnTrackGroupAttributesUpdated(Guid trackGroupId, int[] attributeValueIds, int updatedOnSutc)
        {
            if (currentTrackGroup != null && currentTrackGroup.TrackGroupId == trackGroupId)
            {
                currentTrackGroup.TrackGroupInfo.AttributeValueIds = attributeValueIds;
                currentTrackGroup.TrackGroupInfo.AttributesUpdatedOnSutc = updatedOnSutc;
            }
        }
        private static void BriverenRepositoryService_OnTrackGroupPermissionChanged(Guid trackGroupId, Permission permission, int updatedOnSutc)
        {
            if (currentTrackGroup != null && currentTrackGroup.TrackGroupId == trackGroupId)
            {
                currentTrackGroup.TrackGroupInfo.Permission = permission;
                currentTrackGroup.TrackGroupInfo.PermissionUpdatedOnSutc = updatedOnSutc;
            }
        }
        private static void BriverenRepositoryService_OnTrackGroupCustomAddressFromChanged(Guid trackGroupId, string customAddress, int updatedOnSutc)
        {
            if (currentTrackGroup != null && currentTrackGroup.TrackGroupId == trackGroupId)
            {
                currentTrackGroup.TrackGroupInfo.CustomAddressFrom = customAddress;
                currentTrackGroup.TrackGroupInfo.CustomAddressFromUpdatedOnSutc = updatedOnSutc;
            }
        }
        private static void BriverenRepositoryService_OnTrackGroupCustomAddressToChanged(Guid trackGroupId, string customAddress, int updatedOnSutc)
        {
            if (currentTrackGroup != null && currentTrackGroup.TrackGroupId == trackGroupId)
            {
                currentTrackGroup.TrackGroupInfo.CustomAddressTo = customAddress;
                currentTrackGroup.TrackGroupInfo.CustomAddressToUpdatedOnSutc = updatedOnSutc;
            }
        }
        private static void BriverenRepositoryService_OnTrackGroupOdometerStartAdjustment(Guid trackGroupId, long odometer, int updatedOnSutc)
        {
            if (currentTrackGroup != null && currentTrackGroup.TrackGroupId == trackGroupId)
            {
                currentTrackGroup.TrackGroupInfo.OdometerStartAdjustment = odometer;
                currentTrackGroup.TrackGroupInfo.OdometerStartAdjustmentUpdatedOnSutc = updatedOnSutc;
            }
        }
        private static void BriverenRepositoryService_OnTrackGroupOdometerEndAdjustment(Guid trackGroupId, long odometer, int updatedOnSutc)
        {
            if (currentTrackGroup != null && currentTrackGroup.TrackGroupId == trackGroupId)
            {
                currentTrackGroup.TrackGroupInfo.OdometerEndAdjustment = odometer;
                currentTrackGroup.TrackGroupInfo.OdometerEndAdjustmentUpdatedOnSutc = updatedOnSutc;
            }
        }
        /// <summary>
        /// A null distance is copied as is onto the cached info.
        /// </summary>
        private static void BriverenRepositoryService_OnTrackGroupDistanceAdjustment(Guid trackGroupId, int? distance, int updatedOnSutc)
        {
            if (currentTrackGroup != null && currentTrackGroup.TrackGroupId == trackGroupId)
            {
                currentTrackGroup.TrackGroupInfo.DistanceAdjustment = distance;
                currentTrackGroup.TrackGroupInfo.DistanceAdjustmentUpdatedOnSutc = updatedOnSutc;
            }
        }

        public static int GetPlaceSyncVersion()
        {
            lock (locker)
            {
                return BriverenAppRepository.GetPlaceSyncVersion();
            }
        }

        public static Place GetPlace(int placeId)
        {
            lock (locker)
            {
                return BriverenAppRepository.GetPlace(placeId);
            }
        }

        public static IEnumerable<Place> GetAvailablePlaces()
        {
            lock (locker)
            {
                return BriverenAppRepository.GetAvailablePlaces();
            }
        }
        public static void UpdatePlace(Place place)
        {
            lock (locker)
            {
                BriverenAppRepository.UpdatePlace(place);
            }
        }
        public static void InsertPlace(Place place)
        {
            lock (locker)
            {
                BriverenAppRepository.InsertPlace(place);
            }
        }

        /// <summary>
        /// Copies the available places into a list inside the lock, so they are all read before
        /// matching starts.
        /// </summary>
        public static Place TryMatchPlace(int x, int y)
        {
            lock (locker)
            {
                var places = new List<Place>();
                places.AddRange(GetAvailablePlaces());
                return TryMatchPlace(x, y, places);
            }
        }
        /// <summary>
        /// Returns the place whose radius contains the point and which lies closest, or null when
        /// none contains it.
        /// </summary>
        private static Place TryMatchPlace(int x, int y, List<Place> places)
        {
            Place result = null;
            // Int32.MaxValue acts as "no match yet", so the first place within its own radius is
            // always taken.
            double distanceFromResult = Int32.MaxValue;
            foreach (var place in places)
            {
                // The distance is converted from meters to centimeters so it can be compared with
                // RadiusInCm.
                var distance = Measurement.ConvertDistance(Util.DistanceD(place.X, place.Y, x, y), DistanceUnit.Meter, DistanceUnit.Centimeter);
                // The non-strict comparison lets a later place at an equal distance replace an
                // earlier one.
                if (distance <= place.RadiusInCm 
                    && distance <= distanceFromResult)
                {
                    // The best distance is stored truncated to whole centimeters; for example a
                    // match at 120.4 cm stores 120, and a later place at exactly 120.0 cm within
                    // its radius then replaces it.
                    distanceFromResult = (long)distance;
                    result = place;
                }
            }
            return result;
        }
        #endregion

        #region TripBook Requesting Region
        public static bool IsProcessingTripBookRequest { get; set; }
        public static event OnTripBookRequestResponseHandler OnTripBookRequestResponse;
        public static event OnTripBookRequestResponseFailedFromServerHandler OnTripBookRequestResponseFailedFromServer;
        public static event OnTripBookRequestStartHandler OnTripBookRequestStart;
        public static event OnTripBookRequestCompleteHandler OnTripBookRequestComplete;

        #region Sharing
        public static event OnSharingRequestResponseHandler OnSharingRequestResponse;
        public static event OnSharingRequestResponseFailedHandler OnSharingRequestResponseFailed;
        public static event OnSharingRequestStartHandler OnSharingRequestStart;
        public static event OnSharingRequestCompleteHandler OnSharingRequestComplete;

        
        /// <summary>
        /// Returns without any event when the account is not premium; otherwise start is raised,
        /// the share request is queued and a manual sync is started to send it.
        /// </summary>
        public static void ShareTrackGroupAsync(Guid trackGroupId)
        {
            if (!IsPremiumAccount)
            {
                return;
            }

            lock (locker)
            {
                CheckTrackGroupSharingRequestEventsHook(trackGroupId);
                FireOnSharingRequestStart(trackGroupId);

                // The queued request carries the group id, which the response and failure handlers
                // below use to find the group.
                CommunicationRequestsManager.EnqueueTrackingRequest(new TrackGroupSharingChangeRequest() { TrackGroupId = trackGroupId, IsShareRequest = true });

                AppEnvironmentService.Instance.DoManualSync();
            }
        }
        public static void StopSharingTrackGroupAsync(Guid trackGroupId)
        {
            lock (locker)
            {
                CheckTrackGroupSharingRequestEventsHook(trackGroupId);
                FireOnSharingRequestStart(trackGroupId);

                CommunicationRequestsManager.EnqueueTrackingRequest(new TrackGroupSharingChangeRequest() { TrackGroupId = trackGroupId, IsShareRequest = false });

                AppEnvironmentService.Instance.DoManualSync();
            }
        }

        /// <summary>
        /// Keeps a list of group ids with pending sharing requests and subscribes the response and
        /// failure handlers only when the first id is added, so the handlers are attached once
        /// however many groups are pending.
        /// </summary>
        private static void CheckTrackGroupSharingRequestEventsHook(Guid trackGroupId)
        {
            
            lock (locker)
            {
                if (hookedSharingRequests == null) hookedSharingRequests = new List<Guid>();
                if (!hookedSharingRequests.Contains(trackGroupId)) 
                {
                    hookedSharingRequests.Add(trackGroupId);

                    // A duplicate id is not added again, so the count reaches 1 only for the first
                    // pending id.
                    if (hookedSharingRequests.Count == 1)
                    {
                        CommunicationRequestsManager.OnTrackingRequestResponded += OnTrackGroupSharingRequestRespondedFromServer;
                        CommunicationRequestsManager.OnTrackingRequestFailed += OnTrackGroupSharingRequestFailedFromServer;
                    }
                }
            }
        }
        /// <summary>
        /// Removes the id and detaches both handlers once no sharing request is pending.
        /// </summary>
        private static void UnhookTrackGroupSharingRequestEvents(Guid trackGroupId)
        {
            lock (locker)
            {
                if (hookedSharingRequests == null) hookedSharingRequests = new List<Guid>();
                if (hookedSharingRequests.Contains(trackGroupId))
                {
                    hookedSharingRequests.Remove(trackGroupId);
                }

                if (hookedSharingRequests.Count == 0)
                {
                    CommunicationRequestsManager.OnTrackingRequestResponded -= OnTrackGroupSharingRequestRespondedFromServer;
                    CommunicationRequestsManager.OnTrackingRequestFailed -= OnTrackGroupSharingRequestFailedFromServer;
                }
            }
        }

        /// <summary>
        /// The communication events are shared with other requests, so only sharing requests are
        /// handled; failure, unhook and completion are raised in that order.
        /// </summary>
        static void OnTrackGroupSharingRequestFailedFromServer(CommunicationRequestBase request)
        {
            if (request is TrackGroupSharingChangeRequest)
            {
                var trackGroupId = (request as TrackGroupSharingChangeRequest).TrackGroupId;
                FireOnSharingRequestResponseFailed(trackGroupId);
                UnhookTrackGroupSharingRequestEvents(trackGroupId);
                FireOnSharingRequestComplete(trackGroupId);
            }
        }
        /// <summary>
        /// The sharing fields are read back from the local info record rather than from the
        /// request, so listeners get the values stored after sync; the info record must exist.
        /// </summary>
        static void OnTrackGroupSharingRequestRespondedFromServer(CommunicationRequestBase request)
        {
            if (request is TrackGroupSharingChangeRequest)
            {
                var trackGroupId = (request as TrackGroupSharingChangeRequest).TrackGroupId;
                var trackGroupInfo = GetTrackGroupInfo(trackGroupId);
                FireOnSharingRequestResponse(trackGroupInfo.TrackGroupId, trackGroupInfo.ShareToken, trackGroupInfo.LastShareByAccountId, trackGroupInfo.LastShareOnSutc, trackGroupInfo.LastUnshareByAccountId, trackGroupInfo.LastUnshareOnSutc);
                UnhookTrackGroupSharingRequestEvents(trackGroupId);
                FireOnSharingRequestComplete(trackGroupId);
            }
        }
        #endregion

        /// <summary>
        /// Pages the trip book backward in time: local groups are sent first, and the server is
        /// asked only for the shortfall when alsoFromServer is set.
        /// </summary>
        public static void GetTrackGroupsAsync(int timeFromSutc, int count, bool alsoFromServer)
        {
            lock (locker)
            {
                // The flag is set before the background task starts and cleared at its end, so it
                // stays true while a local page is being built.
                IsProcessingTripBookRequest = true;
                // The task takes the same lock, so it runs only once this method's lock is
                // released and holds it for the whole local read.
                TaskHelper.StartNew(() =>
                {
                    lock (BriverenRepositoryService.locker)
                    {
                        var tgs = GetTrackGroups(timeFromSutc, count, true);
                        // lastTimeTo starts at the requested time and moves to the earliest start
                        // among returned groups, where a missing start counts as Int32.MaxValue.
                        lastTimeTo = timeFromSutc;
                        var localAvailableCount = 0;
                        if (tgs != null && tgs.Count > 0)
                        {
                            FireOnTripBookRequestResponse(tgs, false);
                            lastTimeTo = tgs.Min((t) => { return t.StartedOnSutc ?? Int32.MaxValue; });
                            localAvailableCount = tgs.Count;
                        }

                        // For example, count 20 with 12 local groups sets countLeft to 8 and asks
                        // the server for 9 groups ending at the earliest local start; with 20
                        // local groups completion is raised at once.
                        if (localAvailableCount < count && alsoFromServer)
                        {
                            countLeft = count - localAvailableCount;
                            FireOnTripBookRequestStart();
                            CheckTrackGroupRequestEventsHook();
                            // The server request asks for one more than the shortfall, matching
                            // the countLeft + 1 read used once the server responds.
                            CommunicationRequestsManager.EnqueueTrackingRequest(new TrackGroupsRequest() { Count = count - localAvailableCount + 1, TimeToSutc = lastTimeTo });
                            AppEnvironmentService.Instance.DoManualSync();
                        }
                        else
                        {
                            FireOnTripBookRequestComplete();
                        }
                        // The flag is cleared after the server request is queued, not when the
                        // server answers.
                        IsProcessingTripBookRequest = false;
                    }
                });
            }
        }
        /// <summary>
        /// A single boolean guards the trip-book handlers, so repeated paging calls attach them
        /// only once.
        /// </summary>
        private static void CheckTrackGroupRequestEventsHook()
        {
            lock (locker)
            {
                if (!areTrackGroupRequestEventsHooked)
                {
                    CommunicationRequestsManager.OnTrackingRequestResponded += OnTrackGroupLoadedFromServer;
                    CommunicationRequestsManager.OnTrackingRequestFailed += OnTrackGroupLoadFailedFromServer;
                    areTrackGroupRequestEventsHooked = true;
                }
            }
        }
        private static void UnhookTrackGroupRequestEvents()
        {
            lock (locker)
            {
                if (areTrackGroupRequestEventsHooked)
                {
                    CommunicationRequestsManager.OnTrackingRequestResponded -= OnTrackGroupLoadedFromServer;
                    CommunicationRequestsManager.OnTrackingRequestFailed -= OnTrackGroupLoadFailedFromServer;
                    areTrackGroupRequestEventsHooked = false;
                }
            }
        }
        /// <summary>
        /// Reacts to both trip-book request types; the page is re-read from the local database from
        /// lastTimeTo with countLeft + 1 and raised with the second argument true, then the
        /// handlers are detached and completion is raised.
        /// </summary>
        static void OnTrackGroupLoadedFromServer(CommunicationRequestBase request)
        {
            if (request is TrackGroupsRequest || request is TrackGroupsFromNowRequest)
            {
                var tgs = GetTrackGroups(lastTimeTo, countLeft + 1, true);
                FireOnTripBookRequestResponse(tgs, true);
                UnhookTrackGroupRequestEvents();
                FireOnTripBookRequestComplete();
            }
        }

        
        /// <summary>
        /// On failure no groups are re-read: the failure event, detach and completion follow in the
        /// same order as on success.
        /// </summary>
        static void OnTrackGroupLoadFailedFromServer(CommunicationRequestBase request)
        {
            if (request is TrackGroupsRequest || request is TrackGroupsFromNowRequest)
            {
                FireOnTripBookRequestResponseFailedFromServer();
                UnhookTrackGroupRequestEvents();
                FireOnTripBookRequestComplete();
            }
        }
        #endregion
    }
}
