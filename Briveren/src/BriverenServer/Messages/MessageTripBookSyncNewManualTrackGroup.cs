/*
 * Serializes a manually entered track group for trip-book sync as message type 622, and reads it
 * back from a SerializedStream. The constructor and WriteMessageBodyToBinaryWriter walk the same
 * field list in the same order, with Time read before the body. Nullable numbers and the two
 * custom addresses use a 1/0 presence byte, while Name and AttributeValues are written without
 * one. The trailing place ids, coordinates and track length are each optional on their own, so any
 * subset of them can be present.
 */
using System;
using System.IO;
using Briveren.CloudPlatform;
using Briveren.Data.General;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
	public class MessageTripBookSyncNewManualTrackGroup : MessageRegularBase
	{
		public override ushort SerializedType { get { return 622; } }

		public int Version { get; set; } // Version number of the message content contract. Initial version is 0
		public long InstallationId { get; set; }
		public PlatformInfo Platform { get; set; } // apple or android
		public Guid TrackGroupId { get; set; }
		public TrackOrigin TrackOrigin { get; set; } // status of the track: inProgress, offline, recovered, ignore, manualAfterTracking
		public int? AssetId { get; set; }
		public int StartedOnSutc { get; set; }
		public int FinishedOnSutc { get; set; }
		public long? OdometerStart { get; set; } // in meters
		public long? OdometerEnd { get; set; } // in meters
		public string Name { get; set; }
		public Permission Permission { get; set; }
		public string CustomAddressFrom { get; set; }
		public string CustomAddressTo { get; set; }
		public int[] AttributeValues { get; set; }

		public int? PlaceIdFrom { get; set; }
		public int? PlaceIdTo { get; set; }
		public int? XFrom { get; set; }
		public int? YFrom { get; set; }
		public int? XTo { get; set; }
		public int? YTo { get; set; }
		public int? TrackLength { get; set; } // in meters

		public MessageTripBookSyncNewManualTrackGroup()
			: base()
		{
		}

		/// <summary>
		/// Rebuilds the message by reading Time and then each body field in writer order. One read
		/// of the wrong width or at the wrong step would shift every field after it.
		/// </summary>
		public MessageTripBookSyncNewManualTrackGroup(SerializedStream stream, int messageBodyLength)
		{
			int posAfterHeader = stream.GetCurrentPosition();

			Time = stream.GetInt32();
			Version = stream.GetInt32();
			InstallationId = stream.GetInt64();
			// Platform and Permission are single bytes, while TrackOrigin is a full Int32. Reader
			// and writer must use the same width for each of them.
			Platform = (PlatformInfo)stream.GetByte();
			TrackGroupId = stream.GetGuid();
			TrackOrigin = (TrackOrigin)stream.GetInt32();
			if (stream.GetByte() == 1) AssetId = stream.GetInt32();
			StartedOnSutc = stream.GetInt32();
			FinishedOnSutc = stream.GetInt32();
			// The two odometer readings are flagged independently, so a start value can arrive
			// without an end value.
			if (stream.GetByte() == 1) OdometerStart = stream.GetInt64();
			if (stream.GetByte() == 1) OdometerEnd = stream.GetInt64();
			// Name is read without checking a flag, unlike the custom addresses below, because the
			// writer emits it with no presence byte.
			Name = stream.GetUtf8String();
			Permission = (Permission)stream.GetByte();
			if (stream.GetByte() == 1) CustomAddressFrom = stream.GetUtf8String();
			if (stream.GetByte() == 1) CustomAddressTo = stream.GetUtf8String();
			AttributeValues = stream.GetIntArray();

			// Each of the seven trailing values has its own flag. For example, PlaceIdFrom 17 with
			// the rest null reads 1 and 17, then six single 0 bytes.
			if (stream.GetByte() == 1) PlaceIdFrom = stream.GetInt32();
			if (stream.GetByte() == 1) PlaceIdTo = stream.GetInt32();
			// X and Y are flagged separately, so XFrom may arrive without YFrom. Nothing here
			// requires the two coordinates of a point to appear together.
			if (stream.GetByte() == 1) XFrom = stream.GetInt32();
			if (stream.GetByte() == 1) YFrom = stream.GetInt32();
			if (stream.GetByte() == 1) XTo = stream.GetInt32();
			if (stream.GetByte() == 1) YTo = stream.GetInt32();
			if (stream.GetByte() == 1) TrackLength = stream.GetInt32();
		}

		/// <summary>
		/// Writes the body in the same order the stream constructor reads it. The posAfterHeader
		/// counter starts at 0, is threaded by reference through each helper, and is returned.
		/// </summary>
		protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
		{
			int posAfterHeader = 0;

			WriteInt32(b, Version, ref posAfterHeader);
			WriteInt64(b, InstallationId, ref posAfterHeader);
			// The (byte) cast keeps only the low 8 bits of Platform. Permission is narrowed the
			// same way a few steps later.
			WriteByte(b, (byte)Platform, ref posAfterHeader);
			WriteGuid(b, TrackGroupId, ref posAfterHeader);
			// TrackOrigin keeps its full int value here, matching GetInt32 in the reader.
			WriteInt32(b, (int)TrackOrigin, ref posAfterHeader);
			if (AssetId.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteInt32(b, AssetId.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			WriteInt32(b, StartedOnSutc, ref posAfterHeader);
			WriteInt32(b, FinishedOnSutc, ref posAfterHeader);
			if (OdometerStart.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteInt64(b, OdometerStart.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			if (OdometerEnd.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteInt64(b, OdometerEnd.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			// There is no presence byte for Name, so the reader always expects a string at this
			// position.
			WriteUtf8String(b, Name, ref posAfterHeader);
			WriteByte(b, (byte)Permission, ref posAfterHeader);
			// A null custom address is sent as 0 alone. An empty string takes the flag-1 branch
			// and is sent as a string.
			if (CustomAddressFrom != null) { WriteByte(b, 1, ref posAfterHeader); WriteUtf8String(b, CustomAddressFrom, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			if (CustomAddressTo != null) { WriteByte(b, 1, ref posAfterHeader); WriteUtf8String(b, CustomAddressTo, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			WriteIntArray(b, AttributeValues, ref posAfterHeader);

			if (PlaceIdFrom.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteInt32(b, PlaceIdFrom.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			if (PlaceIdTo.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteInt32(b, PlaceIdTo.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }

			if (XFrom.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteInt32(b, XFrom.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			if (YFrom.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteInt32(b, YFrom.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			if (XTo.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteInt32(b, XTo.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }
			if (YTo.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteInt32(b, YTo.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }

			// TrackLength is the last field. Anything appended after it must also be read after
			// TrackLength in the constructor.
			if (TrackLength.HasValue) { WriteByte(b, 1, ref posAfterHeader); WriteInt32(b, TrackLength.Value, ref posAfterHeader); } else { WriteByte(b, 0, ref posAfterHeader); }

			return posAfterHeader;
		}
	}
}
