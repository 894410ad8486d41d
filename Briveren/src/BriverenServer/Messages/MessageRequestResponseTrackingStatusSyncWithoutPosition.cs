/*
 * Same tracking-status report as the 3002 message, but without position, speed, altitude or
 * accuracy, sent as message type 3004. The stream constructor reads Time and then the fields in
 * the same order WriteMessageBodyToBinaryWriter writes them.
 */
using System.IO;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
    public class MessageRequestResponseTrackingStatusSyncWithoutPosition : MessageRequestResponseBase
    {
        public int ValidToVersion { get; set; }
        public long ServerTrackId { get; set; }
        public int RecordedOnSutc { get; set; }
        /// <summary>
        /// Single byte, 0 to 255.
        /// </summary>
        public byte GSMSignal { get; set; }
        public uint DistanceFromStart { get; set; }
        public uint DurationFromStart { get; set; }
        public byte InternetConnectivity { get; set; }
        public byte BatteryStatus { get; set; }

        #region Serialization and deserialization

        public override ushort SerializedType
        {
            get { return 3004; }
        }

        public MessageRequestResponseTrackingStatusSyncWithoutPosition()
        {
        }

        /// <summary>
        /// No field here is flagged, so the body is read as one fixed sequence.
        /// </summary>
        public MessageRequestResponseTrackingStatusSyncWithoutPosition(SerializedStream stream, int messageBodyLength)
        {
            Time = stream.GetInt32();
            RequestId = stream.GetGuid();
            ValidToVersion = stream.GetInt32();
            ServerTrackId = stream.GetInt64();
            RecordedOnSutc = stream.GetInt32();
            GSMSignal = stream.GetByte();
            DistanceFromStart = stream.GetUInt32();
            DurationFromStart = stream.GetUInt32();
            InternetConnectivity = stream.GetByte();
            BatteryStatus = stream.GetByte();
        }

        /// <summary>
        /// Writes the same fields in the same order as the constructor reads them after Time, and
        /// returns the byte total accumulated through the ref parameter.
        /// </summary>
        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bytesWritten = 0;

            WriteGuid(b, RequestId, ref bytesWritten);
            WriteInt32(b, ValidToVersion, ref bytesWritten);
            WriteInt64(b, ServerTrackId, ref bytesWritten);
            WriteInt32(b, RecordedOnSutc, ref bytesWritten);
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
