using System;
using SQLite;
using Briveren.Data.Tracking;
using Briveren.CloudPlatform;
using Briveren.Data.General;
namespace Briveren.Client.Data.Model
{
    /// <summary>
    /// Some cloud track group details required to be cached
    /// </summary>
    public class TrackGroupInfo
    {
        private object attributeLock = new object();

        #region Cloud base fields

        /// <summary>
        /// Track group id (primary key)
        /// </summary>
        [PrimaryKey]
        public Guid TrackGroupId { get; set; }

        public long InstallationId { get; set; }

        public string Name { get; set; }

        public int NameUpdatedOnSutc { get; set; }

        public bool IsInTrash { get; set; }

        public int IsInTrashUpdatedOnSutc { get; set; }

        public byte PermissionId { get; set; }

        /// <summary>
        /// This casts the stored byte to and from Permission. SQLite ignores this property and
        /// stores PermissionId.
        /// </summary>
        [Ignore]
        public Permission Permission { get { return (Permission)PermissionId; } set { PermissionId = (byte)value; } }

        public int PermissionUpdatedOnSutc { get; set; }

        public string CustomAddressFrom { get; set; }
        public Int32? CustomAddressFromUpdatedOnSutc { get; set; }

        public string CustomAddressTo { get; set; }
        public Int32? CustomAddressToUpdatedOnSutc { get; set; }

        public int? OdometerStartAdjustmentUpdatedOnSutc { get; set; }
        public long? OdometerStartAdjustment { get; set; }

        public int? OdometerEndAdjustmentUpdatedOnSutc { get; set; }
        public long? OdometerEndAdjustment { get; set; }

        public int AttributesUpdatedOnSutc { get; set; }

        #endregion

        #region Attribute values

        private bool attributeValueIdsRetrieved = false;

        /// <summary>
        /// Returns if the attribute value id's have been refreshed from the Web Data Service
        /// </summary>
        [Ignore]
        public bool AttributeValueIdsRetrieved { get { return attributeValueIdsRetrieved; } }

        /// <summary>
        /// Internal hidden property to persist ids into sqlite
        /// </summary>
        [Ignore]
        private int[] attributeValueIds { get; set; }

        /// <summary>
        /// Publicly exposed ids, will raise invalid operation exception first time it is called (the only time you want to call it is from within the sync process which is dependent on the AttributesUpdatedOnSutc value).
        /// </summary>
        [Ignore]
        public int[] AttributeValueIds
        {
            get
            {
                lock (attributeLock)
                {
                    // Reading the ids before any assignment throws. Only assigning ids, including
                    // null, marks them as retrieved.
                    if (!attributeValueIdsRetrieved)
                        throw new InvalidOperationException("AttributeValueIds have not been retreived yet.");

                    return attributeValueIds;
                }
            }
            set
            {
                lock (attributeLock)
                {
                    // The flag and the value are set under the same lock, so a reader never sees
                    // the flag without the ids.
                    attributeValueIdsRetrieved = true;
                    attributeValueIds = value;
                }
            }
        }

        #endregion Attribute values

        #region Origin

        public int TrackOriginId { get; set; }

        [Ignore]
        public TrackOrigin TrackOrigin { get { return (TrackOrigin)(byte)TrackOriginId; } set { TrackOriginId = (int)value; } }

        public int PlatformId { get; set; }

        [Ignore]
        public PlatformInfo Platform { get { return (PlatformInfo)(byte)PlatformId; } set { PlatformId = (int)value; } }

        #endregion

        #region Sharing (extra cloud fields, not supported by the Sybase cache db)

        /// <summary>
        /// Use the ShareToken to access the TrackGroup via the GetSharedTracks method on the Management web service.
        /// The ShareToken is ignored if null (no share has been started or it has been stopped or removed).
        /// On stop the share token goes on to the new child track group.
        /// It has a different lifetime to TackGroupKey (the TrackGroupKey was used to get the ShareToken)
        /// </summary>
        public Guid? ShareToken { get; set; }

        /// <summary>
        /// These fields record who last started or stopped a share and when, as Cyradex-second
        /// timestamps.
        /// </summary>
        public int? LastShareOnSutc { get; set; }

        public Guid? LastShareByAccountId { get; set; }

        public int? LastUnshareOnSutc { get; set; }

        public Guid? LastUnshareByAccountId { get; set; }

        #endregion Sharing

        /// <summary>
        /// When set, this replaces the summed GPS distance for groups that are not odometer based.
        /// </summary>
        public int? DistanceAdjustment { get; set; }

        public int? DistanceAdjustmentUpdatedOnSutc { get; set; }

        public int NonGpsTrackGroupStartPositionUpdatedOnSutc { get; set; }

        public int NonGpsTrackGroupEndPositionUpdatedOnSutc { get; set; }

        public int NonGpsTrackGroupStartGeocodingUpdatedOnSutc { get; set; }

        public int NonGpsTrackGroupEndGeocodingUpdatedOnSutc { get; set; }

        public byte StartReasonId { get; set; }
        public byte StopReasonId { get; set; }

        [Ignore]
        public StartStopReason StartReason { get { return (StartStopReason)StartReasonId; } set { StartReasonId = (byte)value; } }
        [Ignore]
        public StartStopReason StopReason { get { return (StartStopReason)StopReasonId; } set { StopReasonId = (byte)value; } }

        public string StartReasonInfo { get; set; }
        public string StopReasonInfo { get; set; }
    }
}
