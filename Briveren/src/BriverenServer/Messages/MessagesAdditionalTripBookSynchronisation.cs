/*
 * Encodes and decodes two trip book sync messages: type 611 for a new track group with its full
 * state, and type 612 for a new track with its start point, times and bounding box. Each stream
 * constructor reads a leading Int32 into Time, then the fields in the exact order its
 * WriteMessageBodyToBinaryWriter writes them. Nullable values and optional strings travel behind a
 * flag byte: 1 followed by the value, or 0 alone. The type 611 reader also accepts bodies that end
 * before its last two fields.
 */
using System;
using System.IO;
using Briveren.CloudPlatform;
using Briveren.ServerBase.Messages;
using Briveren.Data.General;

namespace Briveren.BriverenServer.Messages
{
    public class MessageTripBookSyncNewTrackGroupAdded : MessageRegularBase
    {
        public int Version { get; set; }
        public Guid TrackGroupId { get; set; }
        public int AccountClientId { get; set; }
        public Int64 InstallationId { get; set; }
        public PlatformInfo Platform { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Every UpdatedOnSutc Int32 in this message is written directly after the value it is
        /// paired with, such as NameUpdatedOnSutc after Name. The pairs must move together if the
        /// layout changes.
        /// </summary>
        public int NameUpdatedOnSutc { get; set; }
        public bool IsInTrash { get; set; }
        public int IsInTrashUpdatedOnSutc { get; set; }
        public Permission Permission { get; set; }
        public int PermissionUpdatedOnSutc { get; set; }
        public string CustomAddressFrom { get; set; }
        public int? CustomAddressFromUpdatedOnSutc { get; set; }
        public Int64? OdometerStartAdjustment { get; set; }
        public int? OdometerStartAdjustmentUpdatedOnSutc { get; set; }
        public int[] AttributeValues { get; set; }
        public int AttributesUpdatedOnSutc { get; set; }
        public Guid? ShareToken { get; set; }
        public int? LastShareOnSutc { get; set; }
        public Guid? LastShareByAccountId { get; set; }
        public int? LastUnshareOnSutc { get; set; }
        public Guid? LastUnshareByAccountId { get; set; }
        public TrackOrigin TrackOrigin { get; set; }
        public StartStopReason StartReason { get; set; }
        public string StartReasonInfo { get; set; }
        public override ushort SerializedType { get { return 611; } }

        public MessageTripBookSyncNewTrackGroupAdded()
        { }

        public MessageTripBookSyncNewTrackGroupAdded(SerializedStream stream, int messageBodyLength)
        {
            // P holds the stream position before Time is read. At the end of the constructor, P
            // plus messageBodyLength marks where the body stops, which decides whether the
            // trailing fields exist.
            int P = stream.GetCurrentPosition();

            this.Time = stream.GetInt32();
            this.Version = stream.GetInt32();
            this.TrackGroupId = stream.GetGuid();
            this.AccountClientId = stream.GetInt32();
            this.InstallationId = stream.GetInt64();
            // Platform and Permission each travel as a single byte cast to their enum, so only
            // values from 0 to 255 round-trip.
            this.Platform = (PlatformInfo)stream.GetByte();
            this.Name = stream.GetUtf8String();
            this.NameUpdatedOnSutc = stream.GetInt32();
            this.IsInTrash = stream.GetBool();
            this.IsInTrashUpdatedOnSutc = stream.GetInt32();
            this.Permission = (Permission)stream.GetByte();
            this.PermissionUpdatedOnSutc = stream.GetInt32();
            // Each optional field is preceded by a flag byte. Only a flag of exactly 1 makes the
            // reader take the value; any other flag sets the property to null without consuming
            // more bytes, which matches the writer's 0.
            if (stream.GetByte() == 1) this.CustomAddressFrom = stream.GetUtf8String(); else this.CustomAddressFrom = null;
            if (stream.GetByte() == 1) this.CustomAddressFromUpdatedOnSutc = stream.GetInt32(); else this.CustomAddressFromUpdatedOnSutc = null;
            if (stream.GetByte() == 1) this.OdometerStartAdjustment = stream.GetInt64(); else this.OdometerStartAdjustment = null;
            if (stream.GetByte() == 1) this.OdometerStartAdjustmentUpdatedOnSutc = stream.GetInt32(); else this.OdometerStartAdjustmentUpdatedOnSutc = null;
            // AttributeValues has no flag byte of its own; its encoding is left entirely to
            // GetIntArray and WriteIntArray.
            this.AttributeValues = stream.GetIntArray();
            this.AttributesUpdatedOnSutc = stream.GetInt32();
            if (stream.GetByte() == 1) this.ShareToken = stream.GetGuid(); else this.ShareToken = null;
            if (stream.GetByte() == 1) this.LastShareOnSutc = stream.GetInt32(); else this.LastShareOnSutc = null;
            if (stream.GetByte() == 1) this.LastShareByAccountId = stream.GetGuid(); else this.LastShareByAccountId = null;
            if (stream.GetByte() == 1) this.LastUnshareOnSutc = stream.GetInt32(); else this.LastUnshareOnSutc = null;
            if (stream.GetByte() == 1) this.LastUnshareByAccountId = stream.GetGuid(); else this.LastUnshareByAccountId = null;
            // TrackOrigin is sent as a full Int32 but narrowed to a byte before the enum cast, so
            // only its low eight bits survive. For example, a written 258 reads back as 2.
            this.TrackOrigin = (TrackOrigin)(byte)stream.GetInt32();
            // StartReason and StartReasonInfo are read only while bytes remain before P plus
            // messageBodyLength. A body that stops right after TrackOrigin leaves StartReason at
            // its default and StartReasonInfo at null. The length is tested again before
            // StartReasonInfo, so exactly one remaining byte yields StartReason but no
            // StartReasonInfo.
            if (P + messageBodyLength > stream.GetCurrentPosition()) this.StartReason = (StartStopReason)stream.GetByte();
            // The else here belongs to the inner flag test, not to the length test. When no bytes
            // remain, StartReasonInfo is simply left as it was.
            if (P + messageBodyLength > stream.GetCurrentPosition()) if (stream.GetByte() == 1) this.StartReasonInfo = stream.GetUtf8String(); else this.StartReasonInfo = null;
        }

        /// <summary>
        /// Writes every field unconditionally, including the two trailing ones the reader treats as
        /// optional, so a body from this writer always carries StartReason and the StartReasonInfo
        /// flag. j is passed by reference through every Write helper, and its final value is what
        /// the method returns.
        /// </summary>
        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int j = 0;
            WriteInt32(b, Version, ref j);
            WriteGuid(b, TrackGroupId, ref j);
            WriteInt32(b, AccountClientId, ref j);
            WriteInt64(b, InstallationId, ref j);
            WriteByte(b, (byte)Platform, ref j);
            WriteUtf8String(b, Name, ref j);
            WriteInt32(b, NameUpdatedOnSutc, ref j);
            WriteBool(b, IsInTrash, ref j);
            WriteInt32(b, IsInTrashUpdatedOnSutc, ref j);
            WriteByte(b, (byte)Permission, ref j);
            WriteInt32(b, PermissionUpdatedOnSutc, ref j);
            // Strings take their flag from a null check and nullable values from HasValue. An
            // empty string is not null, so it is sent with flag 1 and read back as empty.
            if (CustomAddressFrom != null) { WriteByte(b, 1, ref j); WriteUtf8String(b, CustomAddressFrom, ref j); } else WriteByte(b, 0, ref j);
            if (CustomAddressFromUpdatedOnSutc.HasValue) { WriteByte(b,1, ref j); WriteInt32(b,CustomAddressFromUpdatedOnSutc.Value, ref j); } else WriteByte(b, 0, ref j);
            if (OdometerStartAdjustment.HasValue) { WriteByte(b,1, ref j); WriteInt64(b,OdometerStartAdjustment.Value, ref j); } else WriteByte(b, 0, ref j);
            if (OdometerStartAdjustmentUpdatedOnSutc.HasValue) { WriteByte(b,1, ref j); WriteInt32(b,OdometerStartAdjustmentUpdatedOnSutc.Value, ref j); } else WriteByte(b, 0, ref j);
            WriteIntArray(b, AttributeValues, ref j);
            WriteInt32(b, AttributesUpdatedOnSutc, ref j);
            if (ShareToken.HasValue) { WriteByte(b,1, ref j); WriteGuid(b,ShareToken.Value, ref j); } else WriteByte(b, 0, ref j);
            if (LastShareOnSutc.HasValue) { WriteByte(b,1, ref j); WriteInt32(b,LastShareOnSutc.Value, ref j); } else WriteByte(b, 0, ref j);
            if (LastShareByAccountId.HasValue) { WriteByte(b,1, ref j); WriteGuid(b,LastShareByAccountId.Value, ref j); } else WriteByte(b, 0, ref j);
            if (LastUnshareOnSutc.HasValue) { WriteByte(b,1, ref j); WriteInt32(b,LastUnshareOnSutc.Value, ref j); } else WriteByte(b, 0, ref j);
            if (LastUnshareByAccountId.HasValue) { WriteByte(b,1, ref j); WriteGuid(b,LastUnshareByAccountId.Value, ref j); } else WriteByte(b, 0, ref j);
            // The enum is written as a full Int32, but the reader keeps only its low byte.
            WriteInt32(b, (int)TrackOrigin, ref j);
            WriteByte(b, (byte)StartReason, ref j);
            if (StartReasonInfo != null) { WriteByte(b, 1, ref j); WriteUtf8String(b, StartReasonInfo, ref j); } else WriteByte(b, 0, ref j);
            return j;
        }
    }

