/*
 * Reads and writes the binary bodies of track messages: a tracking status report without position
 * data, a message holding only a ClientTrackId, and start and end geocoding updates with address
 * strings. It also covers start and end odometer adjustments for a track group keyed by a Guid.
 * Each class reads Time and then its fields from a SerializedStream in a fixed order, and its
 * writer emits those fields in the same order and returns the accumulated body size. None of these
 * classes overrides Priority, so all of them take the base class value. Each paired start and end
 * class shares one layout and differs only in SerializedType.
 */
using System;
using System.IO;
using Briveren.ServerBase.Messages;
using Briveren.Data.General;

namespace Briveren.BriverenServer.Messages
{
    public class MessageTrackingStatusWithoutPosition : MessageRegularBase
    {
        public MessageTrackingStatusWithoutPosition()
        {
        }
        
        /// <summary>
        /// After Time, the status body is two Int32 values, a byte, two UInt32 values and two more
        /// bytes. The single-byte fields limit GSMSignal, InternetConnectivity and BatteryStatus to
        /// 0 to 255.
        /// </summary>
        public MessageTrackingStatusWithoutPosition(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();
            ClientTrackId = stream.GetInt32();
            RecordedOnSutc = stream.GetInt32();
            GSMSignal = stream.GetByte();
            // DistanceFromStart and DurationFromStart are unsigned, so values above int.MaxValue
            // up to uint.MaxValue round-trip, while negative values cannot be represented.
            DistanceFromStart = stream.GetUInt32();
            DurationFromStart = stream.GetUInt32();
            InternetConnectivity = stream.GetByte();
            BatteryStatus = stream.GetByte();
        }
        
        public int ClientTrackId { get; set; }
        public int RecordedOnSutc { get; set; }
        public byte GSMSignal { get; set; }
        public uint DistanceFromStart { get; set; }
        public uint DurationFromStart { get; set; }
        public byte InternetConnectivity { get; set; }
        public byte BatteryStatus { get; set; }
        
        public override UInt16 SerializedType { get { return 103; } }
        
        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;
            
            WriteInt32(b, ClientTrackId, ref bodySize);
            WriteInt32(b, RecordedOnSutc, ref bodySize);
            WriteByte(b, GSMSignal, ref bodySize);
            WriteUInt32(b, DistanceFromStart, ref bodySize);
            WriteUInt32(b, DurationFromStart, ref bodySize);
            WriteByte(b, InternetConnectivity, ref bodySize);
            WriteByte(b, BatteryStatus, ref bodySize);

