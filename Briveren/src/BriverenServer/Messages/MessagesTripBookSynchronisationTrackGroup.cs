/*
 * Encodes and decodes four trip book sync messages that each change one value of a track group
 * identified by TrackGroupId. These are the from and to custom addresses (types 605 and 606) and
 * the start and end odometer adjustments (types 607 and 608). Each stream constructor reads a
 * leading Int32 into Time, then the fields in the order its writer emits them. The two address
 * messages share one layout and the two odometer messages share another, so only SerializedType
 * tells the members of each pair apart.
 */
using System;
using System.IO;
using Briveren.CloudPlatform;
using Briveren.ServerBase.Messages;
using Briveren.Data.General;

namespace Briveren.BriverenServer.Messages
{
    /// <summary>
    /// The address layout is Version, UpdatedOnSutc, TrackGroupId, then CustomAddress as a plain
    /// string with no presence flag. This differs from the flagged CustomAddressFrom in the type
    /// 611 message.
    /// </summary>
    public class MessageTripBookSyncTrackGroupCustomAddressFromChanged : MessageRegularBase
    {
        public int Version { get; set; }
        public int UpdatedOnSutc { get; set; }
        public Guid TrackGroupId { get; set; }
        public string CustomAddress { get; set; }
        public override ushort SerializedType { get { return 605; } }

        public MessageTripBookSyncTrackGroupCustomAddressFromChanged()
        { }

        public MessageTripBookSyncTrackGroupCustomAddressFromChanged(SerializedStream stream, int messageBodyLength)
        {
            int P = stream.GetCurrentPosition();

            this.Time = stream.GetInt32();
            this.Version = stream.GetInt32();
            this.UpdatedOnSutc = stream.GetInt32();
            this.TrackGroupId = stream.GetGuid();
            this.CustomAddress = stream.GetUtf8String();
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int j = 0;
            WriteInt32(b, Version, ref j);
            WriteInt32(b, UpdatedOnSutc, ref j);
            WriteGuid(b, TrackGroupId, ref j);
            WriteUtf8String(b, CustomAddress, ref j);
            return j;
        }
    }

    /// <summary>
    /// Same layout as type 605. The two differ only in SerializedType, so a decoder tells them
    /// apart by that code alone.
    /// </summary>
    public class MessageTripBookSyncTrackGroupCustomAddressToChanged : MessageRegularBase
    {
        public int Version { get; set; }
        public int UpdatedOnSutc { get; set; }
        public Guid TrackGroupId { get; set; }
        public string CustomAddress { get; set; }
        public override ushort SerializedType { get { return 606; } }

        public MessageTripBookSyncTrackGroupCustomAddressToChanged()
        { }

        public MessageTripBookSyncTrackGroupCustomAddressToChanged(SerializedStream stream, int messageBodyLength)
        {
            int P = stream.GetCurrentPosition();

            this.Time = stream.GetInt32();
            this.Version = stream.GetInt32();
            this.UpdatedOnSutc = stream.GetInt32();
            this.TrackGroupId = stream.GetGuid();
            this.CustomAddress = stream.GetUtf8String();
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int j = 0;
            WriteInt32(b, Version, ref j);
            WriteInt32(b, UpdatedOnSutc, ref j);
            WriteGuid(b, TrackGroupId, ref j);
            WriteUtf8String(b, CustomAddress, ref j);
            return j;
        }
    }

    /// <summary>
    /// The odometer layout puts TrackGroupId before the Int64 value and UpdatedOnSutc last. In the
    /// address messages UpdatedOnSutc comes second instead, so each reader must follow its own
    /// writer and not a shared order.
    /// </summary>
    public class MessageTripBookSyncTrackGroupOdometerStartAdjustment : MessageRegularBase
    {
        public int Version { get; set; }
        public Guid TrackGroupId { get; set; }
        public Int64 Odometer { get; set; }
        public int UpdatedOnSutc { get; set; }
        public override ushort SerializedType { get { return 607; } }

        public MessageTripBookSyncTrackGroupOdometerStartAdjustment()
        { }

        public MessageTripBookSyncTrackGroupOdometerStartAdjustment(SerializedStream stream, int messageBodyLength)
        {
            int P = stream.GetCurrentPosition();

            this.Time = stream.GetInt32();
            this.Version = stream.GetInt32();
            this.TrackGroupId = stream.GetGuid();
            // Odometer is a required Int64 here, whereas type 611 sends OdometerStartAdjustment as
            // a nullable Int64 behind a flag byte.
            this.Odometer = stream.GetInt64();
            this.UpdatedOnSutc = stream.GetInt32();
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int j = 0;
            WriteInt32(b, Version, ref j);
            WriteGuid(b, TrackGroupId, ref j);
            WriteInt64(b, Odometer, ref j);
            WriteInt32(b, UpdatedOnSutc, ref j);
            return j;
        }
    }

    /// <summary>
    /// Same layout as type 607; only SerializedType 608 distinguishes it.
    /// </summary>
    public class MessageTripBookSyncTrackGroupOdometerEndAdjustment : MessageRegularBase
    {
        public int Version { get; set; }
        public Guid TrackGroupId { get; set; }
        public Int64 Odometer { get; set; }
        public int UpdatedOnSutc { get; set; }
        public override ushort SerializedType { get { return 608; } }

        public MessageTripBookSyncTrackGroupOdometerEndAdjustment()
        { }

        public MessageTripBookSyncTrackGroupOdometerEndAdjustment(SerializedStream stream, int messageBodyLength)
        {
            int P = stream.GetCurrentPosition();

            this.Time = stream.GetInt32();
            this.Version = stream.GetInt32();
            this.TrackGroupId = stream.GetGuid();
            this.Odometer = stream.GetInt64();
            this.UpdatedOnSutc = stream.GetInt32();
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int j = 0;
            WriteInt32(b, Version, ref j);
            WriteGuid(b, TrackGroupId, ref j);
            WriteInt64(b, Odometer, ref j);
            WriteInt32(b, UpdatedOnSutc, ref j);
            return j;
        }
    }
}
