/*
 * Encodes and decodes two trip book sync messages that update the geocoded address text of one
 * track's start (609) or end (610). The track is identified by an Int64 TrackId. Both messages
 * share one layout: Version, TrackId, then long address, short address and serialized reverse
 * geocoding as plain strings. Only SerializedType distinguishes them. Each stream constructor
 * reads a leading Int32 into Time before that layout.
 */
using System;
using System.IO;
using Briveren.CloudPlatform;
using Briveren.ServerBase.Messages;
using Briveren.Data.General;

namespace Briveren.BriverenServer.Messages
{
    public class MessageTripBookSyncTrackStartGeocodingUpdate : MessageRegularBase
    {
        public int Version { get; set; }
        public Int64 TrackId { get; set; }
        public string LongAddress { get; set; }
        public string ShortAddress { get; set; }
        public string SerializedReverseGeocoding { get; set; }
        public override ushort SerializedType { get { return 609; } }

        public MessageTripBookSyncTrackStartGeocodingUpdate()
        { }

        public MessageTripBookSyncTrackStartGeocodingUpdate(SerializedStream stream, int messageBodyLength)
        {
            int P = stream.GetCurrentPosition();

            this.Time = stream.GetInt32();
            this.Version = stream.GetInt32();
            this.TrackId = stream.GetInt64();
            // These three strings carry no presence flag, unlike the flagged LongAddressFrom,
            // ShortAddressFrom and SerializedReverseGeocodingFrom of type 612. The reader
            // therefore always expects all three slots in the body.
            this.LongAddress = stream.GetUtf8String();
            this.ShortAddress = stream.GetUtf8String();
            this.SerializedReverseGeocoding = stream.GetUtf8String();
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int j = 0;
            WriteInt32(b, Version, ref j);
            WriteInt64(b, TrackId, ref j);
            WriteUtf8String(b, LongAddress, ref j);
            WriteUtf8String(b, ShortAddress, ref j);
            WriteUtf8String(b, SerializedReverseGeocoding, ref j);
            return j;
        }
    }

    /// <summary>
    /// Same layout as type 609; only SerializedType 610 distinguishes it.
    /// </summary>
    public class MessageTripBookSyncTrackEndGeocodingUpdate : MessageRegularBase
    {
        public int Version { get; set; }
        public Int64 TrackId { get; set; }
        public string LongAddress { get; set; }
        public string ShortAddress { get; set; }
        public string SerializedReverseGeocoding { get; set; }
        public override ushort SerializedType { get { return 610; } }

        public MessageTripBookSyncTrackEndGeocodingUpdate()
        { }

        public MessageTripBookSyncTrackEndGeocodingUpdate(SerializedStream stream, int messageBodyLength)
        {
            int P = stream.GetCurrentPosition();

            this.Time = stream.GetInt32();
            this.Version = stream.GetInt32();
            this.TrackId = stream.GetInt64();
            this.LongAddress = stream.GetUtf8String();
            this.ShortAddress = stream.GetUtf8String();
            this.SerializedReverseGeocoding = stream.GetUtf8String();
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int j = 0;
            WriteInt32(b, Version, ref j);
            WriteInt64(b, TrackId, ref j);
            WriteUtf8String(b, LongAddress, ref j);
            WriteUtf8String(b, ShortAddress, ref j);
            WriteUtf8String(b, SerializedReverseGeocoding, ref j);
            return j;
        }
    }
}