            return bodySize;
        }
    }

    public class MessageTrackUnknownToClient : MessageRegularBase
    {
        public MessageTrackUnknownToClient()
        {
        }

        /// <summary>
        /// The body holds only ClientTrackId after Time.
        /// </summary>
        public MessageTrackUnknownToClient(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();
            ClientTrackId = stream.GetInt32();
        }

        public int ClientTrackId { get; set; }
        
        public override UInt16 SerializedType { get { return 104; } }
        
        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;
            
            WriteInt32(b, ClientTrackId, ref bodySize);
            return bodySize;
        }
    }

    public class MessageTrackStartGeocodingUpdate : MessageRegularBase
    {
        public MessageTrackStartGeocodingUpdate()
        {
        }
        
        /// <summary>
        /// The three strings are read in the order LongAddress, ShortAddress,
        /// SerializedReverseGeocoding. Because all three have the same encoding, swapping any two
        /// in either method would silently exchange their contents rather than fail.
        /// </summary>
        public MessageTrackStartGeocodingUpdate(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();
            
            ClientTrackId = stream.GetInt32();
            LongAddress = stream.GetUtf8String();
            ShortAddress = stream.GetUtf8String();
            SerializedReverseGeocoding = stream.GetUtf8String();

        }

        public int ClientTrackId { get; set; }
        public string LongAddress { get; set; }
        public string ShortAddress { get; set; }
        public string SerializedReverseGeocoding { get; set; }

        public override UInt16 SerializedType { get { return 105; } }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;
            
            WriteInt32(b, ClientTrackId, ref bodySize);
            WriteUtf8String(b, LongAddress, ref bodySize);
            WriteUtf8String(b, ShortAddress, ref bodySize);
            WriteUtf8String(b, SerializedReverseGeocoding, ref bodySize);

            return bodySize;
        }
    }

    public class MessageTrackEndGeocodingUpdate : MessageRegularBase
    {
        public MessageTrackEndGeocodingUpdate()
        {
        }
        
        /// <summary>
        /// Identical layout to MessageTrackStartGeocodingUpdate; only SerializedType, 106 versus
        /// 105, distinguishes an end update from a start update.
        /// </summary>
        public MessageTrackEndGeocodingUpdate(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();
            
            ClientTrackId = stream.GetInt32();
            LongAddress = stream.GetUtf8String();
            ShortAddress = stream.GetUtf8String();
            SerializedReverseGeocoding = stream.GetUtf8String();
        }

        public int ClientTrackId { get; set; }
        public string LongAddress { get; set; }
        public string ShortAddress { get; set; }
        public string SerializedReverseGeocoding { get; set; }

        public override UInt16 SerializedType { get { return 106; } }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;
            
            WriteInt32(b, ClientTrackId, ref bodySize);
            WriteUtf8String(b, LongAddress, ref bodySize);
            WriteUtf8String(b, ShortAddress, ref bodySize);
            WriteUtf8String(b, SerializedReverseGeocoding, ref bodySize);

            return bodySize;
        }
    }
    
    public class MessageTrackGroupOdometerStartAdjustment : MessageRegularBase
    {
        public MessageTrackGroupOdometerStartAdjustment()
        {
        }

        /// <summary>
        /// Keyed by the Guid TrackGroupId rather than the Int32 ClientTrackId used by the other
        /// track messages, followed by an Int64 odometer and an Int32 UpdatedOnSutc.
        /// </summary>
        public MessageTrackGroupOdometerStartAdjustment(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();

            TrackGroupId = stream.GetGuid();
            Odometer = stream.GetInt64();
            UpdatedOnSutc = stream.GetInt32();
        }
     
        /* properties */
        public Guid TrackGroupId { get; set; }
        public long Odometer { get; set; }
        public int UpdatedOnSutc { get; set; }

        /* serialización */
         
        public override UInt16 SerializedType { get { return 107; } }
 
        /// <summary>
        /// Writes the Guid, the odometer and UpdatedOnSutc in the order the reading constructor
        /// consumes them.
        /// </summary>
        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;

            WriteGuid(b, TrackGroupId, ref bodySize);
            WriteInt64(b, Odometer, ref bodySize);
            WriteInt32(b, UpdatedOnSutc, ref bodySize);

            return bodySize;
        }   
    }

    public class MessageTrackGroupOdometerEndAdjustment : MessageRegularBase
    {
        public MessageTrackGroupOdometerEndAdjustment()
        {
        }

        /// <summary>
        /// Same layout as the start adjustment; type code 108 versus 107 is what separates them.
        /// </summary>
        public MessageTrackGroupOdometerEndAdjustment(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();

            TrackGroupId = stream.GetGuid();
            Odometer = stream.GetInt64();
            UpdatedOnSutc = stream.GetInt32();
        }

        /* properties */
        public Guid TrackGroupId { get; set; }
        public long Odometer { get; set; }
        public int UpdatedOnSutc { get; set; }
        
        /* serialización */
         
        public override UInt16 SerializedType { get { return 108; } }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;

            WriteGuid(b, TrackGroupId, ref bodySize);
            WriteInt64(b, Odometer, ref bodySize);
            WriteInt32(b, UpdatedOnSutc, ref bodySize);
            return bodySize;
        }   
    }
}