    /// <summary>
    /// Type 612 message. Unlike the type 611 reader, its stream constructor has no length checks,
    /// so every field up to BottomBoundary must be present in the body.
    /// </summary>
    public class MessageTripBookSyncNewTrackAdded : MessageRegularBase
    {
        public int Version { get; set; }
        public Int64 ServerTrackId { get; set; }
        public int? ClientTrackId { get; set; }
        public Int64 InstallationId { get; set; }
        public PlatformInfo Platform { get; set; }
        public Guid TrackGroupId { get; set; }
        public TrackOrigin TrackOrigin { get; set; }
        public int? AssetId { get; set; }

        public CutReason EndCutReason { get; set; }
        public int StartedOnSutc { get; set; }
        public int FinishedOnSutc { get; set; }

        /// <summary>
        /// The odometer, both coordinates and the three address strings are each optional and
        /// flagged, so a track can arrive with any of them absent.
        /// </summary>
        public Int64? OdometerStart { get; set; }
        public int? XFrom { get; set; }
        public int? YFrom { get; set; }
        public string LongAddressFrom { get; set; }
        public string ShortAddressFrom { get; set; }
        public string SerializedReverseGeocodingFrom { get; set; }

        /// <summary>
        /// Duration, TrackLength and the four boundaries are required Int32 values written last, in
        /// left, right, top, bottom order.
        /// </summary>
        public int Duration { get; set; }
        public int TrackLength { get; set; }
        public int LeftBoundary { get; set; }
        public int RightBoundary { get; set; }
        public int TopBoundary { get; set; }
        public int BottomBoundary { get; set; }
        public override ushort SerializedType { get { return 612; } }

