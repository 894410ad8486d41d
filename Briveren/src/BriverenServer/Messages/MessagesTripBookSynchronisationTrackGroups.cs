/*
 * Encodes and decodes four trip book sync messages, each reporting one change to a track group.
 * These are its name (601), a move to trash (602), its attribute values (603) and its permission
 * (604). All four bodies begin with Version, UpdatedOnSutc and TrackGroupId in that order and
 * differ only in what, if anything, follows. Each stream constructor reads a leading Int32 into
 * Time before those fields, then matches its writer's order.
 */
using System;
using System.IO;
using Briveren.ServerBase.Messages;
using Briveren.Data.General;

namespace Briveren.BriverenServer.Messages
{
    public class MessageTripBookSyncTrackGroupNameChange : MessageRegularBase
    {
        public int Version { get; set; }
        public int UpdatedOnSutc { get; set; }
        public Guid TrackGroupId { get; set; }
        public string Name { get; set; }
        public override ushort SerializedType { get { return 601; } }

        public MessageTripBookSyncTrackGroupNameChange()
        { }

        public MessageTripBookSyncTrackGroupNameChange(SerializedStream stream, int messageBodyLength)
        {
            int P = stream.GetCurrentPosition();

            this.Time = stream.GetInt32();
            this.Version = stream.GetInt32();
            this.UpdatedOnSutc = stream.GetInt32();
            this.TrackGroupId = stream.GetGuid();
            // Name is read as a plain UTF-8 string with no presence flag, so the body always holds
            // a string here.
            this.Name = stream.GetUtf8String();
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int j = 0;
            WriteInt32(b, Version, ref j);
            WriteInt32(b, UpdatedOnSutc, ref j);
            WriteGuid(b, TrackGroupId, ref j);
            WriteUtf8String(b, Name, ref j);
            return j;
        }
    }

    /// <summary>
    /// The body ends at TrackGroupId. The type code alone says what happened, with no bool value
    /// like IsInTrash in the type 611 message.
    /// </summary>
    public class MessageTripBookSyncTrackGroupMovedToTrash : MessageRegularBase
    {
        public int Version { get; set; }
        public int UpdatedOnSutc { get; set; }
        public Guid TrackGroupId { get; set; }
        public override ushort SerializedType { get { return 602; } }

        public MessageTripBookSyncTrackGroupMovedToTrash()
        { }

        public MessageTripBookSyncTrackGroupMovedToTrash(SerializedStream stream, int messageBodyLength)
        {
            int P = stream.GetCurrentPosition();

            this.Time = stream.GetInt32();
            this.Version = stream.GetInt32();
            this.UpdatedOnSutc = stream.GetInt32();
            this.TrackGroupId = stream.GetGuid();
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int j = 0;
            WriteInt32(b, Version, ref j);
            WriteInt32(b, UpdatedOnSutc, ref j);
            WriteGuid(b, TrackGroupId, ref j);
            return j;
        }
    }

    public class MessageTripBookSyncTrackGroupAttributesUpdated : MessageRegularBase
    {
        public int Version { get; set; }
        public int UpdatedOnSutc { get; set; }
        public Guid TrackGroupId { get; set; }
        public int[] AttributeValues { get; set; }
        public override ushort SerializedType { get { return 603; } }

        public MessageTripBookSyncTrackGroupAttributesUpdated()
        { }

        public MessageTripBookSyncTrackGroupAttributesUpdated(SerializedStream stream, int messageBodyLength)
        {
            int P = stream.GetCurrentPosition();

            this.Time = stream.GetInt32();
            this.Version = stream.GetInt32();
            this.UpdatedOnSutc = stream.GetInt32();
            this.TrackGroupId = stream.GetGuid();
            // The whole array travels in one piece. Its encoding is left to GetIntArray and
            // WriteIntArray, the same pair used for AttributeValues in type 611.
            this.AttributeValues = stream.GetIntArray();
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int j = 0;
            WriteInt32(b, Version, ref j);
            WriteInt32(b, UpdatedOnSutc, ref j);
            WriteGuid(b, TrackGroupId, ref j);
            WriteIntArray(b, AttributeValues, ref j);
            return j;
        }
    }

    public class MessageTripBookSyncTrackGroupPermissionChanged : MessageRegularBase
    {
        public int Version { get; set; }
        public int UpdatedOnSutc { get; set; }
        public Guid TrackGroupId { get; set; }
        public Permission Permission { get; set; }
        public override ushort SerializedType { get { return 604; } }

        public MessageTripBookSyncTrackGroupPermissionChanged()
        { }

        public MessageTripBookSyncTrackGroupPermissionChanged(SerializedStream stream, int messageBodyLength)
        {
            int P = stream.GetCurrentPosition();

            this.Time = stream.GetInt32();
            this.Version = stream.GetInt32();
            this.UpdatedOnSutc = stream.GetInt32();
            this.TrackGroupId = stream.GetGuid();
            // Permission is a single byte cast to the enum, the same encoding as in type 611, so
            // only values from 0 to 255 round-trip.
            this.Permission = (Permission)stream.GetByte();
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int j = 0;
            WriteInt32(b, Version, ref j);
            WriteInt32(b, UpdatedOnSutc, ref j);
            WriteGuid(b, TrackGroupId, ref j);
            WriteByte(b, (byte)Permission, ref j);
            return j;
        }
    }
}
