/*
 * Carries one track group's synchronized state as message type 3000: name, trash and permission
 * flags, custom addresses, odometer and distance adjustments, attribute values, sharing history,
 * track count and start/stop reasons. The second constructor rebuilds an instance from a
 * SerializedStream, and WriteMessageBodyToBinaryWriter emits the same fields in the same order, so
 * the two must always change together. Several editable values sit next to an ...UpdatedOnSutc
 * integer. Nullable fields travel as a one-byte presence flag followed by the value only when the
 * flag is 1. The four start/stop reason fields at the end are read only while the declared body
 * length has bytes left, so a body that stops before them still parses.
 */
using System;
using System.IO;
using Briveren.CloudPlatform;
using Briveren.Data.General;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
    public class MessageRequestResponseTrackGroupInfoSync : MessageRequestResponseBase
    {
        public int ValidToVersion { get; set; }
        public Guid TrackGroupId { get; set; }
        public int AccountClientId { get; set; }
        public long InstallationId { get; set; }
        public PlatformInfo Platform { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Always on the wire right after Name, with no presence flag, unlike the nullable
        /// custom-address and odometer timestamps further down.
        /// </summary>
        public int NameUpdatedOnSutc { get; set; }
        public bool IsInTrash { get; set; }
        public int IsInTrashUpdatedOnSutc { get; set; }
        public Permission Permission { get; set; }
        public int PermissionUpdatedOnSutc { get; set; }
        public string CustomAddressFrom { get; set; }
        /// <summary>
        /// Has its own presence flag, separate from the flag for CustomAddressFrom, so a message
        /// can carry this timestamp without the address or the address without it.
        /// </summary>
        public int? CustomAddressFromUpdatedOnSutc { get; set; }
        public string CustomAddressTo { get; set; }
        public int? CustomAddressToUpdatedOnSutc { get; set; }
        public long? OdometerStartAdjustment { get; set; }
        public int? OdometerStartAdjustmentUpdatedOnSutc { get; set; }
        public long? OdometerEndAdjustment { get; set; }
        public int? OdometerEndAdjustmentUpdatedOnSutc { get; set; }
        /// <summary>
        /// Goes through WriteIntArray and GetIntArray with no presence flag of its own, so those
        /// two helpers alone decide how the array is laid out.
        /// </summary>
        public int[] AttributeValues { get; set; }
        public int AttributesUpdatedOnSutc { get; set; }
        /// <summary>
        /// Travels as an Int32. Platform and Permission are cast to a single byte instead.
        /// </summary>
        public TrackOrigin TrackOrigin { get; set; }
        public Guid? ShareToken { get; set; }
        public int? LastShareOnSutc { get; set; }
        public Guid? LastShareByAccountId { get; set; }
        public int? LastUnshareOnSutc { get; set; }
        public Guid? LastUnshareByAccountId { get; set; }
        /// <summary>
        /// Unsigned 16-bit, so it holds 0 to 65535 and is always present.
        /// </summary>
        public ushort TracksCount { get; set; }

        /// <summary>
        /// Nullable and flagged, while DistanceAdjustedOnSutc after it is a plain int that is
        /// always written.
        /// </summary>
        public int? DistanceAdjustment { get; set; }
        public int DistanceAdjustedOnSutc { get; set; }

        /// <summary>
        /// This field and the three after it are read only if the body still has bytes left. When
        /// they are missing, StartReason and StopReason keep the enum's default value and the info
        /// strings stay null.
        /// </summary>
        public StartStopReason StartReason { get; set; }
        public string StartReasonInfo { get; set; }
        public StartStopReason StopReason { get; set; }
        public string StopReasonInfo { get; set; }

        #region Serialization and deserialization

        /// <summary>
        /// Fixed type code for this message. The other messages in these files return 3001, 3002
        /// and 3004.
        /// </summary>
        public override ushort SerializedType
        {
            get { return 3000; }
        }

        /// <summary>
        /// Used to build an outgoing message by setting properties before it is written.
        /// </summary>
        public MessageRequestResponseTrackGroupInfoSync()
        {
        }

        /// <summary>
        /// Reads in exactly the order WriteMessageBodyToBinaryWriter writes, except for Time, which
        /// is read first here but is not written by that method. messageBodyLength is counted from
        /// the stream position on entry and is only used to bound the trailing optional fields.
        /// </summary>
        public MessageRequestResponseTrackGroupInfoSync(SerializedStream stream, int messageBodyLength)
        {
            // Captured before Time is read, so the guards near the end measure the body from this
            // point: the end of the body is optionalFormatStartsAt + messageBodyLength.
            int optionalFormatStartsAt = stream.GetCurrentPosition();

            Time = stream.GetInt32();
            RequestId = stream.GetGuid();
            ValidToVersion = stream.GetInt32();
            TrackGroupId = stream.GetGuid();
            AccountClientId = stream.GetInt32();
            InstallationId = stream.GetInt64();
            // Enum read from a single byte. The writer casts Platform to byte, so only values 0 to
            // 255 round-trip.
            Platform = (PlatformInfo)stream.GetByte();
            Name = stream.GetUtf8String();
            NameUpdatedOnSutc = stream.GetInt32();
            IsInTrash = stream.GetBool();
            IsInTrashUpdatedOnSutc = stream.GetInt32();
            Permission = (Permission)stream.GetByte();
            PermissionUpdatedOnSutc = stream.GetInt32();
            // Presence flag: only a byte equal to 1 means a string follows. Any other byte leaves
            // the property null and reads nothing more. The writer only emits 0 or 1.
            if (stream.GetByte() == 1)
            {
                CustomAddressFrom = stream.GetUtf8String();
            }
            else
            {
                CustomAddressFrom = null;
            }
            // The timestamp has its own flag, so its presence does not depend on whether
            // CustomAddressFrom was present.
            if (stream.GetByte() == 1)
            {
                CustomAddressFromUpdatedOnSutc = stream.GetInt32();
            }
            else
            {
                CustomAddressFromUpdatedOnSutc = null;
            }
            if (stream.GetByte() == 1)
            {
                CustomAddressTo = stream.GetUtf8String();
            }
            else
            {
                CustomAddressTo = null;
            }
            if (stream.GetByte() == 1)
            {
                CustomAddressToUpdatedOnSutc = stream.GetInt32();
            }
            else
            {
                CustomAddressToUpdatedOnSutc = null;
            }
            // Odometer adjustments are Int64 values behind a flag. Their timestamps are separate
            // flagged Int32 values.
            if (stream.GetByte() == 1)
            {
                OdometerStartAdjustment = stream.GetInt64();
            }
            else
            {
                OdometerStartAdjustment = null;
            }
            if (stream.GetByte() == 1)
            {
                OdometerStartAdjustmentUpdatedOnSutc = stream.GetInt32();
            }
            else
            {
                OdometerStartAdjustmentUpdatedOnSutc = null;
            }
            if (stream.GetByte() == 1)
            {
                OdometerEndAdjustment = stream.GetInt64();
            }
            else
            {
                OdometerEndAdjustment = null;
            }
            if (stream.GetByte() == 1)
            {
                OdometerEndAdjustmentUpdatedOnSutc = stream.GetInt32();
            }
            else
            {
                OdometerEndAdjustmentUpdatedOnSutc = null;
            }
            AttributeValues = stream.GetIntArray();
            AttributesUpdatedOnSutc = stream.GetInt32();
            // Read as Int32 to match the writer's (int) cast of TrackOrigin.
            TrackOrigin = (TrackOrigin)stream.GetInt32();
            // Share and unshare data are five independently flagged values, so any mix of them can
            // be present.
            if (stream.GetByte() == 1)
            {
                ShareToken = stream.GetGuid();
            }
            else
            {
                ShareToken = null;
            }
            if (stream.GetByte() == 1)
            {
                LastShareOnSutc = stream.GetInt32();
            }
            else
            {
                LastShareOnSutc = null;
            }
            if (stream.GetByte() == 1)
            {
                LastShareByAccountId = stream.GetGuid();
            }
            else
            {
                LastShareByAccountId = null;
            }
            if (stream.GetByte() == 1)
            {
                LastUnshareOnSutc = stream.GetInt32();
            }
            else
            {
                LastUnshareOnSutc = null;
            }
            if (stream.GetByte() == 1)
            {
                LastUnshareByAccountId = stream.GetGuid();
            }
            else
            {
                LastUnshareByAccountId = null;
            }
            TracksCount = stream.GetUInt16();

            // Only DistanceAdjustment is flagged. DistanceAdjustedOnSutc is read unconditionally
            // right after it.
            if (stream.GetByte() == 1)
            {
                DistanceAdjustment = stream.GetInt32();
            }
            else
            {
                DistanceAdjustment = null;
            }
            DistanceAdjustedOnSutc = stream.GetInt32();

            // Each guard only checks that at least one byte remains before the end of the body.
            // For example, with a start of 100 and a length of 60, a read happens only while the
            // position is below 160. A body that ends exactly here skips all four trailing fields.
            if (optionalFormatStartsAt + messageBodyLength > stream.GetCurrentPosition())
                StartReason = (StartStopReason)stream.GetByte();
            // Checked again after StartReason, so a body that ends just after StartReason stops
            // cleanly. If this guard fails, StartReasonInfo keeps its initial null.
            if (optionalFormatStartsAt + messageBodyLength > stream.GetCurrentPosition())
            {
                if (stream.GetByte() == 1)
                {
                    StartReasonInfo = stream.GetUtf8String();
                }
                else
                {
                    StartReasonInfo = null;
                }
            }
            // Same pattern for the stop fields. Each field is read only if the body did not end
            // before it.
            if (optionalFormatStartsAt + messageBodyLength > stream.GetCurrentPosition())
                StopReason = (StartStopReason)stream.GetByte();
            if (optionalFormatStartsAt + messageBodyLength > stream.GetCurrentPosition())
            {
                if (stream.GetByte() == 1)
                {
                    StopReasonInfo = stream.GetUtf8String();
                }
                else
                {
                    StopReasonInfo = null;
                }
            }
        }

        /// <summary>
        /// Writes the body from RequestId onward. Each helper adds its byte count to bytesWritten
        /// through the ref parameter, and the total is returned. The order must match the
        /// deserializing constructor field for field.
        /// </summary>
        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bytesWritten = 0;

            WriteGuid(b, RequestId, ref bytesWritten);
            WriteInt32(b, ValidToVersion, ref bytesWritten);
            WriteGuid(b, TrackGroupId, ref bytesWritten);
            WriteInt32(b, AccountClientId, ref bytesWritten);
            WriteInt64(b, InstallationId, ref bytesWritten);
            // Platform and Permission are cast to one byte each, matching the single GetByte the
            // constructor uses for each of them.
            WriteByte(b, (byte)Platform, ref bytesWritten);
            WriteUtf8String(b, Name, ref bytesWritten);
            WriteInt32(b, NameUpdatedOnSutc, ref bytesWritten);
            WriteBool(b, IsInTrash, ref bytesWritten);
            WriteInt32(b, IsInTrashUpdatedOnSutc, ref bytesWritten);
            WriteByte(b, (byte)Permission, ref bytesWritten);
            WriteInt32(b, PermissionUpdatedOnSutc, ref bytesWritten);
            // Reference-type fields decide their flag with a null check, and nullable value types
            // below use HasValue. A missing value writes only the 0 flag byte.
            if (CustomAddressFrom != null)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteUtf8String(b, CustomAddressFrom, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (CustomAddressFromUpdatedOnSutc.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt32(b, CustomAddressFromUpdatedOnSutc.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (CustomAddressTo != null)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteUtf8String(b, CustomAddressTo, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (CustomAddressToUpdatedOnSutc.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt32(b, CustomAddressToUpdatedOnSutc.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (OdometerStartAdjustment.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt64(b, OdometerStartAdjustment.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (OdometerStartAdjustmentUpdatedOnSutc.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt32(b, OdometerStartAdjustmentUpdatedOnSutc.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (OdometerEndAdjustment.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt64(b, OdometerEndAdjustment.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (OdometerEndAdjustmentUpdatedOnSutc.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt32(b, OdometerEndAdjustmentUpdatedOnSutc.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            WriteIntArray(b, AttributeValues, ref bytesWritten);
            WriteInt32(b, AttributesUpdatedOnSutc, ref bytesWritten);
            // Cast to int so TrackOrigin takes the same Int32 slot the constructor reads.
            WriteInt32(b, (int)TrackOrigin, ref bytesWritten);
            if (ShareToken.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteGuid(b, ShareToken.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (LastShareOnSutc.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt32(b, LastShareOnSutc.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (LastShareByAccountId.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteGuid(b, LastShareByAccountId.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (LastUnshareOnSutc.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt32(b, LastUnshareOnSutc.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (LastUnshareByAccountId.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteGuid(b, LastUnshareByAccountId.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            // Written unconditionally between the share fields and the distance adjustment,
            // matching the read order.
            WriteUInt16(b, TracksCount, ref bytesWritten);

            if (DistanceAdjustment.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt32(b, DistanceAdjustment.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            WriteInt32(b, DistanceAdjustedOnSutc, ref bytesWritten);

            // The start/stop reason fields are always written, so this method's output always
            // includes the trailing section that the constructor tolerates being absent.
            WriteByte(b, (byte)StartReason, ref bytesWritten);
            if (StartReasonInfo != null)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteUtf8String(b, StartReasonInfo, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            WriteByte(b, (byte)StopReason, ref bytesWritten);
            if (StopReasonInfo != null)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteUtf8String(b, StopReasonInfo, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            // The total covers only what this method wrote, from RequestId to the last flag or
            // string.
            return bytesWritten;
        }
        #endregion
    }
}