        public MessageTripBookSyncNewTrackAdded()
        { }

        public MessageTripBookSyncNewTrackAdded(SerializedStream stream, int messageBodyLength)
        {
            int P = stream.GetCurrentPosition();

            this.Time = stream.GetInt32();
            this.Version = stream.GetInt32();
            this.ServerTrackId = stream.GetInt64();
            // ClientTrackId and AssetId are optional values between required fields. Their flag
            // bytes shift every later offset, so reader and writer must agree on them exactly.
            if (stream.GetByte() == 1) this.ClientTrackId = stream.GetInt32(); else this.ClientTrackId = null;
            this.InstallationId = stream.GetInt64();
            this.Platform = (PlatformInfo)stream.GetByte();
            this.TrackGroupId = stream.GetGuid();
            // The same narrowing as in type 611 applies here: the Int32 is cut to its low byte
            // before it becomes a TrackOrigin.
            this.TrackOrigin = (TrackOrigin)(byte)stream.GetInt32();
            if (stream.GetByte() == 1) this.AssetId = stream.GetInt32(); else this.AssetId = null;
            this.EndCutReason = (CutReason)stream.GetByte();
            this.StartedOnSutc = stream.GetInt32();
            this.FinishedOnSutc = stream.GetInt32();
            if (stream.GetByte() == 1) this.OdometerStart = stream.GetInt64(); else this.OdometerStart = null;
            if (stream.GetByte() == 1) this.XFrom = stream.GetInt32(); else this.XFrom = null;
            if (stream.GetByte() == 1) this.YFrom = stream.GetInt32(); else this.YFrom = null;
            if (stream.GetByte() == 1) this.LongAddressFrom = stream.GetUtf8String(); else this.LongAddressFrom = null;
            if (stream.GetByte() == 1) this.ShortAddressFrom = stream.GetUtf8String(); else this.ShortAddressFrom = null;
            if (stream.GetByte() == 1) this.SerializedReverseGeocodingFrom = stream.GetUtf8String(); else this.SerializedReverseGeocodingFrom = null;

            this.Duration = stream.GetInt32();
            this.TrackLength = stream.GetInt32();
            this.LeftBoundary = stream.GetInt32();
            this.RightBoundary = stream.GetInt32();
            this.TopBoundary = stream.GetInt32();
            this.BottomBoundary = stream.GetInt32();
        }

