/*
 * Transfers the full state of one expense in a binary message, pairing almost every editable value
 * with its own UpdatedOnSutc timestamp. The stream constructor reads the fields in exactly the
 * order WriteMessageBodyToBinaryWriter writes them, after an initial Time. Optional values use a
 * presence byte: 1 means a payload follows, and 0 means null with no payload. The message ends
 * with the same four consumption figures and group timestamp, in the same order, as the
 * consumption-update message, so both decode that tail identically.
 */
using System;
using System.IO;
using Briveren.ServerBase.Messages;
using Briveren.Data.General;

namespace Briveren.BriverenServer.Messages
{
    public class MessageRequestResponseExpenseSync : MessageRequestResponseBase
    {
        /// <summary>
        /// Written right after RequestId and before ExpenseId; its position in the body is fixed by
        /// both methods.
        /// </summary>
        public int ValidToVersion { get; set; }
        public Guid ExpenseId { get; set; }
        public long InstallationId { get; set; }
        public ExpenseType ExpenseType { get; set; }
        public Guid? TrackGroupIdHint { get; set; }
        public int CreatedOnSutc { get; set; }
        public Guid CreatedByAccountId { get; set; }
        public Guid SpentByAccountId { get; set; }
        public int SpentByAccountIdUpdatedOnSutc { get; set; }
        public int SpentOnSutc { get; set; }
        public int SpentOnUpdatedOnSutc { get; set; }
        public int? AssetId { get; set; }
        public int AssetUpdatedOnSutc { get; set; }
        public long? Odometer { get; set; }
        public int OdometerUpdatedOnSutc { get; set; }
        public bool IsPartialFillUp { get; set; }
        public int IsPartialFillUpUpdatedOnSutc { get; set; }
        public bool MissedPreviousFillUp { get; set; }
        public int MissedPreviousFillUpUpdatedOnSutc { get; set; }
        public long TotalCostBm { get; set; }
        public int TotalCostUpdatedOnSutc { get; set; }
        public double UnitCount { get; set; }
        public int UnitCountUpdatedOnSutc { get; set; }
        public double CostPerUnitDm { get; set; }
        public int CostPerUnitUpdatedOnSutc { get; set; }
        public string Note { get; set; }
        public int NoteUpdatedOnSutc { get; set; }
        public bool IsInTrash { get; set; }
        public int IsInTrashUpdatedOnSutc { get; set; }
        /// <summary>
        /// Sent with no presence flag of its own, unlike the nullable fields, so its encoding rests
        /// entirely on WriteIntArray and GetIntArray.
        /// </summary>
        public int[] AttributeValues { get; set; }
        public int AttributeValuesUpdatedOnSutc { get; set; }
        public double? LitersSinceLastFullTank { get; set; }
        public int? DistanceSinceLastFullTank { get; set; }
        public int? DistanceSinceLastFillUp { get; set; }
        public long? TotalCostSinceLastFullTankBm { get; set; }
        public int PrecalculatedConsumptionColumnsUpdatedOnSutc { get; set; }

        public override ushort SerializedType
        {
            get { return 3006; }
        }

        public MessageRequestResponseExpenseSync()
        {
        }

