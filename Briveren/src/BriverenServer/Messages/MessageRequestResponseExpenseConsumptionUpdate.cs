/*
 * Carries the recalculated fuel-consumption figures for one expense in a binary message. The
 * stream constructor decodes a body field by field, and WriteMessageBodyToBinaryWriter encodes the
 * same fields in the same order, returning the byte count its helpers add up. Each nullable figure
 * travels as a presence byte, followed by the value only when that byte is 1.
 */
using System;
using System.IO;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
    public class MessageRequestResponseExpenseConsumptionUpdate : MessageRequestResponseBase
    {
        public Guid ExpenseId { get; set; }
        public bool ExpenseIsUnknownToServer { get; set; }
        public double? LitersSinceLastFullTank { get; set; }
        public int? DistanceSinceLastFullTank { get; set; }
        public int? DistanceSinceLastFillUp { get; set; }
        public long? TotalCostSinceLastFullTankBm { get; set; }
        /// <summary>
        /// Timestamp for the four consumption figures as a group; it is always sent, even when all
        /// four are null.
        /// </summary>
        public int PrecalculatedConsumptionColumnsUpdatedOnSutc { get; set; }

        public override ushort SerializedType
        {
            // Fixed type code for this message; it differs from the 3005, 3006, 3007 and 3009
            // codes of the other response messages here.
            get { return 3008; }
        }

        public MessageRequestResponseExpenseConsumptionUpdate()
        {
        }

        public MessageRequestResponseExpenseConsumptionUpdate(SerializedStream stream, int messageBodyLength)
        {
            // Time is read before RequestId. From RequestId on, the read order must match
            // WriteMessageBodyToBinaryWriter field for field, since one mismatch shifts every
            // later field.
            Time = stream.GetInt32();
            RequestId = stream.GetGuid();
            ExpenseId = stream.GetGuid();
            ExpenseIsUnknownToServer = stream.GetBool();

            // Any flag other than 1 gives null and consumes no payload, so after a 0 flag the next
            // byte read is the following field's flag.
            if (stream.GetByte() == 1)
                LitersSinceLastFullTank = stream.GetDouble();
            else
                LitersSinceLastFullTank = null;

            if (stream.GetByte() == 1)
                DistanceSinceLastFullTank = stream.GetInt32();
            else
                DistanceSinceLastFullTank = null;

            if (stream.GetByte() == 1)
                DistanceSinceLastFillUp = stream.GetInt32();
            else
                DistanceSinceLastFillUp = null;

            if (stream.GetByte() == 1)
                TotalCostSinceLastFullTankBm = stream.GetInt64();
            else
                TotalCostSinceLastFullTankBm = null;

            PrecalculatedConsumptionColumnsUpdatedOnSutc = stream.GetInt32();
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter writer)
        {
            // Running byte total that each Write helper increases through ref; it becomes the
            // method's result.
            int length = 0;
            WriteGuid(writer, RequestId, ref length);
            WriteGuid(writer, ExpenseId, ref length);
            WriteBool(writer, ExpenseIsUnknownToServer, ref length);

            // Example: a null LitersSinceLastFullTank writes only a 0 byte, while 42.5 writes a 1
            // byte followed by the double.
            if (LitersSinceLastFullTank.HasValue)
            {
                WriteByte(writer, 1, ref length);
                WriteDouble(writer, LitersSinceLastFullTank.Value, ref length);
            }
            else
                WriteByte(writer, 0, ref length);

            if (DistanceSinceLastFullTank.HasValue)
            {
                WriteByte(writer, 1, ref length);
                WriteInt32(writer, DistanceSinceLastFullTank.Value, ref length);
            }
            else
                WriteByte(writer, 0, ref length);

            if (DistanceSinceLastFillUp.HasValue)
            {
                WriteByte(writer, 1, ref length);
                WriteInt32(writer, DistanceSinceLastFillUp.Value, ref length);
            }
            else
                WriteByte(writer, 0, ref length);

            if (TotalCostSinceLastFullTankBm.HasValue)
            {
                WriteByte(writer, 1, ref length);
                WriteInt64(writer, TotalCostSinceLastFullTankBm.Value, ref length);
            }
            else
                WriteByte(writer, 0, ref length);

            // Written last, so it follows the fourth flag or value and matches the final read in
            // the constructor.
            WriteInt32(writer, PrecalculatedConsumptionColumnsUpdatedOnSutc, ref length);
            return length;
        }
    }
}