        /// <summary>
        /// Mirrors the stream constructor field for field. Before each optional value it writes
        /// flag 1 when a value follows and 0 when nothing follows.
        /// </summary>
        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int j = 0;
            WriteInt32(b, Version, ref j);
            WriteInt64(b, ServerTrackId, ref j);
            if (ClientTrackId.HasValue) { WriteByte(b, 1, ref j); WriteInt32(b, ClientTrackId.Value, ref j); } else WriteByte(b, 0, ref j);
            WriteInt64(b, InstallationId, ref j);
            WriteByte(b, (byte)Platform, ref j);
            WriteGuid(b, TrackGroupId, ref j);
            WriteInt32(b, (int)TrackOrigin, ref j);
            if (AssetId.HasValue) { WriteByte(b, 1, ref j); WriteInt32(b, AssetId.Value, ref j); } else WriteByte(b, 0, ref j);
            WriteByte(b, (byte)EndCutReason, ref j);
            WriteInt32(b, StartedOnSutc, ref j);
            WriteInt32(b, FinishedOnSutc, ref j);
            if (OdometerStart.HasValue) { WriteByte(b, 1, ref j); WriteInt64(b, OdometerStart.Value, ref j); } else WriteByte(b, 0, ref j);
            if (XFrom.HasValue) { WriteByte(b, 1, ref j); WriteInt32(b, XFrom.Value, ref j); } else WriteByte(b, 0, ref j);
            if (YFrom.HasValue) { WriteByte(b, 1, ref j); WriteInt32(b, YFrom.Value, ref j); } else WriteByte(b, 0, ref j);
            if (LongAddressFrom != null) { WriteByte(b, 1, ref j); WriteUtf8String(b, LongAddressFrom, ref j); } else WriteByte(b, 0, ref j);
            if (ShortAddressFrom != null) { WriteByte(b, 1, ref j); WriteUtf8String(b, ShortAddressFrom, ref j); } else WriteByte(b, 0, ref j);
            if (SerializedReverseGeocodingFrom != null) { WriteByte(b, 1, ref j); WriteUtf8String(b, SerializedReverseGeocodingFrom, ref j); } else WriteByte(b, 0, ref j);

            WriteInt32(b, Duration, ref j);
            WriteInt32(b, TrackLength, ref j);
            WriteInt32(b, LeftBoundary, ref j);
            WriteInt32(b, RightBoundary, ref j);
            WriteInt32(b, TopBoundary, ref j);
            WriteInt32(b, BottomBoundary, ref j);
            return j;
        }
    }
}
