/*
 * Defines binary messages, each with a reading constructor and a body writer that must agree on
 * one field order. A message is built in one of two ways: with the empty constructor and property
 * setters, or from a SerializedStream, whose constructor reads an Int32 into Time and then every
 * field. WriteMessageBodyToBinaryWriter writes the fields but not Time, and returns the counter
 * its Write helpers advance through ref i. Nullable values and Note are preceded by a one-byte
 * presence flag. Request and Responded classes place the inherited RequestId first in the body.
 */
#pragma warning disable 1591

namespace Briveren.BriverenServer.Messages
{
	/// <summary>
	/// Int32 Version, Guid ExpenseId, Nullable&lt;Int64&gt; Odometer, Int32 OdometerUpdatedOnSutc
	/// </summary>
	public class MessageTripBookExpenseOdometerUpdated : Briveren.ServerBase.Messages.MessageRegularBase
	{
		/// <summary>
		/// Version is the first value the body writer emits; the reading constructor takes it
		/// second, right after Time.
		/// </summary>
		public int Version { get; set; }
		public global::System.Guid ExpenseId { get; set; }
		public global::System.Nullable<long> Odometer { get; set; }
		/// <summary>
		/// This stamp comes after the optional Odometer block, so its offset in the stream shifts
		/// by the size of the Int64 depending on whether Odometer is present.
		/// </summary>
		public int OdometerUpdatedOnSutc { get; set; }

		/// <summary>
		/// Every SerializedType value in this document is distinct; the expense messages use 629
		/// through 638 in sequence.
		/// </summary>
		public override ushort SerializedType
		{
			get { return 629; }
		}

		/// <summary>
		/// Empty constructor for building an outgoing message by setting properties before it is
		/// written.
		/// </summary>
		public MessageTripBookExpenseOdometerUpdated()
		{

		}

		/// <summary>
		/// Reads in exactly the order WriteMessageBodyToBinaryWriter writes, after one leading
		/// Int32 for Time. A change to either side must be mirrored on the other, or every later
		/// field is read from the wrong position.
		/// </summary>
		public MessageTripBookExpenseOdometerUpdated(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.Version = stream.GetInt32();
			this.ExpenseId = stream.GetGuid();
			// Only a flag byte equal to 1 makes an Int64 follow. Any other byte value yields null,
			// and nothing more is read for this field, so OdometerUpdatedOnSutc begins right after
			// the flag.
			if (stream.GetByte() == 1)
				this.Odometer = stream.GetInt64();
			else
				this.Odometer = null;
			this.OdometerUpdatedOnSutc = stream.GetInt32();
		}

		/// <summary>
		/// Starts the counter at zero and lets each Write helper add to it through ref i; the
		/// returned total covers only these body fields, not Time.
		/// </summary>
		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteInt32(b, Version, ref i);
			WriteGuid(b, ExpenseId, ref i);
			// Example: Odometer = 52000 writes flag 1 and then the Int64 52000; Odometer = null
			// writes flag 0 alone, which is the case the reader maps back to null.
			if (Odometer != null)
			{
				WriteByte(b, 1, ref i);
				// The cast unwraps the nullable and is reached only in the non-null branch.
				WriteInt64(b, (long)Odometer, ref i);
			}
			else
				WriteByte(b, 0, ref i);
			WriteInt32(b, OdometerUpdatedOnSutc, ref i);

