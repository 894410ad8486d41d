/*
 * Reports a live tracking snapshot for one server track as message type 3002: recording time, X/Y
 * position, speed, optional altitude, horizontal and vertical accuracy, signal, distance and
 * duration from start, connectivity and battery. The stream constructor reads Time and then the
 * same fields, in the same order, that WriteMessageBodyToBinaryWriter writes. Only Altitude is
 * optional, behind a one-byte flag.
 */
using System.IO;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
    public class MessageRequestResponseTrackingStatusSyncWithPosition : MessageRequestResponseBase
    {
        public int ValidToVersion { get; set; }
        public long ServerTrackId { get; set; }
        public int RecordedOnSutc { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public ushort Speed { get; set; }
        /// <summary>
        /// Signed 16-bit and nullable. It is the one field in this message with a presence flag.
        /// </summary>
        public short? Altitude { get; set; }
        /// <summary>
        /// Horizontal and vertical accuracy each fit in a single byte, 0 to 255.
        /// </summary>
        public byte HorizontalAccuracy { get; set; }
        public byte VerticalAccuracy { get; set; }
        public byte GSMSignal { get; set; }
        /// <summary>
        /// DistanceFromStart and DurationFromStart are unsigned 32-bit values, always present.
        /// </summary>
        public uint DistanceFromStart { get; set; }
        public uint DurationFromStart { get; set; }
        public byte InternetConnectivity { get; set; }
        public byte BatteryStatus { get; set; }

        #region Serialization and deserialization

        /// <summary>
        /// Fixed type code. The variant without position data uses 3004.
        /// </summary>
        public override ushort SerializedType
        {
            get { return 3002; }
        }

        public MessageRequestResponseTrackingStatusSyncWithPosition()
        {
        }

        /// <summary>
        /// Every field except Altitude is read unconditionally, so the layout is fixed apart from
        /// that one flag.
        /// </summary>
        public MessageRequestResponseTrackingStatusSyncWithPosition(SerializedStream stream, int messageBodyLength)
        {
            Time = stream.GetInt32();
            RequestId = stream.GetGuid();
            ValidToVersion = stream.GetInt32();
            ServerTrackId = stream.GetInt64();
            RecordedOnSutc = stream.GetInt32();
            X = stream.GetInt32();
            Y = stream.GetInt32();
            Speed = stream.GetUInt16();
            // Only a flag byte of 1 means an Int16 altitude follows. Otherwise Altitude is null
            // and nothing more is read for it.
            if (stream.GetByte() == 1)
            {
                Altitude = stream.GetInt16();
            }
            else
            {
                Altitude = null;
            }
            HorizontalAccuracy = stream.GetByte();
            VerticalAccuracy = stream.GetByte();
            GSMSignal = stream.GetByte();
            DistanceFromStart = stream.GetUInt32();
            DurationFromStart = stream.GetUInt32();
            InternetConnectivity = stream.GetByte();
            BatteryStatus = stream.GetByte();
        }

        /// <summary>
        /// Writes from RequestId onward in constructor order and returns the byte total accumulated
        /// through the ref parameter.
        /// </summary>
        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bytesWritten = 0;

            WriteGuid(b, RequestId, ref bytesWritten);
            WriteInt32(b, ValidToVersion, ref bytesWritten);
            WriteInt64(b, ServerTrackId, ref bytesWritten);
            WriteInt32(b, RecordedOnSutc, ref bytesWritten);
            WriteInt32(b, X, ref bytesWritten);
            WriteInt32(b, Y, ref bytesWritten);
            WriteUInt16(b, Speed, ref bytesWritten);
            // An absent altitude writes only the 0 flag byte.
            if (Altitude.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt16(b, Altitude.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            WriteByte(b, HorizontalAccuracy, ref bytesWritten);
            WriteByte(b, VerticalAccuracy, ref bytesWritten);
            WriteByte(b, GSMSignal, ref bytesWritten);
            WriteUInt32(b, DistanceFromStart, ref bytesWritten);
            WriteUInt32(b, DurationFromStart, ref bytesWritten);
            WriteByte(b, InternetConnectivity, ref bytesWritten);
            WriteByte(b, BatteryStatus, ref bytesWritten);
            return bytesWritten;
        }
        #endregion
    }
}
