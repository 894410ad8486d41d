/*
 * Carries the start address of a non-GPS track group as message type 624, with the same long,
 * short and serialized reverse-geocoding strings used for the end address. Version, TrackGroupId
 * and one UpdatedOnSutc covering all three strings come first. Each string follows behind a 1/0
 * presence byte, read and written in the same order. Because the body layout matches the
 * end-geocoding message exactly, the type id is the only thing separating start from end.
 */
using System;
using System.IO;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
	public class MessageTripBookSyncSetNonGpsTrackGroupStartGeocoding : MessageRegularBase
	{
		public override ushort SerializedType { get { return 624; } }

		public int Version { get; set; } // Version number of the message content contract. Initial version is 0
		public Guid TrackGroupId { get; set; }
		public int UpdatedOnSutc { get; set; }

		public string LongAddress { get; set; }
		public string ShortAddress { get; set; }
		public string SerializedReverseGeocoding { get; set; }

		public MessageTripBookSyncSetNonGpsTrackGroupStartGeocoding()
			: base()
		{
		}

		public MessageTripBookSyncSetNonGpsTrackGroupStartGeocoding(SerializedStream stream, int messageBodyLength)
		{
			int posAfterHeader = stream.GetCurrentPosition();

			Time = stream.GetInt32();
			Version = stream.GetInt32();
			TrackGroupId = stream.GetGuid();
			UpdatedOnSutc = stream.GetInt32();

			// Only a flag of exactly 1 reads a string. Any other byte leaves the address null, and
			// the next byte is treated as the following flag.
			if (stream.GetByte() == 1) LongAddress = stream.GetUtf8String();
			if (stream.GetByte() == 1) ShortAddress = stream.GetUtf8String();
			if (stream.GetByte() == 1) SerializedReverseGeocoding = stream.GetUtf8String();
		}

		protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
		{
			int posAfterHeader = 0;

			WriteInt32(b, Version, ref posAfterHeader);
			WriteGuid(b, TrackGroupId, ref posAfterHeader);
			WriteInt32(b, UpdatedOnSutc, ref posAfterHeader);

			// Null addresses cost one 0 byte each. An empty string takes the flag-1 branch and is
			// still written.
			if (LongAddress != null) { WriteByte(b, 1, ref posAfterHeader); WriteUtf8String(b, LongAddress, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			if (ShortAddress != null) { WriteByte(b, 1, ref posAfterHeader); WriteUtf8String(b, ShortAddress, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			if (SerializedReverseGeocoding != null) { WriteByte(b, 1, ref posAfterHeader); WriteUtf8String(b, SerializedReverseGeocoding, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }

			return posAfterHeader;
		}
	}
}
