/*
 * Serializes a newly created expense for trip-book sync as message type 627, and rebuilds it from
 * a SerializedStream. Most editable values are followed by their own UpdatedOnSutc timestamp,
 * while the four precalculated consumption values share one timestamp at the end. Reading is
 * purely positional, so the constructor must take fields in exactly the order
 * WriteMessageBodyToBinaryWriter emits them, and a new field has to go into the same slot in both.
 * Optional values are preceded by a presence byte of 1 or 0.
 */
using System;
using System.IO;
using Briveren.Data.General;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
	public class MessageTripBookSyncNewExpenseAdded : MessageRegularBase
	{
		/// <summary>
		/// Type identifier 627. The other trip-book messages in this folder use the neighbouring
		/// values 622 to 628.
		/// </summary>
		public override ushort SerializedType { get { return 627; } }

		public int Version { get; set; } // Version number of the message content contract. Initial version is 0
		public Guid ExpenseId { get; set; }
		public long InstallationId { get; set; }
		public ExpenseType ExpenseType { get; set; }
		public Guid? TrackGroupIdHint { get; set; }
		public int CreatedOnSutc { get; set; }
		public Guid CreatedByAccountId { get; set; }
		public Guid SpentByAccountId { get; set; }
		/// <summary>
		/// From here on, most values are paired with an int timestamp that is written right after
		/// them, so each pair is read and written as a unit.
		/// </summary>
		public int SpentByAccountIdUpdatedOnSutc { get; set; }
		public int SpentOnSutc { get; set; }
		public int SpentOnUpdatedOnSutc { get; set; }
		public int? AssetId { get; set; }
		public int AssetUpdatedOnSutc { get; set; }
		public long? Odometer { get; set; } // in meters
		public int OdometerUpdatedOnSutc { get; set; }
		public bool IsPartialFillUp { get; set; }
		public int IsPartialFillUpUpdatedOnSutc { get; set; }
		public bool MissedPreviousFillUp { get; set; }
		public int MissedPreviousFillUpUpdatedOnSutc { get; set; }
		public long TotalCostBm { get; set; } // in bzingmoney
		public int TotalCostUpdatedOnSutc { get; set; }
		public double UnitCount { get; set; }
		public int UnitCountUpdatedOnSutc { get; set; }
		public double CostPerUnitDm { get; set; } // in bzingmoney
		public int CostPerUnitUpdatedOnSutc { get; set; }
		public string Note { get; set; }
		public int NoteUpdatedOnSutc { get; set; }
		public bool IsInTrash { get; set; }
		public int IsInTrashUpdatedOnSutc { get; set; }
		public int[] AttributeValues { get; set; }
		public int AttributeValuesUpdatedOnSutc { get; set; }

		/// <summary>
		/// These four nullable values are written as a group, each behind its own presence byte.
		/// They share the single PrecalculatedConsumptionColumnsUpdatedOnSutc timestamp that
		/// follows them.
		/// </summary>
		public double? LitersSinceLastFullTank { get; set; }
		public int? DistanceSinceLastFullTank { get; set; }
		public int? DistanceSinceLastFillUp { get; set; }
		public long? TotalCostSinceLastFullTankBm { get; set; }
		public int PrecalculatedConsumptionColumnsUpdatedOnSutc { get; set; }

		public MessageTripBookSyncNewExpenseAdded()
			: base()
		{
		}

		/// <summary>
		/// Rebuilds the message from the stream. Time is read first, ahead of the Version that the
		/// body writer starts with, and every later read mirrors the writer one step at a time.
		/// </summary>
		public MessageTripBookSyncNewExpenseAdded(SerializedStream stream, int messageBodyLength)
		{
			int posAfterHeader = stream.GetCurrentPosition();

			Time = stream.GetInt32();
			Version = stream.GetInt32();
			ExpenseId = stream.GetGuid();
			InstallationId = stream.GetInt64();
			// The enum is carried in a single byte, so only ExpenseType values from 0 to 255 come
			// back unchanged.
			ExpenseType = (ExpenseType)stream.GetByte();
			// A flag of exactly 1 means a Guid follows. Any other byte leaves TrackGroupIdHint
			// null, and the next four bytes are read as CreatedOnSutc.
			if (stream.GetByte() == 1) TrackGroupIdHint = stream.GetGuid();
			CreatedOnSutc = stream.GetInt32();
			CreatedByAccountId = stream.GetGuid();
			SpentByAccountId = stream.GetGuid();
			SpentByAccountIdUpdatedOnSutc = stream.GetInt32();
			SpentOnSutc = stream.GetInt32();
			SpentOnUpdatedOnSutc = stream.GetInt32();
			if (stream.GetByte() == 1) AssetId = stream.GetInt32();
			AssetUpdatedOnSutc = stream.GetInt32();
			if (stream.GetByte() == 1) Odometer = stream.GetInt64();
			OdometerUpdatedOnSutc = stream.GetInt32();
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
			// Note comes back null when the flag is not 1. An empty string was sent with flag 1,
			// so it returns as a string, not as null.
			if (stream.GetByte() == 1) Note = stream.GetUtf8String();
			NoteUpdatedOnSutc = stream.GetInt32();
			IsInTrash = stream.GetBool();
			IsInTrashUpdatedOnSutc = stream.GetInt32();
			// AttributeValues has no presence byte. GetIntArray reads whatever WriteIntArray
			// produced at this position.
			AttributeValues = stream.GetIntArray();
			AttributeValuesUpdatedOnSutc = stream.GetInt32();
			
			// The consumption group is read as four flag-guarded values and then the shared
			// timestamp, matching the writer's last five steps.
			if (stream.GetByte() == 1) LitersSinceLastFullTank = stream.GetDouble();
			if (stream.GetByte() == 1) DistanceSinceLastFullTank = stream.GetInt32();
			if (stream.GetByte() == 1) DistanceSinceLastFillUp = stream.GetInt32();
			if (stream.GetByte() == 1) TotalCostSinceLastFullTankBm = stream.GetInt64();
			PrecalculatedConsumptionColumnsUpdatedOnSutc = stream.GetInt32();
		}

		/// <summary>
		/// Emits the body starting with Version. The posAfterHeader counter starts at 0, is passed
		/// by reference through every Write helper in turn, and its final value is returned.
		/// </summary>
		protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
		{
			int posAfterHeader = 0;

			WriteInt32(b, Version, ref posAfterHeader);
			WriteGuid(b, ExpenseId, ref posAfterHeader);
			WriteInt64(b, InstallationId, ref posAfterHeader);
			// The (byte) cast keeps only the low 8 bits, so an ExpenseType above 255 would be
			// decoded as a different value.
			WriteByte(b, (byte)ExpenseType, ref posAfterHeader);
			// Each optional field is written as 1 followed by the value, or as 0 alone. For
			// example, a null TrackGroupIdHint yields just the byte 0.
			if (TrackGroupIdHint.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteGuid(b, TrackGroupIdHint.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			WriteInt32(b, CreatedOnSutc, ref posAfterHeader);
			WriteGuid(b, CreatedByAccountId, ref posAfterHeader);
			WriteGuid(b, SpentByAccountId, ref posAfterHeader);
			WriteInt32(b, SpentByAccountIdUpdatedOnSutc, ref posAfterHeader);
			WriteInt32(b, SpentOnSutc, ref posAfterHeader);
			WriteInt32(b, SpentOnUpdatedOnSutc, ref posAfterHeader);
			if (AssetId.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteInt32(b, AssetId.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			WriteInt32(b, AssetUpdatedOnSutc, ref posAfterHeader);
			if (Odometer.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteInt64(b, Odometer.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			WriteInt32(b, OdometerUpdatedOnSutc, ref posAfterHeader);
			WriteBool(b, IsPartialFillUp, ref posAfterHeader);
			WriteInt32(b, IsPartialFillUpUpdatedOnSutc, ref posAfterHeader);
			WriteBool(b, MissedPreviousFillUp, ref posAfterHeader);
			WriteInt32(b, MissedPreviousFillUpUpdatedOnSutc, ref posAfterHeader);
			WriteInt64(b, TotalCostBm, ref posAfterHeader);
			WriteInt32(b, TotalCostUpdatedOnSutc, ref posAfterHeader);
			WriteDouble(b, UnitCount, ref posAfterHeader);
			WriteInt32(b, UnitCountUpdatedOnSutc, ref posAfterHeader);
			WriteDouble(b, CostPerUnitDm, ref posAfterHeader);
			WriteInt32(b, CostPerUnitUpdatedOnSutc, ref posAfterHeader);
			// Note is tested against null rather than with HasValue, because it is a reference
			// type. An empty string still takes the flag-1 branch.
			if (Note != null) { WriteByte(b, 1, ref posAfterHeader); WriteUtf8String(b, Note, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			WriteInt32(b, NoteUpdatedOnSutc, ref posAfterHeader);
			WriteBool(b, IsInTrash, ref posAfterHeader);
			WriteInt32(b, IsInTrashUpdatedOnSutc, ref posAfterHeader);
			WriteIntArray(b, AttributeValues, ref posAfterHeader);
			WriteInt32(b, AttributeValuesUpdatedOnSutc, ref posAfterHeader);

			// Example: with LitersSinceLastFullTank 42.5 and the other three null, the writer
			// emits 1, 42.5, 0, 0, 0, and then the shared timestamp.
			if (LitersSinceLastFullTank.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteDouble(b, LitersSinceLastFullTank.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			if (DistanceSinceLastFullTank.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteInt32(b, DistanceSinceLastFullTank.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			if (DistanceSinceLastFillUp.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteInt32(b, DistanceSinceLastFillUp.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			if (TotalCostSinceLastFullTankBm.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteInt64(b, TotalCostSinceLastFullTankBm.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			WriteInt32(b, PrecalculatedConsumptionColumnsUpdatedOnSutc, ref posAfterHeader);

			return posAfterHeader;
		}

	}
}
