/*
 * Carries the service schedule for one asset and one service type in a binary message: the last
 * service's expense, time and odometer, the next due time and odometer, and an update timestamp.
 * The stream constructor reads after Time in exactly the order WriteMessageBodyToBinaryWriter
 * writes. Each of the five optional values is preceded by a presence byte, and its payload is
 * present only when that byte is 1.
 */
using System;
using System.IO;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
    public class MessageRequestResponseVehicleServiceScheduleUpdate : MessageRequestResponseBase
    {
        /// <summary>
        /// Unlike the optional fields, both ids are plain ints, always written and read without a
        /// flag.
        /// </summary>
        public int AssetId { get; set; }
        public int VehicleServiceAttributeValueId { get; set; }
        public Guid? LastServiceExpenseId { get; set; }
        public int? LastServiceOnSutc { get; set; }
        public long? LastServiceOnOdometer { get; set; }
        public int? NextServiceOnSutc { get; set; }
        public long? NextServiceOnOdometer { get; set; }
        /// <summary>
        /// Always sent and placed last, after all five flagged fields.
        /// </summary>
        public int UpdatedOnSutc { get; set; }

        public override ushort SerializedType
        {
            // Type code distinct from the 3005 to 3008 codes used by the other response messages
            // here.
            get { return 3009; }
        }

        public MessageRequestResponseVehicleServiceScheduleUpdate()
        {
        }

        public MessageRequestResponseVehicleServiceScheduleUpdate(SerializedStream stream, int messageBodyLength)
        {
            Time = stream.GetInt32();
            RequestId = stream.GetGuid();
            AssetId = stream.GetInt32();
            VehicleServiceAttributeValueId = stream.GetInt32();

            // Any flag other than 1 gives null and skips the payload, so the following byte is
            // read as the next field's flag.
            if (stream.GetByte() == 1)
                LastServiceExpenseId = stream.GetGuid();
            else
                LastServiceExpenseId = null;

            if (stream.GetByte() == 1)
                LastServiceOnSutc = stream.GetInt32();
            else
                LastServiceOnSutc = null;

            // The odometer values are 64-bit, while the time values are 32-bit; reader and writer
            // must keep these widths paired.
            if (stream.GetByte() == 1)
                LastServiceOnOdometer = stream.GetInt64();
            else
                LastServiceOnOdometer = null;

            if (stream.GetByte() == 1)
                NextServiceOnSutc = stream.GetInt32();
            else
                NextServiceOnSutc = null;

            if (stream.GetByte() == 1)
                NextServiceOnOdometer = stream.GetInt64();
            else
                NextServiceOnOdometer = null;

            // Read unconditionally after the five optional fields, matching the writer's last
            // step.
            UpdatedOnSutc = stream.GetInt32();
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter writer)
        {
            // Running byte total that each Write helper increases through ref; it is returned as
            // the body length.
            int length = 0;
            WriteGuid(writer, RequestId, ref length);
            WriteInt32(writer, AssetId, ref length);
            WriteInt32(writer, VehicleServiceAttributeValueId, ref length);

            if (LastServiceExpenseId.HasValue)
            {
                WriteByte(writer, 1, ref length);
                WriteGuid(writer, LastServiceExpenseId.Value, ref length);
            }
            else
                WriteByte(writer, 0, ref length);

            if (LastServiceOnSutc.HasValue)
            {
                WriteByte(writer, 1, ref length);
                WriteInt32(writer, LastServiceOnSutc.Value, ref length);
            }
            else
                WriteByte(writer, 0, ref length);

            // Example: NextServiceOnOdometer 150000 writes a 1 byte then the 64-bit value, and a
            // null writes only a 0 byte.
            if (LastServiceOnOdometer.HasValue)
            {
                WriteByte(writer, 1, ref length);
                WriteInt64(writer, LastServiceOnOdometer.Value, ref length);
            }
            else
                WriteByte(writer, 0, ref length);

            if (NextServiceOnSutc.HasValue)
            {
                WriteByte(writer, 1, ref length);
                WriteInt32(writer, NextServiceOnSutc.Value, ref length);
            }
            else
                WriteByte(writer, 0, ref length);

            if (NextServiceOnOdometer.HasValue)
            {
                WriteByte(writer, 1, ref length);
                WriteInt64(writer, NextServiceOnOdometer.Value, ref length);
            }
            else
                WriteByte(writer, 0, ref length);

            // Written last so that it lines up with the constructor's final GetInt32.
            WriteInt32(writer, UpdatedOnSutc, ref length);
            return length;
        }
    }
}