        public MessageRequestResponseExpenseSync(SerializedStream stream, int messageBodyLength)
        {
            Time = stream.GetInt32();
            RequestId = stream.GetGuid();
            // Second field after RequestId, matching the writer order; moving it on one side only
            // would misread ExpenseId and everything after it.
            ValidToVersion = stream.GetInt32();
            ExpenseId = stream.GetGuid();
            InstallationId = stream.GetInt64();
            // Read as a single byte and cast back without a range check, so a byte with no
            // matching enum member still produces an ExpenseType value.
            ExpenseType = (ExpenseType)stream.GetByte();

            // Only the value 1 marks a present Guid; any other flag leaves TrackGroupIdHint null
            // and consumes no payload.
            if (stream.GetByte() == 1)
                TrackGroupIdHint = stream.GetGuid();
            else
                TrackGroupIdHint = null;

            CreatedOnSutc = stream.GetInt32();
            CreatedByAccountId = stream.GetGuid();
            SpentByAccountId = stream.GetGuid();
            SpentByAccountIdUpdatedOnSutc = stream.GetInt32();
            SpentOnSutc = stream.GetInt32();
            SpentOnUpdatedOnSutc = stream.GetInt32();

            if (stream.GetByte() == 1)
                AssetId = stream.GetInt32();
            else
                AssetId = null;
            // The timestamp is read whether or not AssetId was present, so clearing the asset can
            // still carry a change time.
            AssetUpdatedOnSutc = stream.GetInt32();

            if (stream.GetByte() == 1)
                Odometer = stream.GetInt64();
            else
                Odometer = null;
            OdometerUpdatedOnSutc = stream.GetInt32();

            // Flags and amounts from here to the Note are fixed-size and unconditional, each
            // followed by its timestamp.
            IsPartialFillUp = stream.GetBool();
            IsPartialFillUpUpdatedOnSutc = stream.GetInt32();
            MissedPreviousFillUp = stream.GetBool();
            MissedPreviousFillUpUpdatedOnSutc = stream.GetInt32();
            TotalCostBm = stream.GetInt64();
            TotalCostUpdatedOnSutc = stream.GetInt32();
            UnitCount = stream.GetDouble();
            UnitCountUpdatedOnSutc = stream.GetInt32();
            CostPerUnitDm = stream.GetDouble();
            CostPerUnitUpdatedOnSutc = stream.GetInt32();

            // A null Note and an empty Note differ on the wire: null sends flag 0, while "" sends
            // flag 1 followed by an empty UTF-8 string.
            if (stream.GetByte() == 1)
                Note = stream.GetUtf8String();
            else
                Note = null;
            NoteUpdatedOnSutc = stream.GetInt32();

            IsInTrash = stream.GetBool();
            IsInTrashUpdatedOnSutc = stream.GetInt32();
            // Read with no preceding flag, mirroring WriteIntArray in the writer.
            AttributeValues = stream.GetIntArray();
            AttributeValuesUpdatedOnSutc = stream.GetInt32();

            // The trailing consumption block has the same layout as the consumption-update
            // message: four flag-guarded values, then one timestamp.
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
            // Running byte total that each Write helper increases through ref; it is returned as
            // the body length.
            int length = 0;
            WriteGuid(writer, RequestId, ref length);
            WriteInt32(writer, ValidToVersion, ref length);
            WriteGuid(writer, ExpenseId, ref length);
            WriteInt64(writer, InstallationId, ref length);
            // The enum is narrowed to a byte, so only values from 0 to 255 survive the round trip
            // unchanged.
            WriteByte(writer, (byte)ExpenseType, ref length);

            if (TrackGroupIdHint.HasValue)
            {
                WriteByte(writer, 1, ref length);
                WriteGuid(writer, TrackGroupIdHint.Value, ref length);
            }
            else
                WriteByte(writer, 0, ref length);

            WriteInt32(writer, CreatedOnSutc, ref length);
            WriteGuid(writer, CreatedByAccountId, ref length);
            WriteGuid(writer, SpentByAccountId, ref length);
            WriteInt32(writer, SpentByAccountIdUpdatedOnSutc, ref length);
            WriteInt32(writer, SpentOnSutc, ref length);
            WriteInt32(writer, SpentOnUpdatedOnSutc, ref length);

            if (AssetId.HasValue)
            {
                WriteByte(writer, 1, ref length);
                WriteInt32(writer, AssetId.Value, ref length);
            }
            else
                WriteByte(writer, 0, ref length);
            WriteInt32(writer, AssetUpdatedOnSutc, ref length);

            if (Odometer.HasValue)
            {
                WriteByte(writer, 1, ref length);
                WriteInt64(writer, Odometer.Value, ref length);
            }
            else
                WriteByte(writer, 0, ref length);
            WriteInt32(writer, OdometerUpdatedOnSutc, ref length);

            WriteBool(writer, IsPartialFillUp, ref length);
            WriteInt32(writer, IsPartialFillUpUpdatedOnSutc, ref length);
            WriteBool(writer, MissedPreviousFillUp, ref length);
            WriteInt32(writer, MissedPreviousFillUpUpdatedOnSutc, ref length);
            WriteInt64(writer, TotalCostBm, ref length);
            WriteInt32(writer, TotalCostUpdatedOnSutc, ref length);
            WriteDouble(writer, UnitCount, ref length);
            WriteInt32(writer, UnitCountUpdatedOnSutc, ref length);
            WriteDouble(writer, CostPerUnitDm, ref length);
            WriteInt32(writer, CostPerUnitUpdatedOnSutc, ref length);

            // Tested against null rather than HasValue because Note is a reference type; an empty
            // string still takes the present branch.
            if (Note != null)
            {
                WriteByte(writer, 1, ref length);
                WriteUtf8String(writer, Note, ref length);
            }
            else
                WriteByte(writer, 0, ref length);
            WriteInt32(writer, NoteUpdatedOnSutc, ref length);

            WriteBool(writer, IsInTrash, ref length);
            WriteInt32(writer, IsInTrashUpdatedOnSutc, ref length);
            // Written without a presence byte, matching GetIntArray in the constructor.
            WriteIntArray(writer, AttributeValues, ref length);
            WriteInt32(writer, AttributeValuesUpdatedOnSutc, ref length);

            // Example: LitersSinceLastFullTank 38.2 and DistanceSinceLastFullTank null write a 1
            // byte, the double, then a lone 0 byte.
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

            // Written last to match the constructor's final read.
            WriteInt32(writer, PrecalculatedConsumptionColumnsUpdatedOnSutc, ref length);
            return length;
        }
    }
}
