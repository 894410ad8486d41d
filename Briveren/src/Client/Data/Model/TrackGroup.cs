/*
 * Combines one cached TrackGroupInfo record with that group's device Track objects, sorted by
 * start time, and derives group-level values from them: start and end positions and addresses,
 * times, distance, odometer readings, speed and altitude figures, and the trip purpose. Start
 * values come from the first track, or the first one with start coordinates, and end values come
 * from the last track or the last one with end coordinates. Custom addresses and odometer or
 * distance adjustments in TrackGroupInfo take precedence over what the tracks measured. Attribute
 * and purpose properties read TrackGroupInfo.AttributeValueIds, whose getter throws
 * InvalidOperationException until the ids have been assigned, and look up the trip-purpose
 * attribute through BriverenRepositoryService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Briveren.Cyradex;
using Briveren.Data.Tracking;

using Briveren.Data.General;

using Briveren.Web;
using Briveren.CloudPlatform;
using Briveren.Client.Localization;
using Briveren.Client.Services.Services;

namespace Briveren.Client.Data.Model
{
    /// <summary>
    /// Groups together the full cloud 'track group' key details with multiple device tracks
    /// </summary>
    public class TrackGroup
    {
        /// <summary>
        /// Sorted by StartedOnSutc only at construction; AddTrack appends without re-sorting, so
        /// FirstTrack and LastTrack depend on later tracks being added in start order.
        /// </summary>
        private List<Track> tracks { get; set; }

        /// <summary>
        /// Guards the tracks list. C# lock is re-entrant on the same thread, so locked getters such
        /// as FinishedOnSutc can call other locked getters without deadlocking.
        /// </summary>
        object tracksLock = new object();

        /// <summary>
        /// Constructor takes a non-empty list of contiguous Tracks plus client track group details
        /// </summary>
        public TrackGroup(List<Track> tracks, TrackGroupInfo trackGroupInfo)
        {
            lock (tracksLock)
            {
                // OrderBy is a stable sort, so tracks with equal start times keep their input
                // order. ToList builds a new list, so later AddTrack calls do not change the
                // caller's list.
                this.tracks = tracks.OrderBy(a => a.StartedOnSutc).ToList();
                TrackGroupInfo = trackGroupInfo;
            }
        }

        /// <summary>
        /// Published backing list of the tracks
        /// </summary>
        public IEnumerable<Track> Tracks
        {
            get
            {
                lock (tracksLock)
                {
                    if (tracks == null)
                        return null;
                    return tracks.AsEnumerable();
                }
            }
        }

        public void AddTrack(Track track)
        {
            lock (tracksLock)
            {
                // The track goes at the end whatever its start time.
                tracks.Add(track);
            }
        }

        /// <summary>
        /// Returns the count of the tracks on this track group.
        /// </summary>
        public int TrackCount
        {
            get
            {
                if (tracks == null)
                    return 0;
                return tracks.Count;
            }
        }

        public TrackGroupInfo TrackGroupInfo { get; private set; }

        public Guid TrackGroupId { get { return TrackGroupInfo.TrackGroupId; } }

        /// <summary>
        /// Needs at least one track, because FirstTrack is null for an empty list.
        /// </summary>
        public TrackOrigin TrackOrigin { get { return FirstTrack.TrackOrigin; } }

        /// <summary>
        /// Deferred query: each enumeration reads the list as it is at that moment.
        /// </summary>
        public IEnumerable<int> SameGroupTrackIds { get { return tracks.Select(a => a.TrackId); } }

        /// <summary>
        /// All attribute value ids assigned to TrackGroup (each AttributeValueId belongs to exactly one Attribute)
        /// </summary>
        public IEnumerable<int> AttributeValueIds
        {
            get
            {
                // With no tracks this returns an empty set even if the info record holds ids.
                // Otherwise the info getter throws InvalidOperationException if the ids were never
                // assigned.
                if (tracks == null || tracks.Count<1)
                    return new int[0];

                return TrackGroupInfo.AttributeValueIds == null ? new int[0] : TrackGroupInfo.AttributeValueIds.AsEnumerable();
            }
        }

        /// <summary>
        /// Tag value ids (=AttributeValueIds without PurposeId)
        /// </summary>
        public IEnumerable<int> TagValueIds
        {
            get
            {
                // Example: ids {5, 12, 30} with purpose value 12 give {5, 30}. List.Remove drops
                // only the first occurrence of the purpose id.
                if (AttributeValueIds != null && AttributeValueIds.Any())
                {
                    List<int> tagValues = new List<int>();
                    tagValues.AddRange(AttributeValueIds);
                    if (Purpose != null)
                    {
                        tagValues.Remove(Purpose.AttributeValueId);
                    }
                    return tagValues;
                }
                else
                {
                    return new int[0];
                }
            }
        }

        /// <summary>
        /// Null for an empty list; it is the earliest-starting track only while the sort order
        /// holds.
        /// </summary>
        public Track FirstTrack { get { return tracks.FirstOrDefault(); } }

        public Track FirstTrackWithValidPosition
        {
            get
            {
                lock (tracksLock)
                {
                    // The first track, in list order, that has both start coordinates.
                    return tracks.Where(a => (a.XFrom.HasValue && a.YFrom.HasValue)).FirstOrDefault();
                }
                    
            }
        }

        public Track LastTrack
        {
            get
            {
                lock (tracksLock)
                {
                    return tracks.LastOrDefault();
                }
            }
        }

        public Track LastTrackWithValidPosition
        {
            get
            {
                lock (tracksLock)
                {
                    // Takes an array snapshot, then returns the last track that has both end
                    // coordinates.
                    return tracks.ToArray().Where(a => (a.XTo.HasValue && a.YTo.HasValue)).LastOrDefault();
                }
            }
        }

        public int? AssetId
        {
            get
            {
                if (FirstTrack == null)
                    return null;

                return FirstTrack.AssetId;
            }
        }

        public bool IsClosed
        {
            get
            {
                lock (tracksLock)
                {
                    // True when no track is open, so an empty group also counts as closed.
                    return tracks.ToArray().Where(a => !a.IsClosed).Count() > 0 ? false : true;
                }
            }
        }
        public string Name
        {
            get { return TrackGroupInfo.Name; }
        }
        public string NameAndPurpose
        {
            get
            {
                if (Purpose != null)
                {
                    // Example: purpose "Business" and name "Trip 1" give "Business - Trip 1".
                    return String.Format("{0} - {1}", Purpose.Name, Name);
                }
                else
                {
                    return Name;
                }
            }
        }

        public byte PermissionId
        {
            get { return TrackGroupInfo.PermissionId; }
        }

        public Permission Permission
        {
            get { return (Permission)TrackGroupInfo.PermissionId; }
        }
        public bool IsInTrash
        {
            get { return TrackGroupInfo.IsInTrash; }
        }

        public int? XFrom
        {
            get
            {
                // Prefers the first track with both start coordinates. It falls back to
                // FirstTrack, which then lacks at least one coordinate, so the result can be null
                // or an X without a Y.
                if (FirstTrackWithValidPosition != null)
                {
                    return FirstTrackWithValidPosition.XFrom;
                }
                else if (FirstTrack != null)
                {
                    return FirstTrack.XFrom;
                }
                else
                {
                    return null;
                }
            }
        }

        public int? YFrom
        {
            get
            {
                if (FirstTrackWithValidPosition != null)
                {
                    return FirstTrackWithValidPosition.YFrom;
                }
                else if (FirstTrack != null)
                {
                    return FirstTrack.YFrom;
                }
                else
                {
                    return null;
                }
            }
        }

        public string AddressFrom
        {
            get
            {
                // Precedence: a non-empty custom address, then the geocoded address of the first
                // positioned track unless it is blank or "-", then an empty string.
                if (!String.IsNullOrEmpty(TrackGroupInfo.CustomAddressFrom))
                {
                    return TrackGroupInfo.CustomAddressFrom;
                }
                else if (FirstTrackWithValidPosition != null && !String.IsNullOrWhiteSpace(FirstTrackWithValidPosition.LongAddressFrom) && FirstTrackWithValidPosition.LongAddressFrom != "-")
                {
                    return FirstTrackWithValidPosition.LongAddressFrom;
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        public string AddressFromCommentIfNull
        {
            get
            {
                if (!String.IsNullOrEmpty(AddressFrom))
                {
                    return AddressFrom;
                }
                else if (XFrom.HasValue && YFrom.HasValue)
                {
                    // Reached only when no address is known but both start coordinates exist. This
                    // prefixes the localized GPS label to the coordinate text.
                    return i18n.Services_Gps + " " + XFrom.Value.GetLatLonString(YFrom.Value);
                }
                else
                {
                    return i18n.Services_NoGpsReceived;
                }
            }
        }

        public string CustomAddressFrom
        {
            get
            {
                return TrackGroupInfo.CustomAddressFrom;
            }
        }

        public string CustomAddressTo
        {
            get
            {
                return TrackGroupInfo.CustomAddressTo;
            }
        }

        /// <summary>
        /// Set by callers; nothing in this class fills it from TrackGroupInfo or the tracks.
        /// </summary>
        public int? placeFromId = null;
        public int? PlaceFromId
        {
            get
            {
                return placeFromId;
            }
            set
            {
                placeFromId = value;
            }
        }

        public string PlaceFromString
        {
            get
            {
                if(PlaceFromId.HasValue)
                {
                    // Looks up the place through the repository on every read; nothing is cached.
                    return BriverenRepositoryService.GetPlace(PlaceFromId.Value).Name;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public int? XTo
        {
            get
            {
                // Unlike XFrom, there is no fallback to LastTrack, so the value is null unless
                // some track has both end coordinates.
                if (LastTrackWithValidPosition != null)
                {
                    return LastTrackWithValidPosition.XTo;
                }
                else
                {
                    return null;
                }
            }
        }

        public int? YTo
        {
            get
            {
                if (LastTrackWithValidPosition != null)
                {
                    return LastTrackWithValidPosition.YTo;
                }
                else
                {
                    return null;
                }
            }
        }

        public string AddressTo
        {
            get
            {
                if (!String.IsNullOrEmpty(TrackGroupInfo.CustomAddressTo))
                {
                    return TrackGroupInfo.CustomAddressTo;
                }
                else if (LastTrackWithValidPosition != null && !String.IsNullOrWhiteSpace(LastTrackWithValidPosition.LongAddressTo) && LastTrackWithValidPosition.LongAddressTo != "-")
                {
                    return LastTrackWithValidPosition.LongAddressTo;
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        public string AddressToCommentIfNull
        {
            get
            {
                if (!String.IsNullOrEmpty(AddressTo))
                {
                    return AddressTo;
                }
                else if (XTo.HasValue && YTo.HasValue)
                {
                    return i18n.Services_Gps + " " + XTo.Value.GetLatLonString(YTo.Value);
                }
                else
                {
                    return i18n.Services_NoGpsReceived;
                }
            }
        }
        
        public int? placeToId = null;
        public int? PlaceToId
        {
            get
            {
                return placeToId;
            }
            set
            {
                placeToId = value;
            }
        }

        public string PlaceToString
        {
            get
            {
                if (PlaceToId.HasValue)
                {
                    return BriverenRepositoryService.GetPlace(PlaceToId.Value).Name;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public int? StartedOnSutc
        {
            get
            {
                if (StartedOnUtc == null)
                    return null;

                if (FirstTrack == null)
                    return Time.Now;

                // Because the list is sorted at construction, this is the earliest start among the
                // tracks, in Cyradex seconds.
                return FirstTrack.StartedOnSutc;
            }
        }

        /// <summary>
        /// True if the track group was distance adjusted 
        /// </summary>
        public bool IsDistanceAdjusted
        {
            get
            {
                // Uses the same branch test as Distance. For a closed group with a non-zero asset,
                // either odometer adjustment counts as an adjustment. In every other case, only
                // TrackGroupInfo.DistanceAdjustment counts.
                if (IsClosed && AssetId.HasValue && AssetId != 0)
                {
                    if(OdometerEndAdjustment.HasValue || OdometerStartAdjustment.HasValue)
                        return true;
                    else
                        return false;
                }
                else
                {
                    if(TrackGroupInfo.DistanceAdjustment != null)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        public int? Distance
        {
            get
            {
                // AssetId has a value only when there is a first track, so this branch never reads
                // odometers from an empty list, even though an empty group reports IsClosed as
                // true.
                if (IsClosed && AssetId.HasValue && AssetId != 0)
                {
                    // Uses the adjusted odometer readings where present. Example: start 10000 and
                    // end 10250 give 250; the long difference is cast to int.
                    return (int)(OdometerEnd - OdometerStart);
                }
                else if (TrackGroupInfo != null && TrackGroupInfo.DistanceAdjustment != null)
                {
                    return TrackGroupInfo.DistanceAdjustment.Value;
                }
                else
                {
                    lock (tracksLock)
                    {
                        try
                        {

                            if (tracks != null && tracks.Any())
                            {
                                // Without an asset or a distance adjustment, the distance is the
                                // sum of the GPS track lengths. Any exception while summing yields
                                // null, the same result as having no tracks.
                                return tracks.ToArray().Sum(a => a.TrackLength);
                            }

                            return null;
                        }
                        catch
                        {
                            return null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Distance measured by GPS
        /// </summary>
        public int? DistanceMeasured
        {
            get
            {
                lock (tracksLock)
                {
                    if (FirstTrack == null)
                        return null;

                    // Always the GPS sum, ignoring the odometer and distance adjustments that
                    // Distance applies; null only when there are no tracks.
                    return tracks.ToArray().Sum(a => a.TrackLength);
                }
            }
        }

        /// <summary>
        /// Total duration in seconds
        /// </summary>
        public int? DurationInSeconds
        {
            get
            {
                DateTime lastUtc = DateTime.UtcNow;
                // An open group, or one whose end equals CyradexBeginningOfTime, is measured up to
                // the current time.
                if (FinishedOnUtc != null && FinishedOnUtc != Time.CyradexBeginningOfTime)
                {
                    lastUtc = FinishedOnUtc.Value;
                }

                // StartedOnUtc falls back to the current time when there are no tracks, so an
                // empty group measures close to zero.
                TimeSpan duration = lastUtc - this.StartedOnUtc;

                // Rounds down to whole seconds. Example: 10:00:00 to 10:05:30.7 is 330.7 seconds,
                // returned as 330.
                return (int)Math.Floor(duration.TotalSeconds);
            }
        }

        public ushort? MaxSpeed
        {
            get
            {
                lock (tracksLock)
                {
                    // MaxSpeed and the speed and altitude properties below all call extension
                    // methods over the whole track list while holding the lock.
                    return tracks.MaxSpeed();
                }
            }
        }

        public ushort? MinSpeed
        {
            get
            {
                lock (tracksLock)
                {
                    return tracks.MinSpeed();
                }
            }
        }

        public ushort? AverageSpeed
        {
            get
            {
                lock (tracksLock)
                {
                    return tracks.AverageSpeed();
                }
            }
        }

        public short? MaxAlt
        {
            get
            {
                lock (tracksLock)
                {
                    return tracks.MaxAlt();
                }
            }
        }

        public short? MinAlt
        {
            get
            {
                lock (tracksLock)
                {
                    return tracks.MinAlt();
                }
            }
        }

        public short? AverageAlt
        {
            get
            {
                lock (tracksLock)
                {
                    return tracks.AverageAlt();
                }
            }
        }

        /// <summary>
        /// Gets the timestamp in UTC that the track started on. Corresponds to the Track.StartedOnSutc of the FirstTrack in the TrackGroup.Tracks
        /// list. Value is represented in UTC.
        /// </summary>
        public DateTime StartedOnUtc
        {
            get
            {
                lock (tracksLock)
                {
                    if (tracks == null || tracks.Count == 0)
                    {
                        // With no tracks this returns the current time rather than null, so the
                        // value cannot show whether the group is empty.
                        return DateTime.UtcNow;
                    }
                    else
                    {
                        // This converts the first track's start from Cyradex seconds to a UTC
                        // DateTime.
                        return TimeExtensionsClient.FromCyradexTime(FirstTrack.StartedOnSutc);
                    }
                }
            }
        }

        /// <summary>
        /// When set, this replaces the last track's finish time in FinishedOnUtc, and through it in
        /// FinishedOnSutc, DurationInSeconds and FinishedOnString.
        /// </summary>
        public DateTime? LastPointRecordedOnUtc { get; set; }

        /// <summary>
        /// Gets the timestamp in UTC that the track finished one. Corresponds to the Track.FinishedOnSutc of the LastTrack in the TrackGroup.Tracks list.
        /// Value is represented in UTC.
        /// </summary>
        public DateTime? FinishedOnUtc
        {
            get
            {
                lock (tracksLock)
                {
                    if (LastPointRecordedOnUtc != null)
                        return LastPointRecordedOnUtc.Value;

                    if (TrackCount == 0)
                        return null;
                    else
                    {
                        // The last track in list order supplies the finish time, converted from
                        // Cyradex seconds.
                        return TimeExtensionsClient.FromCyradexTime(LastTrack.FinishedOnSutc);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the timestamp in Cyradex format (seconds from Cyradex epoch) that the track group finished on.
        /// </summary>
        public int? FinishedOnSutc
        {
            get
            {
                lock (tracksLock)
                {
                    // Converts FinishedOnUtc back to Cyradex seconds, so a set
                    // LastPointRecordedOnUtc also decides this value.
                    if (FinishedOnUtc == null)
                        return null;
                    else
                        return FinishedOnUtc.Value.ToCyradexTime();
                }
            }
        }

        /// <summary>
        /// Returns the date the track was checked for new positions. This is calculated so try not to call this too many times.
        /// </summary>
        public DateTime? LastKnownPositionCheckedOnUtc
        {
            get
            {
                lock (tracksLock)
                {
                    if (tracks == null || tracks.Count == 0)
                    {
                        return null;
                    }
                    else
                    {
                        // A FinishedOnSutc of 0 is treated as not set, and the code falls back to
                        // the last track that has end coordinates.
                        if (LastTrack.FinishedOnSutc != 0)
                        {
                            // If the last track finished on value is set
                            return TimeExtensionsClient.FromCyradexTime(LastTrack.FinishedOnSutc);
                        }
                        else if (LastTrackWithValidPosition != null)
                        {
                            // If the last track finished on value is not set then use the finished on value of the last track with a valid position (updated during a dead spot in track recording).
                            return TimeExtensionsClient.FromCyradexTime(LastTrackWithValidPosition.FinishedOnSutc);
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
        }

        public string LastKnownPositionCheckedOnString
        {
            get
            {
                if (LastKnownPositionCheckedOnUtc == null)
                {
                    return string.Empty;
                }
                else
                {
                    // Print a DateTime in local time in the current format
                    DateTime lastChecked = (DateTime)LastKnownPositionCheckedOnUtc;
                    // DateTime.ToLocalTime treats a value of Unspecified kind as UTC. ToString
                    // then uses the current culture's default format.
                    lastChecked = lastChecked.ToLocalTime();
                    return lastChecked.ToString();
                }
            }
        }

        public string StartedOnString
        {
            get
            {
                DateTime? started = StartedOnUtc;
                if (started == null)
                {
                    return string.Empty;
                }
                else
                {
                    // Print a DateTime in local time in the current format
                    DateTime date = (DateTime)StartedOnUtc;
                    date = date.ToLocalTime();
                    return date.ToString();
                }
            }
        }

        public string FinishedOnString
        {
            get
            {
                if (FinishedOnUtc == null)
                {
                    return string.Empty;
                }
                else
                {
                    // Print a DateTime in local time in the current format
                    DateTime date = (DateTime)FinishedOnUtc;
                    date = date.ToLocalTime();
                    return date.ToString();
                }
            }
        }

        public long OdometerStart
        {
            get
            {
                // An adjustment overrides the measured reading. Example: measured 12000 with
                // adjustment 11950 gives 11950.
                if(OdometerStartAdjustment.HasValue)
                {
                    return OdometerStartAdjustment.Value;
                }
                else
                {
                    return OdometerStartMeasured;
                }
            }
        }

        public long OdometerEnd
        {
            get
            {
                if (OdometerEndAdjustment.HasValue)
                {
                    return OdometerEndAdjustment.Value;
                }
                else
                {
                    return OdometerEndMeasured;
                }
            }
        }

        public long OdometerStartMeasured
        {
            get
            {
                // Throws when there are no tracks, because FirstTrack is null. Distance reaches
                // this only when AssetId has a value, which requires a first track.
                return FirstTrack.OdometerStart;
            }
        }

        public long OdometerEndMeasured
        {
            get
            {
                return LastTrack.OdometerEnd;
            }
        }

        public long? OdometerStartAdjustment
        {
            get { return TrackGroupInfo.OdometerStartAdjustment; }
        }

        public long? OdometerEndAdjustment
        {
            get { return TrackGroupInfo.OdometerEndAdjustment; }
        }

        public bool HasFromGpsPosition
        {
            get
            {
                // Because XFrom falls back to a track lacking a coordinate, this is true only when
                // some track has both start coordinates.
                return XFrom.HasValue && YFrom.HasValue;
            }
        }

        public bool HasToGpsPosition
        {
            get
            {
                return XTo.HasValue && YTo.HasValue;
            }
        }

        public string GpsFromString
        {
            get
            {
                if (HasFromGpsPosition)
                {
                    return XFrom.Value.GetLatLonString(YFrom.Value);
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        public string GpsToString
        {
            get
            {
                if (HasToGpsPosition)
                {
                    return XTo.Value.GetLatLonString(YTo.Value);
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        public void ReplaceTrackById(Track track)
        {
            lock (tracksLock)
            {
                // Every track with a matching TrackId is replaced, including duplicates. With no
                // match nothing changes and the track is not added. The list is not re-sorted, so
                // a replacement with a different start time can break the order.
                if (TrackCount > 0 && track != null)
                {
                    for (int i = 0; i < tracks.Count; i++)
                    {
                        if (tracks[i].TrackId == track.TrackId)
                        {
                            tracks[i] = track;
                        }
                    }
                }
            }
        }

        #region Attributes

        /// <summary>
        /// SQLite-net's Ignore attribute keeps this property out of the table mapping.
        /// </summary>
        [Ignore]
        public AttributeValue Purpose
        {
            get
            {
                // Returns the first value of the repository's trip-purpose attribute whose id
                // appears in the group's ids. It is null when there are no ids or no such
                // attribute.
                if (AttributeValueIds == null || AttributeValueIds.Count() == 0)
                    return null;

                Attribute tripPurpose = BriverenRepositoryService.GetTripPurposeAttribute();
                if (tripPurpose != null)
                {
                    AttributeValue purpose = tripPurpose.AttributeValues.Where(av => AttributeValueIds.Contains(av.AttributeValueId)).FirstOrDefault();
                    return purpose;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // The setter needs ids that have been assigned, and only accepts null or a value
                // whose attribute is of type TripPurpose.
                if (!TrackGroupInfo.AttributeValueIdsRetrieved)
                    throw new InvalidOperationException("AttributeValueIds have not been retreived yet.");

                if (value != null && value.Attribute.AttributeType != AttributeType.TripPurpose)
                    throw new InvalidOperationException("AttributeValueIds have not been retreived yet.");

                // Works on a copy of the ids, then assigns a new array through the TrackGroupInfo
                // setter, which also marks the ids as retrieved.
                List<int> cloneOfAttributeValueIds = new List<int>(TrackGroupInfo.AttributeValueIds);

                // Read before the change so the old purpose id can be removed. Example: ids {5,
                // 12, 30}, old purpose 12 and new purpose 14 give {5, 30, 14}; setting null gives
                // {5, 30}.
                var currentPurpose = Purpose;
                if (currentPurpose != null)
                {
                    cloneOfAttributeValueIds.Remove(currentPurpose.AttributeValueId);
                }

                if (value != null)
                {
                    cloneOfAttributeValueIds.Add(value.AttributeValueId);
                }

                TrackGroupInfo.AttributeValueIds = cloneOfAttributeValueIds.ToArray();
            }
        }

        [Ignore]
        public int? PurposeId
        {
            get
            {
                if (Purpose != null)
                {
                    return Purpose.AttributeValueId;
                }
                else
                {
                    return null;
                }
            }
        }

        [Ignore]
        public string PurposeString
        {
            get
            {
                if (Purpose != null)
                {
                    return Purpose.Name;
                }
                else
                {
                    return "None";
                }
            }
        }

        #endregion Attributes


    }
}
