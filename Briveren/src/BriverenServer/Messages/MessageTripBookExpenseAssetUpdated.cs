/*
 * Carries a change to the asset linked to an expense, as message type 628. The stream constructor
 * reads Time and then the same fields, in the same order, that WriteMessageBodyToBinaryWriter
 * writes. The nullable AssetId travels as a presence byte, followed by the value only when it is
 * set.
 */
using System;
using System.IO;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
	public class MessageTripBookExpenseAssetUpdated : MessageRegularBase
	{
		public override ushort SerializedType { get { return 628; } }

		public int Version { get; set; } // Version number of the message contract. Initial version is 0
		public Guid ExpenseId { get; set; }
		public int? AssetId { get; set; }
		public int AssetUpdatedOnSutc { get; set; }

		public MessageTripBookExpenseAssetUpdated()
			: base()
		{
		}

		public MessageTripBookExpenseAssetUpdated(SerializedStream stream, int messageBodyLength)
		{
			int posAfterHeader = stream.GetCurrentPosition();

			Time = stream.GetInt32();
			Version = stream.GetInt32();
			ExpenseId = stream.GetGuid();
			// Only a flag byte of exactly 1 reads an int. Any other byte leaves AssetId null, and
			// the next Int32 is read as AssetUpdatedOnSutc.
			if (stream.GetByte() == 1) AssetId = stream.GetInt32();
			AssetUpdatedOnSutc = stream.GetInt32();
		}

		protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
		{
			int posAfterHeader = 0;

			WriteInt32(b, Version, ref posAfterHeader);
			WriteGuid(b, ExpenseId, ref posAfterHeader);
			// With AssetId 42 this writes 1 then 42. With null it writes 0 alone.
			if (AssetId.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteInt32(b, AssetId.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			WriteInt32(b, AssetUpdatedOnSutc, ref posAfterHeader);

			return posAfterHeader;
		}

	}
}
