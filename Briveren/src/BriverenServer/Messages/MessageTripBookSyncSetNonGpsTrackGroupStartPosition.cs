/*
 * Carries the start position of a non-GPS track group as message type 623, in the same position
 * layout that the end-position message uses. The full fixed sequence of position fields is written
 * and read whether or not IsPositionNull is set, and only Altitude is optional, behind a 1/0
 * presence byte. Changing the order or width of any field on one side alone would misplace every
 * field after it.
 */
using System;
using System.IO;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
	public class MessageTripBookSyncSetNonGpsTrackGroupStartPosition : MessageRegularBase
	{
		public override ushort SerializedType { get { return 623; } }

		public int Version { get; set; } // Version number of the message content contract. Initial version is 0
		public Guid TrackGroupId { get; set; }
		public int UpdatedOnSutc { get; set; }

		/// <summary>
		/// IsPositionNull travels together with the other values. They are still sent when it is
		/// true, so the receiver must check this flag itself.
		/// </summary>
		public bool IsPositionNull { get; set; }
		public int RecordedOnSutc { get; set; }
		public int X { get; set; }
		public int Y { get; set; }
		/// <summary>
		/// The declared widths set the ranges: Speed 0 to 65535, the accuracy, signal, connectivity
		/// and battery bytes 0 to 255, and the FromStart counters unsigned 32-bit.
		/// </summary>
		public ushort Speed { get; set; }
		public short? Altitude { get; set; }
		public byte HorizontalAccuracy { get; set; }
		public byte VerticalAccuracy { get; set; }
		public byte GSMSignal { get; set; }
		public uint DistanceFromStart { get; set; }
		public uint DurationFromStart { get; set; }
		public byte InternetConnectivity { get; set; }
		public byte BatteryStatus { get; set; }

		public MessageTripBookSyncSetNonGpsTrackGroupStartPosition()
			: base()
		{
		}

		/// <summary>
		/// Reads Time first, then every body field in the order the writer emits them.
		/// </summary>
		public MessageTripBookSyncSetNonGpsTrackGroupStartPosition(SerializedStream stream, int messageBodyLength)
		{
			int posAfterHeader = stream.GetCurrentPosition();

			Time = stream.GetInt32();
			Version = stream.GetInt32();
			TrackGroupId = stream.GetGuid();
			UpdatedOnSutc = stream.GetInt32();

			IsPositionNull = stream.GetBool();
			RecordedOnSutc = stream.GetInt32();
			X = stream.GetInt32();
			Y = stream.GetInt32();
			Speed = stream.GetUInt16();
			// Flag 1 reads an Int16 Altitude. Any other byte leaves it null, and the next byte
			// becomes HorizontalAccuracy.
			if (stream.GetByte() == 1) Altitude = stream.GetInt16();
			HorizontalAccuracy = stream.GetByte();
			VerticalAccuracy = stream.GetByte();
			GSMSignal = stream.GetByte();
			DistanceFromStart = stream.GetUInt32();
			DurationFromStart = stream.GetUInt32();
			InternetConnectivity = stream.GetByte();
			BatteryStatus = stream.GetByte();
		}

		/// <summary>
		/// Writes the body starting with Version and returns the posAfterHeader counter after it
		/// has passed through every helper.
		/// </summary>
		protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
		{
			int posAfterHeader = 0;

			WriteInt32(b, Version, ref posAfterHeader);
			WriteGuid(b, TrackGroupId, ref posAfterHeader);
			WriteInt32(b, UpdatedOnSutc, ref posAfterHeader);

			WriteBool(b, IsPositionNull, ref posAfterHeader);
			WriteInt32(b, RecordedOnSutc, ref posAfterHeader);
			WriteInt32(b, X, ref posAfterHeader);
			WriteInt32(b, Y, ref posAfterHeader);
			WriteUInt16(b, Speed, ref posAfterHeader);
			// A null Altitude is sent as a single 0 byte. An altitude of 120 is sent as 1,
			// followed by the Int16 120.
			if (Altitude.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteInt16(b, Altitude.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			WriteByte(b, HorizontalAccuracy, ref posAfterHeader);
			WriteByte(b, VerticalAccuracy, ref posAfterHeader);
			WriteByte(b, GSMSignal, ref posAfterHeader);
			WriteUInt32(b, DistanceFromStart, ref posAfterHeader);
			WriteUInt32(b, DurationFromStart, ref posAfterHeader);
			WriteByte(b, InternetConnectivity, ref posAfterHeader);
			WriteByte(b, BatteryStatus, ref posAfterHeader);

			return posAfterHeader;
		}
	}
}