			return i;
		}
	}

	/// <summary>
	/// Int32 Version, Guid ExpenseId, Boolean IsPartialFillUp, Int32 IsPartialFillUpUpdatedOnSutc
	/// </summary>
	public class MessageTripBookExpenseIsPartialFillUpUpdated : Briveren.ServerBase.Messages.MessageRegularBase
	{
		public int Version { get; set; }
		public global::System.Guid ExpenseId { get; set; }
		public bool IsPartialFillUp { get; set; }
		/// <summary>
		/// Like the other stamps in these expense messages, it sits directly after the value it
		/// belongs to.
		/// </summary>
		public int IsPartialFillUpUpdatedOnSutc { get; set; }

		public override ushort SerializedType
		{
			// Next number in the expense sequence after 629.
			get { return 630; }
		}

		public MessageTripBookExpenseIsPartialFillUpUpdated()
		{

		}

		/// <summary>
		/// Same layout as the odometer message, but the value slot holds a plain Boolean, so no
		/// presence byte is read.
		/// </summary>
		public MessageTripBookExpenseIsPartialFillUpUpdated(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.Version = stream.GetInt32();
			this.ExpenseId = stream.GetGuid();
			this.IsPartialFillUp = stream.GetBool();
			this.IsPartialFillUpUpdatedOnSutc = stream.GetInt32();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteInt32(b, Version, ref i);
			WriteGuid(b, ExpenseId, ref i);
			// A bool is never null, so it is written directly with no flag, matching GetBool on
			// the reading side.
			WriteBool(b, IsPartialFillUp, ref i);
			WriteInt32(b, IsPartialFillUpUpdatedOnSutc, ref i);

			return i;
		}
	}

	/// <summary>
	/// Int32 Version, Guid ExpenseId, Boolean MissedPreviousFillUp, Int32 MissedPreviousFillUpUpdatedOnSutc
	/// </summary>
	public class MessageTripBookExpenseMissedPreviousFillUpUpdated : Briveren.ServerBase.Messages.MessageRegularBase
	{
		public int Version { get; set; }
		public global::System.Guid ExpenseId { get; set; }
		public bool MissedPreviousFillUp { get; set; }
		public int MissedPreviousFillUpUpdatedOnSutc { get; set; }

		public override ushort SerializedType
		{
			// Next number in the sequence, 631.
			get { return 631; }
		}

		public MessageTripBookExpenseMissedPreviousFillUpUpdated()
		{

		}

		public MessageTripBookExpenseMissedPreviousFillUpUpdated(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.Version = stream.GetInt32();
			this.ExpenseId = stream.GetGuid();
			// Read straight after the Guid with no flag, mirroring WriteBool in the writer.
			this.MissedPreviousFillUp = stream.GetBool();
			this.MissedPreviousFillUpUpdatedOnSutc = stream.GetInt32();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteInt32(b, Version, ref i);
			WriteGuid(b, ExpenseId, ref i);
			// Field order must stay Version, ExpenseId, value, stamp to match the constructor
			// above.
			WriteBool(b, MissedPreviousFillUp, ref i);
			WriteInt32(b, MissedPreviousFillUpUpdatedOnSutc, ref i);

			return i;
		}
	}

	/// <summary>
	/// Int32 Version, Guid ExpenseId, Int64 TotalCostBm, Int32 TotalCostBmUpdatedOnSutc, Double UnitCount, Int32 UnitCountUpdatedOnSutc, Double CostPerUnitDm, Int32 CostPerUnitDmUpdatedOnSutc
	/// </summary>
	public class MessageTripBookExpenseCostUpdated : Briveren.ServerBase.Messages.MessageRegularBase
	{
		public int Version { get; set; }
		public global::System.Guid ExpenseId { get; set; }
		/// <summary>
		/// Stored as Int64, while UnitCount and CostPerUnitDm are doubles, so the reader must call
		/// GetInt64 here and GetDouble for those two.
		/// </summary>
		public long TotalCostBm { get; set; }
		/// <summary>
		/// Each of the three values has its own stamp directly after it, so the body alternates
		/// value and Int32 stamp three times.
		/// </summary>
		public int TotalCostBmUpdatedOnSutc { get; set; }
		public double UnitCount { get; set; }
		public int UnitCountUpdatedOnSutc { get; set; }
		public double CostPerUnitDm { get; set; }
		public int CostPerUnitDmUpdatedOnSutc { get; set; }

		public override ushort SerializedType
		{
			get { return 632; }
		}

		public MessageTripBookExpenseCostUpdated()
		{

		}

		/// <summary>
		/// Reads eight fields after Time in the writer's order; swapping GetInt64 and GetDouble
		/// positions would misread the raw bytes, not just exchange values.
		/// </summary>
		public MessageTripBookExpenseCostUpdated(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.Version = stream.GetInt32();
			this.ExpenseId = stream.GetGuid();
			this.TotalCostBm = stream.GetInt64();
			this.TotalCostBmUpdatedOnSutc = stream.GetInt32();
			// UnitCount is read only after TotalCostBmUpdatedOnSutc; the interleaving of values
			// and stamps is part of the format.
			this.UnitCount = stream.GetDouble();
			this.UnitCountUpdatedOnSutc = stream.GetInt32();
			this.CostPerUnitDm = stream.GetDouble();
			this.CostPerUnitDmUpdatedOnSutc = stream.GetInt32();
		}

		/// <summary>
		/// Writes fixed-size fields only, with no presence flags, so the returned total does not
		/// depend on the values.
		/// </summary>
		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteInt32(b, Version, ref i);
			WriteGuid(b, ExpenseId, ref i);
			WriteInt64(b, TotalCostBm, ref i);
			WriteInt32(b, TotalCostBmUpdatedOnSutc, ref i);
			WriteDouble(b, UnitCount, ref i);
			WriteInt32(b, UnitCountUpdatedOnSutc, ref i);
			WriteDouble(b, CostPerUnitDm, ref i);
			WriteInt32(b, CostPerUnitDmUpdatedOnSutc, ref i);

			return i;
		}
	}

	/// <summary>
	/// Int32 Version, Guid ExpenseId, Int32 SpentOnSutc, Int32 SpentOnUpdatedOnSutc
	/// </summary>
	public class MessageTripBookExpenseSpentOnUpdated : Briveren.ServerBase.Messages.MessageRegularBase
	{
		public int Version { get; set; }
		public global::System.Guid ExpenseId { get; set; }
		/// <summary>
		/// SpentOnSutc is an Int32 like the stamps, so this body is four fixed-size fields with no
		/// flag.
		/// </summary>
		public int SpentOnSutc { get; set; }
		public int SpentOnUpdatedOnSutc { get; set; }

		public override ushort SerializedType
		{
			get { return 633; }
		}

		public MessageTripBookExpenseSpentOnUpdated()
		{

		}

		public MessageTripBookExpenseSpentOnUpdated(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.Version = stream.GetInt32();
			this.ExpenseId = stream.GetGuid();
			// Both Int32 values share a type, so exchanging their order in reader or writer would
			// go undetected and silently swap them.
			this.SpentOnSutc = stream.GetInt32();
			this.SpentOnUpdatedOnSutc = stream.GetInt32();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteInt32(b, Version, ref i);
			WriteGuid(b, ExpenseId, ref i);
			WriteInt32(b, SpentOnSutc, ref i);
			WriteInt32(b, SpentOnUpdatedOnSutc, ref i);

			return i;
		}
	}

	/// <summary>
	/// Int32 Version, Guid ExpenseId, String Note, Int32 NoteUpdatedOnSutc
	/// </summary>
	public class MessageTripBookExpenseNoteUpdated : Briveren.ServerBase.Messages.MessageRegularBase
	{
		public int Version { get; set; }
		public global::System.Guid ExpenseId { get; set; }
		/// <summary>
		/// Note may be null; a presence byte in the stream records that case.
		/// </summary>
		public string Note { get; set; }
		public int NoteUpdatedOnSutc { get; set; }

		public override ushort SerializedType
		{
			get { return 634; }
		}

		public MessageTripBookExpenseNoteUpdated()
		{

		}

		public MessageTripBookExpenseNoteUpdated(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.Version = stream.GetInt32();
			this.ExpenseId = stream.GetGuid();
			// Same flag rule as Odometer: only a byte equal to 1 makes a UTF-8 string follow, and
			// any other value leaves Note null.
			if (stream.GetByte() == 1)
				this.Note = stream.GetUtf8String();
			else
				this.Note = null;
			this.NoteUpdatedOnSutc = stream.GetInt32();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteInt32(b, Version, ref i);
			WriteGuid(b, ExpenseId, ref i);
			// An empty string is not null, so it still gets flag 1 and goes through
			// WriteUtf8String; only a null Note produces flag 0 with no string after it.
			if (Note != null)
			{
				WriteByte(b, 1, ref i);
				WriteUtf8String(b, Note, ref i);
			}
			else
				WriteByte(b, 0, ref i);
			WriteInt32(b, NoteUpdatedOnSutc, ref i);

			return i;
		}
	}

	/// <summary>
	/// Int32 Version, Guid ExpenseId, Boolean IsInTrash, Int32 IsInTrashUpdatedOnSutc
	/// </summary>
	public class MessageTripBookExpenseIsInTrashUpdated : Briveren.ServerBase.Messages.MessageRegularBase
	{
		public int Version { get; set; }
		public global::System.Guid ExpenseId { get; set; }
		public bool IsInTrash { get; set; }
		public int IsInTrashUpdatedOnSutc { get; set; }

		public override ushort SerializedType
		{
			// Last but three of the expense sequence, 635.
			get { return 635; }
		}

		public MessageTripBookExpenseIsInTrashUpdated()
		{

		}

		public MessageTripBookExpenseIsInTrashUpdated(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.Version = stream.GetInt32();
			this.ExpenseId = stream.GetGuid();
			// Plain Boolean with no presence flag, like IsPartialFillUp and MissedPreviousFillUp.
			this.IsInTrash = stream.GetBool();
			this.IsInTrashUpdatedOnSutc = stream.GetInt32();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteInt32(b, Version, ref i);
			WriteGuid(b, ExpenseId, ref i);
			WriteBool(b, IsInTrash, ref i);
			WriteInt32(b, IsInTrashUpdatedOnSutc, ref i);

			return i;
		}
	}

	/// <summary>
	/// Int32 Version, Int32 UpdatedOnSutc, Guid ExpenseId, Int32[] AttributeValues
	/// </summary>
	public class MessageTripBookSyncExpenseAttributesUpdated : Briveren.ServerBase.Messages.MessageRegularBase
	{
		public int Version { get; set; }
		/// <summary>
		/// Unlike the earlier expense messages, this one carries a single stamp for the whole
		/// message, placed before ExpenseId instead of after a value.
		/// </summary>
		public int UpdatedOnSutc { get; set; }
		public global::System.Guid ExpenseId { get; set; }
		/// <summary>
		/// The array is passed as-is to WriteIntArray and rebuilt by GetIntArray; its length
		/// encoding is left to those two helpers.
		/// </summary>
		public int[] AttributeValues { get; set; }

		public override ushort SerializedType
		{
			get { return 636; }
		}

		public MessageTripBookSyncExpenseAttributesUpdated()
		{

		}

		public MessageTripBookSyncExpenseAttributesUpdated(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.Version = stream.GetInt32();
			// The order is Version, UpdatedOnSutc, then ExpenseId, which differs from the messages
			// above where ExpenseId follows Version directly.
			this.UpdatedOnSutc = stream.GetInt32();
			this.ExpenseId = stream.GetGuid();
			this.AttributeValues = stream.GetIntArray();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteInt32(b, Version, ref i);
			WriteInt32(b, UpdatedOnSutc, ref i);
			WriteGuid(b, ExpenseId, ref i);
			WriteIntArray(b, AttributeValues, ref i);

			return i;
		}
	}

	/// <summary>
	/// Int32 Version, Int32 UpdatedOnSutc, Guid ExpenseId, Guid SpentByAccountId, Int32 SpentByAccountIdUpdatedOnSutc
	/// </summary>
	public class MessageTripBookSyncExpenseSpentByUpdated : Briveren.ServerBase.Messages.MessageRegularBase
	{
		public int Version { get; set; }
		public int UpdatedOnSutc { get; set; }
		public global::System.Guid ExpenseId { get; set; }
		/// <summary>
		/// Same Guid type as ExpenseId, so the order ExpenseId then SpentByAccountId is the only
		/// thing that tells the two apart on the wire.
		/// </summary>
		public global::System.Guid SpentByAccountId { get; set; }
		public int SpentByAccountIdUpdatedOnSutc { get; set; }

		public override ushort SerializedType
		{
			get { return 637; }
		}

		public MessageTripBookSyncExpenseSpentByUpdated()
		{

		}

		public MessageTripBookSyncExpenseSpentByUpdated(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			// Reads the message-wide stamp, two Guids and then a second stamp that belongs to
			// SpentByAccountId.
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.Version = stream.GetInt32();
			this.UpdatedOnSutc = stream.GetInt32();
			this.ExpenseId = stream.GetGuid();
			this.SpentByAccountId = stream.GetGuid();
			this.SpentByAccountIdUpdatedOnSutc = stream.GetInt32();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteInt32(b, Version, ref i);
			WriteInt32(b, UpdatedOnSutc, ref i);
			WriteGuid(b, ExpenseId, ref i);
			WriteGuid(b, SpentByAccountId, ref i);
			WriteInt32(b, SpentByAccountIdUpdatedOnSutc, ref i);

			return i;
		}
	}

	/// <summary>
	/// Int32 Version, Int32 UpdatedOnSutc, Guid ExpenseId, Nullable&lt;Double&gt; LitersSinceLastFullTank, Nullable&lt;Int32&gt; DistanceSinceLastFullTank, Nullable&lt;Int32&gt; DistanceSinceLastFillUp, Nullable&lt;Int64&gt; TotalCostSinceLastFullTankBm
	/// </summary>
	public class MessageTripBookSyncPrecalculatedConsumptionColumnsUpdated : Briveren.ServerBase.Messages.MessageRegularBase
	{
		/// <summary>
		/// This message ends with four nullable fields, each behind its own presence byte.
		/// </summary>
		public int Version { get; set; }
		public int UpdatedOnSutc { get; set; }
		public global::System.Guid ExpenseId { get; set; }
		public global::System.Nullable<double> LitersSinceLastFullTank { get; set; }
		public global::System.Nullable<int> DistanceSinceLastFullTank { get; set; }
		public global::System.Nullable<int> DistanceSinceLastFillUp { get; set; }
		public global::System.Nullable<long> TotalCostSinceLastFullTankBm { get; set; }

		public override ushort SerializedType
		{
			get { return 638; }
		}

		public MessageTripBookSyncPrecalculatedConsumptionColumnsUpdated()
		{

		}

		public MessageTripBookSyncPrecalculatedConsumptionColumnsUpdated(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.Version = stream.GetInt32();
			this.UpdatedOnSutc = stream.GetInt32();
			this.ExpenseId = stream.GetGuid();
			// Each of the four flags is read independently, so any combination of present and null
			// values can occur; the reader must consume the flags in the writer's order.
			if (stream.GetByte() == 1)
				this.LitersSinceLastFullTank = stream.GetDouble();
			else
				this.LitersSinceLastFullTank = null;
			if (stream.GetByte() == 1)
				this.DistanceSinceLastFullTank = stream.GetInt32();
			else
				this.DistanceSinceLastFullTank = null;
			if (stream.GetByte() == 1)
				this.DistanceSinceLastFillUp = stream.GetInt32();
			else
				this.DistanceSinceLastFillUp = null;
			if (stream.GetByte() == 1)
				this.TotalCostSinceLastFullTankBm = stream.GetInt64();
			else
				this.TotalCostSinceLastFullTankBm = null;
		}

		/// <summary>
		/// Example: only DistanceSinceLastFillUp set to 140 writes flag 0, flag 0, flag 1 with
		/// Int32 140, then flag 0.
		/// </summary>
		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteInt32(b, Version, ref i);
			WriteInt32(b, UpdatedOnSutc, ref i);
			WriteGuid(b, ExpenseId, ref i);
			if (LitersSinceLastFullTank != null)
			{
				WriteByte(b, 1, ref i);
				WriteDouble(b, (double)LitersSinceLastFullTank, ref i);
			}
			else
				WriteByte(b, 0, ref i);
			// Both distance fields are Int32 and sit next to each other, so keeping their order
			// fixed is the only thing that keeps them apart.
			if (DistanceSinceLastFullTank != null)
			{
				WriteByte(b, 1, ref i);
				WriteInt32(b, (int)DistanceSinceLastFullTank, ref i);
			}
			else
				WriteByte(b, 0, ref i);
			if (DistanceSinceLastFillUp != null)
			{
				WriteByte(b, 1, ref i);
				WriteInt32(b, (int)DistanceSinceLastFillUp, ref i);
			}
			else
				WriteByte(b, 0, ref i);
			if (TotalCostSinceLastFullTankBm != null)
			{
				WriteByte(b, 1, ref i);
				WriteInt64(b, (long)TotalCostSinceLastFullTankBm, ref i);
			}
			else
				WriteByte(b, 0, ref i);

			return i;
		}
	}

	/// <summary>
	/// Int32 CurrencySettingsChangedOnSutc, Byte MoneyNumberFormatId, Byte CurrencyFormatId, String CurrencySymbol
	/// </summary>
	public class MessageCompanySettingsUpdated : Briveren.ServerBase.Messages.MessageRegularBase
	{
		/// <summary>
		/// This message has no Version or ExpenseId; its first body field is this stamp.
		/// </summary>
		public int CurrencySettingsChangedOnSutc { get; set; }
		public byte MoneyNumberFormatId { get; set; }
		public byte CurrencyFormatId { get; set; }
		public string CurrencySymbol { get; set; }

		public override ushort SerializedType
		{
			// 800 lies outside the expense range 629 to 638.
			get { return 800; }
		}

		public MessageCompanySettingsUpdated()
		{

		}

		public MessageCompanySettingsUpdated(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.CurrencySettingsChangedOnSutc = stream.GetInt32();
			this.MoneyNumberFormatId = stream.GetByte();
			this.CurrencyFormatId = stream.GetByte();
			// Unlike Note, CurrencySymbol has no presence byte, so the reader always calls
			// GetUtf8String here.
			this.CurrencySymbol = stream.GetUtf8String();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteInt32(b, CurrencySettingsChangedOnSutc, ref i);
			WriteByte(b, MoneyNumberFormatId, ref i);
			WriteByte(b, CurrencyFormatId, ref i);
			// Written without a null check, so how a null CurrencySymbol is encoded depends on
			// WriteUtf8String.
			WriteUtf8String(b, CurrencySymbol, ref i);

			return i;
		}
	}

	/// <summary>
	/// Boolean ContainerDecodedOk, Boolean IsSessionValid, Dictionary&lt;Int32,Int32&gt; MyIntSyncParameters
	/// </summary>
	public class MessageResponseBriverenGeneric : Briveren.ServerBase.Messages.MessageResponseBase
	{
		/// <summary>
		/// This class derives from MessageResponseBase and reads no RequestId, unlike the Responded
		/// classes below.
		/// </summary>
		public bool ContainerDecodedOk { get; set; }
		public bool IsSessionValid { get; set; }
		public global::System.Collections.Generic.Dictionary<int, int> MyIntSyncParameters { get; set; }

		public override ushort SerializedType
		{
			// 10000 is the largest non-Responded number here and lies outside the expense and
			// request ranges.
			get { return 10000; }
		}

		public MessageResponseBriverenGeneric()
		{

		}

		public MessageResponseBriverenGeneric(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.ContainerDecodedOk = stream.GetBool();
			this.IsSessionValid = stream.GetBool();
			// The dictionary's entry count and layout are handled by GetDictionaryInt32Int32 and
			// its writer counterpart.
			this.MyIntSyncParameters = stream.GetDictionaryInt32Int32();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteBool(b, ContainerDecodedOk, ref i);
			WriteBool(b, IsSessionValid, ref i);
			// The two Booleans come before the dictionary, so the reader must take both before the
			// map.
			WriteDictionaryInt32Int32(b, MyIntSyncParameters, ref i);

			return i;
		}
	}

	/// <summary>
	/// Declares no fields of its own; its body is just the inherited RequestId.
	/// </summary>
	public class MessageRequestMyTrackGroupsFromNow : Briveren.ServerBase.Messages.MessageRequestBase
	{

		public override ushort SerializedType
		{
			// Request numbers in this document run from 2000 to 2005, one per request class.
			get { return 2000; }
		}

		public MessageRequestMyTrackGroupsFromNow()
		{

		}

		/// <summary>
		/// Reads Time, then the inherited RequestId, which is the whole body.
		/// </summary>
		public MessageRequestMyTrackGroupsFromNow(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.RequestId = stream.GetGuid();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			// RequestId is the only field written, so a reader expecting more would run past the
			// body.
			WriteGuid(b, RequestId, ref i);

			return i;
		}
	}

	/// <summary>
	/// Counterpart of the request above with the same body: only RequestId.
	/// </summary>
	public class MessageRequestMyTrackGroupsFromNowResponded : Briveren.ServerBase.Messages.MessageRequestRespondedBase
	{

		public override ushort SerializedType
		{
			// 34768 equals 2000 + 32768. The same offset holds for all six request and Responded
			// pairs here, so every Responded number has the top bit of its ushort set.
			get { return 34768; }
		}

		public MessageRequestMyTrackGroupsFromNowResponded()
		{

		}

		public MessageRequestMyTrackGroupsFromNowResponded(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			// Same read order as the request, so both sides of the pair share one layout.
			this.RequestId = stream.GetGuid();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteGuid(b, RequestId, ref i);

			return i;
		}
	}

	/// <summary>
	/// Int32 ToTimeSutc, Int32 Count
	/// </summary>
	public class MessageRequestMyTrackGroups : Briveren.ServerBase.Messages.MessageRequestBase
	{
		/// <summary>
		/// ToTimeSutc and Count are both Int32 and follow RequestId in that order.
		/// </summary>
		public int ToTimeSutc { get; set; }
		public int Count { get; set; }

		public override ushort SerializedType
		{
			get { return 2001; }
		}

		public MessageRequestMyTrackGroups()
		{

		}

		public MessageRequestMyTrackGroups(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.RequestId = stream.GetGuid();
			// Read after RequestId, in the same order as the writer below.
			this.ToTimeSutc = stream.GetInt32();
			this.Count = stream.GetInt32();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			// RequestId leads every request body here, ahead of the message's own fields.
			WriteGuid(b, RequestId, ref i);
			WriteInt32(b, ToTimeSutc, ref i);
			WriteInt32(b, Count, ref i);

			return i;
		}
	}

	/// <summary>
	/// Int32 ToTimeSutc, Int32 Count
	/// </summary>
	public class MessageRequestMyTrackGroupsResponded : Briveren.ServerBase.Messages.MessageRequestRespondedBase
	{
		/// <summary>
		/// Carries the same two fields as the request, in the same order.
		/// </summary>
		public int ToTimeSutc { get; set; }
		public int Count { get; set; }

		public override ushort SerializedType
		{
			// 2001 + 32768 = 34769, following the pairing offset.
			get { return 34769; }
		}

		public MessageRequestMyTrackGroupsResponded()
		{

		}

		public MessageRequestMyTrackGroupsResponded(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.RequestId = stream.GetGuid();
			// Reads the request's fields back in the same order, after Time and RequestId.
			this.ToTimeSutc = stream.GetInt32();
			this.Count = stream.GetInt32();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteGuid(b, RequestId, ref i);
			WriteInt32(b, ToTimeSutc, ref i);
			WriteInt32(b, Count, ref i);

			return i;
		}
	}

	/// <summary>
	/// Guid TrackGroupId, Boolean IsShareRequest
	/// </summary>
	public class MessageRequestTrackGroupSharingChange : Briveren.ServerBase.Messages.MessageRequestBase
	{
		public global::System.Guid TrackGroupId { get; set; }
		/// <summary>
		/// The Boolean follows the Guid with no presence flag.
		/// </summary>
		public bool IsShareRequest { get; set; }

		public override ushort SerializedType
		{
			// Third request number, 2002.
			get { return 2002; }
		}

		public MessageRequestTrackGroupSharingChange()
		{

		}

		public MessageRequestTrackGroupSharingChange(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.RequestId = stream.GetGuid();
			this.TrackGroupId = stream.GetGuid();
			// Read after TrackGroupId; the Guid must come first to match the writer.
			this.IsShareRequest = stream.GetBool();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteGuid(b, RequestId, ref i);
			WriteGuid(b, TrackGroupId, ref i);
			WriteBool(b, IsShareRequest, ref i);

			return i;
		}
	}

	/// <summary>
	/// Guid TrackGroupId, Boolean IsShareRequest
	/// </summary>
	public class MessageRequestTrackGroupSharingChangeResponded : Briveren.ServerBase.Messages.MessageRequestRespondedBase
	{
		public global::System.Guid TrackGroupId { get; set; }
		public bool IsShareRequest { get; set; }

		public override ushort SerializedType
		{
			// 2002 + 32768 = 34770.
			get { return 34770; }
		}

		public MessageRequestTrackGroupSharingChangeResponded()
		{

		}

		public MessageRequestTrackGroupSharingChangeResponded(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.RequestId = stream.GetGuid();
			this.TrackGroupId = stream.GetGuid();
			// The layout mirrors the request: RequestId, TrackGroupId, then the Boolean.
			this.IsShareRequest = stream.GetBool();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteGuid(b, RequestId, ref i);
			WriteGuid(b, TrackGroupId, ref i);
			WriteBool(b, IsShareRequest, ref i);

			return i;
		}
	}

	/// <summary>
	/// Another request with no fields beyond the inherited RequestId.
	/// </summary>
	public class MessageRequestAllMyExpenses : Briveren.ServerBase.Messages.MessageRequestBase
	{

		public override ushort SerializedType
		{
			// Fourth request number, 2003.
			get { return 2003; }
		}

		public MessageRequestAllMyExpenses()
		{

		}

		public MessageRequestAllMyExpenses(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.RequestId = stream.GetGuid();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteGuid(b, RequestId, ref i);

			return i;
		}
	}

	public class MessageRequestAllMyExpensesResponded : Briveren.ServerBase.Messages.MessageRequestRespondedBase
	{

		public override ushort SerializedType
		{
			// 2003 + 32768 = 34771.
			get { return 34771; }
		}

		public MessageRequestAllMyExpensesResponded()
		{

		}

		public MessageRequestAllMyExpensesResponded(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			// Only Time and RequestId are read, as in the other fieldless pairs.
			this.RequestId = stream.GetGuid();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteGuid(b, RequestId, ref i);

			return i;
		}
	}

	/// <summary>
	/// Guid ExpenseId
	/// </summary>
	public class MessageRequestUpdateMeWithConsumptionForExpense : Briveren.ServerBase.Messages.MessageRequestBase
	{
		/// <summary>
		/// The single Guid after RequestId in this request's body.
		/// </summary>
		public global::System.Guid ExpenseId { get; set; }

		public override ushort SerializedType
		{
			// Fifth request number, 2004.
			get { return 2004; }
		}

		public MessageRequestUpdateMeWithConsumptionForExpense()
		{

		}

		public MessageRequestUpdateMeWithConsumptionForExpense(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.RequestId = stream.GetGuid();
			// Two Guids in a row: RequestId first, then ExpenseId; reversing the order would swap
			// them silently.
			this.ExpenseId = stream.GetGuid();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteGuid(b, RequestId, ref i);
			WriteGuid(b, ExpenseId, ref i);

			return i;
		}
	}

	/// <summary>
	/// Guid ExpenseId
	/// </summary>
	public class MessageRequestUpdateMeWithConsumptionForExpenseResponded : Briveren.ServerBase.Messages.MessageRequestRespondedBase
	{
		public global::System.Guid ExpenseId { get; set; }

		public override ushort SerializedType
		{
			// 2004 + 32768 = 34772.
			get { return 34772; }
		}

		public MessageRequestUpdateMeWithConsumptionForExpenseResponded()
		{

		}

		public MessageRequestUpdateMeWithConsumptionForExpenseResponded(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.RequestId = stream.GetGuid();
			// Mirrors the request's order, RequestId then ExpenseId.
			this.ExpenseId = stream.GetGuid();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteGuid(b, RequestId, ref i);
			WriteGuid(b, ExpenseId, ref i);

			return i;
		}
	}

	/// <summary>
	/// Int32 AssetId, Int32 VehicleServiceAttributeValueId
	/// </summary>
	public class MessageRequestUpdateMyVehicleServiceSchedule : Briveren.ServerBase.Messages.MessageRequestBase
	{
		public int AssetId { get; set; }
		/// <summary>
		/// Two Int32 fields follow RequestId, AssetId first.
		/// </summary>
		public int VehicleServiceAttributeValueId { get; set; }

		public override ushort SerializedType
		{
			// Sixth and last request number, 2005.
			get { return 2005; }
		}

		public MessageRequestUpdateMyVehicleServiceSchedule()
		{

		}

		public MessageRequestUpdateMyVehicleServiceSchedule(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.RequestId = stream.GetGuid();
			// AssetId and VehicleServiceAttributeValueId share a type, so their read order must
			// match the writer exactly.
			this.AssetId = stream.GetInt32();
			this.VehicleServiceAttributeValueId = stream.GetInt32();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			WriteGuid(b, RequestId, ref i);
			WriteInt32(b, AssetId, ref i);
			WriteInt32(b, VehicleServiceAttributeValueId, ref i);

			return i;
		}
	}

	/// <summary>
	/// Int32 AssetId, Int32 VehicleServiceAttributeValueId
	/// </summary>
	public class MessageRequestUpdateMyVehicleServiceScheduleResponded : Briveren.ServerBase.Messages.MessageRequestRespondedBase
	{
		public int AssetId { get; set; }
		public int VehicleServiceAttributeValueId { get; set; }

		public override ushort SerializedType
		{
			// 2005 + 32768 = 34773, closing the six pairs.
			get { return 34773; }
		}

		public MessageRequestUpdateMyVehicleServiceScheduleResponded()
		{

		}

		public MessageRequestUpdateMyVehicleServiceScheduleResponded(Briveren.ServerBase.Messages.SerializedStream stream, int messageBodyLength)
		{
			int i = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			this.RequestId = stream.GetGuid();
			// Same layout as the request: RequestId, AssetId, VehicleServiceAttributeValueId.
			this.AssetId = stream.GetInt32();
			this.VehicleServiceAttributeValueId = stream.GetInt32();
		}

		protected override int WriteMessageBodyToBinaryWriter(global::System.IO.BinaryWriter b)
		{
			int i = 0;

			// The last pair keeps the same rule as the others: RequestId first, then the message's
			// own fields.
			WriteGuid(b, RequestId, ref i);
			WriteInt32(b, AssetId, ref i);
			WriteInt32(b, VehicleServiceAttributeValueId, ref i);

			return i;
		}
	}
}
#pragma warning restore 1591
