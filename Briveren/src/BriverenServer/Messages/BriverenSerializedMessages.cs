/*
 * Defines binary message types for syncing tracks, track groups and live tracking status. Each
 * class pairs a constructor that reads its fields from a SerializedStream with an override that
 * writes them to a BinaryWriter, and the two must list the same fields in the same order with the
 * same widths. Optional values use a one-byte presence flag: 1 means a value follows, and any
 * other byte leaves the property null. Each reader first takes an Int32 into Time, but each writer
 * starts with the first body field. The writer returns the running position counted by the Write
 * helpers.
 */
using System;
using System.IO;
using Briveren.CloudPlatform;
using Briveren.Data.General;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
	/// <summary>
	/// Describes one closed track: its identifiers, start and end points with addresses and
	/// odometer readings, timing, speed and altitude statistics, and a bounding box. Many fields
	/// are nullable and travel behind presence flags, so the wire layout changes with which values
	/// are set.
	/// </summary>
	public class MessageTripBookSyncTrackClosed : MessageRegularBase
	{
		public int Version { get; set; }
		public long ServerTrackId { get; set; }
		public int? ClientTrackId { get; set; }
		public long InstallationId { get; set; }
		public PlatformInfo Platform { get; set; }
		public Guid TrackGroupId { get; set; }
		public TrackOrigin TrackOrigin { get; set; }
		public int? AssetId { get; set; }
		public CutReason EndCutReason { get; set; }
		public int StartedOnSutc { get; set; }
		public int FinishedOnSutc { get; set; }
		public long? OdometerStart { get; set; }
		public int? XFrom { get; set; }
		public int? YFrom { get; set; }
		public string LongAddressFrom { get; set; }
		public string ShortAddressFrom { get; set; }
		public string SerializedReverseGeocodingFrom { get; set; }
		public long? OdometerEnd { get; set; }
		public int? XTo { get; set; }
		public int? YTo { get; set; }
		public string LongAddressTo { get; set; }
		public string ShortAddressTo { get; set; }
		public string SerializedReverseGeocodingTo { get; set; }
		public int Duration { get; set; }
		public int TrackLength { get; set; }
		public bool Speeding { get; set; }
		public UInt16? AverageSpeed { get; set; }
		public UInt16? MinSpeed { get; set; }
		public UInt16? MaxSpeed { get; set; }
		public Int16? AverageAlt { get; set; }
		public UInt16? DownAlt { get; set; }
		public UInt16? UpAlt { get; set; }
		public Int16? MinAlt { get; set; }
		public Int16? MaxAlt { get; set; }
		/// <summary>
		/// The four boundaries are plain Int32 values with no presence flag, so a value is read and
		/// written for each of them even when the nullable coordinates above are null.
		/// </summary>
		public int LeftBoundary { get; set; }
		public int RightBoundary { get; set; }
		public int TopBoundary { get; set; }
		public int BottomBoundary { get; set; }

		/// <summary>
		/// Each class in this namespace returns its own constant here, from 613 to 621 in
		/// declaration order. Two messages with the same value could not be told apart by this
		/// property.
		/// </summary>
		public override UInt16 SerializedType { get { return 613; } }

		public MessageTripBookSyncTrackClosed()
		{
		}
		/// <summary>
		/// Reads the body field by field in the order the writer emits it. The reader has no field
		/// names or tags to go by, so inserting, removing or resizing a field on one side without
		/// the other shifts every later read.
		/// </summary>
		public MessageTripBookSyncTrackClosed(SerializedStream stream, int messageBodyLength)
		{
			var oldPos = stream.GetCurrentPosition();
			// Time is read before Version, but WriteMessageBodyToBinaryWriter below starts at
			// Version. The Int32 read here is not written by this class's writer.
			this.Time = stream.GetInt32();
			Version = stream.GetInt32();
			ServerTrackId = stream.GetInt64();
			// Presence-flag pattern: when the writer had no ClientTrackId it emitted a single 0
			// byte and nothing else. The reader sees 0, sets null, and its next read,
			// InstallationId, starts on the very next byte. A flag byte of 2 would also yield null
			// and leave the Int32 that follows unread.
			if (stream.GetByte() == 1) ClientTrackId = stream.GetInt32();
			else ClientTrackId = null;
			InstallationId = stream.GetInt64();
			// The platform travels as a single byte. Only PlatformInfo values that fit in a byte
			// survive the round trip through the (byte) cast in the writer.
			Platform = (PlatformInfo)stream.GetByte();
			TrackGroupId = stream.GetGuid();
			// TrackOrigin is stored as a full Int32, unlike the byte-sized Platform and
			// EndCutReason around it, so its reader and writer widths must stay Int32 on both
			// sides.
			TrackOrigin = (TrackOrigin)stream.GetInt32();
			if (stream.GetByte() == 1) AssetId = stream.GetInt32();
			else AssetId = null;
			EndCutReason = (CutReason)stream.GetByte();
			StartedOnSutc = stream.GetInt32();
			FinishedOnSutc = stream.GetInt32();
			if (stream.GetByte() == 1) OdometerStart = stream.GetInt64();
			else OdometerStart = null;
			if (stream.GetByte() == 1) XFrom = stream.GetInt32();
			else XFrom = null;
			if (stream.GetByte() == 1) YFrom = stream.GetInt32();
			else YFrom = null;
			// The string flag lets null and an empty string be told apart. The writer sends flag 1
			// for "" because it tests only for null, so an empty address comes back as "" and not
			// as null.
			if (stream.GetByte() == 1) LongAddressFrom = stream.GetUtf8String();
			else LongAddressFrom = null;
			if (stream.GetByte() == 1) ShortAddressFrom = stream.GetUtf8String();
			else ShortAddressFrom = null;
			if (stream.GetByte() == 1) SerializedReverseGeocodingFrom = stream.GetUtf8String();
			else SerializedReverseGeocodingFrom = null;
			if (stream.GetByte() == 1) OdometerEnd = stream.GetInt64();
			else OdometerEnd = null;
			if (stream.GetByte() == 1) XTo = stream.GetInt32();
			else XTo = null;
			if (stream.GetByte() == 1) YTo = stream.GetInt32();
			else YTo = null;
			if (stream.GetByte() == 1) LongAddressTo = stream.GetUtf8String();
			else LongAddressTo = null;
			if (stream.GetByte() == 1) ShortAddressTo = stream.GetUtf8String();
			else ShortAddressTo = null;
			if (stream.GetByte() == 1) SerializedReverseGeocodingTo = stream.GetUtf8String();
			else SerializedReverseGeocodingTo = null;
			Duration = stream.GetInt32();
			TrackLength = stream.GetInt32();
			// Speeding uses GetBool, matched by WriteBool in the writer. It has no presence flag,
			// so a false value still takes its place in the stream.
			Speeding = stream.GetBool();
			// Speed statistics are unsigned 16-bit values. The altitude group below mixes signed
			// Int16 for AverageAlt, MinAlt and MaxAlt with unsigned UInt16 for DownAlt and UpAlt.
			// Each reader call must use the same signedness as the matching writer call.
			if (stream.GetByte() == 1) AverageSpeed = stream.GetUInt16();
			else AverageSpeed = null;
			if (stream.GetByte() == 1) MinSpeed = stream.GetUInt16();
			else MinSpeed = null;
			if (stream.GetByte() == 1) MaxSpeed = stream.GetUInt16();
			else MaxSpeed = null;
			if (stream.GetByte() == 1) AverageAlt = stream.GetInt16();
			else AverageAlt = null;
			if (stream.GetByte() == 1) DownAlt = stream.GetUInt16();
			else DownAlt = null;
			if (stream.GetByte() == 1) UpAlt = stream.GetUInt16();
			else UpAlt = null;
			if (stream.GetByte() == 1) MinAlt = stream.GetInt16();
			else MinAlt = null;
			if (stream.GetByte() == 1) MaxAlt = stream.GetInt16();
			else MaxAlt = null;
			LeftBoundary = stream.GetInt32();
			RightBoundary = stream.GetInt32();
			TopBoundary = stream.GetInt32();
			BottomBoundary = stream.GetInt32();
		}
		/// <summary>
		/// Emits the body in the same order the stream constructor reads it, beginning at Version.
		/// Each Write helper receives currentPosition by reference, so the helpers keep the count
		/// and this method only threads it through.
		/// </summary>
		protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
		{
			// Starts at zero and is advanced by every Write call. The value returned at the end is
			// what this method reports for the body it wrote.
			int currentPosition = 0;
			WriteInt32(b, this.Version, ref currentPosition);
			WriteInt64(b, this.ServerTrackId, ref currentPosition);
			// Nullable value fields are written as a 1 flag followed by the value, or as a lone 0
			// flag. Reversing the flag and value order here would break the reader, which looks at
			// the flag before deciding whether to read anything.
			if (this.ClientTrackId.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteInt32(b, this.ClientTrackId.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			WriteInt64(b, this.InstallationId, ref currentPosition);
			// Enum values are narrowed to a byte here and widened back by a cast in the reader. A
			// PlatformInfo value above 255 would come back as a different number.
			WriteByte(b, (byte)this.Platform, ref currentPosition);
			WriteGuid(b, TrackGroupId, ref currentPosition);
			WriteInt32(b, (int)this.TrackOrigin, ref currentPosition);
			if (this.AssetId.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteInt32(b, this.AssetId.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			WriteByte(b, (byte)this.EndCutReason, ref currentPosition);
			WriteInt32(b, this.StartedOnSutc, ref currentPosition);
			WriteInt32(b, this.FinishedOnSutc, ref currentPosition);
			if (this.OdometerStart.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteInt64(b, this.OdometerStart.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.XFrom.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteInt32(b, this.XFrom.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.YFrom.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteInt32(b, this.YFrom.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			// Reference-type strings are tested against null rather than with HasValue. An empty
			// string still takes the flag-1 branch and is written as a string.
			if (this.LongAddressFrom != null)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteUtf8String(b, this.LongAddressFrom, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.ShortAddressFrom != null)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteUtf8String(b, this.ShortAddressFrom, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.SerializedReverseGeocodingFrom != null)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteUtf8String(b, this.SerializedReverseGeocodingFrom, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.OdometerEnd.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteInt64(b, this.OdometerEnd.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.XTo.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteInt32(b, this.XTo.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.YTo.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteInt32(b, this.YTo.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.LongAddressTo != null)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteUtf8String(b, this.LongAddressTo, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.ShortAddressTo != null)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteUtf8String(b, this.ShortAddressTo, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.SerializedReverseGeocodingTo != null)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteUtf8String(b, this.SerializedReverseGeocodingTo, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			WriteInt32(b, this.Duration, ref currentPosition);
			WriteInt32(b, this.TrackLength, ref currentPosition);
			// Duration, TrackLength and Speeding sit between the two groups of flagged fields with
			// no flags of their own, so they occupy a fixed place in the stream.
			WriteBool(b, this.Speeding, ref currentPosition);
			if (this.AverageSpeed.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteUInt16(b, this.AverageSpeed.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.MinSpeed.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteUInt16(b, this.MinSpeed.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.MaxSpeed.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteUInt16(b, this.MaxSpeed.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.AverageAlt.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteInt16(b, this.AverageAlt.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.DownAlt.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteUInt16(b, this.DownAlt.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.UpAlt.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteUInt16(b, this.UpAlt.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.MinAlt.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteInt16(b, this.MinAlt.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.MaxAlt.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteInt16(b, this.MaxAlt.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			WriteInt32(b, this.LeftBoundary, ref currentPosition);
			WriteInt32(b, this.RightBoundary, ref currentPosition);
			WriteInt32(b, this.TopBoundary, ref currentPosition);
			WriteInt32(b, this.BottomBoundary, ref currentPosition);
			// The final running position becomes this method's return value after the last
			// boundary has been written.
			return currentPosition;
		}
	}

	/// <summary>
	/// Reports that a track group was closed, with an optional custom destination address, an
	/// optional odometer end adjustment, each with its own optional Sutc value, and a stop reason.
	/// The stop reason fields are read only when the body is long enough to hold them.
	/// </summary>
	public class MessageTripBookSyncTrackGroupClosed : MessageRegularBase
	{
		public int Version { get; set; }
		public Guid TrackGroupId { get; set; }

		public string CustomAddressTo { get; set; }
		public int? CustomAddressToUpdatedOnSutc { get; set; }
		public long? OdometerEndAdjustment { get; set; }
		public int? OdometerEndAdjustmentUpdatedOnSutc { get; set; }
		public StartStopReason StopReason { get; set; }
		public string StopReasonInfo { get; set; }

		public override UInt16 SerializedType { get { return 614; } }

		public MessageTripBookSyncTrackGroupClosed()
		{
		}
		/// <summary>
		/// Unlike most readers here, this constructor uses messageBodyLength. It compares the
		/// position reached with the point where reading began, so that bodies which end before the
		/// stop reason fields can still be read.
		/// </summary>
		public MessageTripBookSyncTrackGroupClosed(SerializedStream stream, int messageBodyLength)
		{
			// The position is captured before Time is read, so the length checks below measure
			// everything this constructor has consumed, Time included, against messageBodyLength.
			var oldPos = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			Version = stream.GetInt32();
			TrackGroupId = stream.GetGuid();
			if (stream.GetByte() == 1) CustomAddressTo = stream.GetUtf8String();
			else CustomAddressTo = null;
			if (stream.GetByte() == 1) CustomAddressToUpdatedOnSutc = stream.GetInt32();
			else CustomAddressToUpdatedOnSutc = null;
			if (stream.GetByte() == 1) OdometerEndAdjustment = stream.GetInt64();
			else OdometerEndAdjustment = null;
			if (stream.GetByte() == 1) OdometerEndAdjustmentUpdatedOnSutc = stream.GetInt32();
			else OdometerEndAdjustmentUpdatedOnSutc = null;

			// Reasons added in later release, so not 100% predictable
			if (oldPos + messageBodyLength > stream.GetCurrentPosition()) StopReason = (StartStopReason)stream.GetByte();
			// The else belongs to the inner flag test. If the body has already ended, neither
			// branch runs and StopReasonInfo keeps its default of null. For example, if the body
			// ends right after the StopReason byte, StopReason is set and StopReasonInfo stays
			// null. If it ends before that byte, StopReason keeps its enum default.
			if (oldPos + messageBodyLength > stream.GetCurrentPosition()) if (stream.GetByte() == 1) StopReasonInfo = stream.GetUtf8String();
				else StopReasonInfo = null;
		}

		/// <summary>
		/// Writes the stop reason byte and its info flag unconditionally, so bodies from this
		/// writer are long enough for the reader's length checks to pass and both trailing fields
		/// are read back.
		/// </summary>
		protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
		{
			int currentPosition = 0;
			WriteInt32(b, this.Version, ref currentPosition);
			WriteGuid(b, this.TrackGroupId, ref currentPosition);
			if (this.CustomAddressTo != null)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteUtf8String(b, this.CustomAddressTo, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.CustomAddressToUpdatedOnSutc != null)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteInt32(b, this.CustomAddressToUpdatedOnSutc.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.OdometerEndAdjustment != null)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteInt64(b, this.OdometerEndAdjustment.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.OdometerEndAdjustmentUpdatedOnSutc != null)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteInt32(b, this.OdometerEndAdjustmentUpdatedOnSutc.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			// StopReason takes one byte, matching the single GetByte the reader uses for it. Only
			// StartStopReason values that fit in a byte round-trip.
			WriteByte(b, (byte)this.StopReason, ref currentPosition);
			if (this.StopReasonInfo != null)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteUtf8String(b, this.StopReasonInfo, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			return currentPosition;
		}
	}

	/// <summary>
	/// A live tracking status sample that carries a position: coordinates, speed, optional
	/// altitude, accuracy and signal bytes, the distance and duration since the start, and
	/// connectivity and battery bytes. Only Altitude is optional.
	/// </summary>
	public class MessageTripBookSyncTrackingStatusSyncWithPosition : MessageRegularBase
	{
		public long ServerTrackId { get; set; }
		public int RecordedOnSutc { get; set; }
		public int X { get; set; }
		public int Y { get; set; }
		public UInt16 Speed { get; set; }
		public Int16? Altitude { get; set; }
		public byte HorizontalAccuracy { get; set; }
		public byte VerticalAccuracy { get; set; }
		public byte GSMSignal { get; set; }
		public UInt32 DistanceFromStart { get; set; }
		public UInt32 DurationFromStart { get; set; }
		public byte InternetConnectivity { get; set; }
		public byte BatteryStatus { get; set; }


		public override UInt16 SerializedType { get { return 615; } }

		public MessageTripBookSyncTrackingStatusSyncWithPosition()
		{
		}
		/// <summary>
		/// Reads a fixed sequence of fields. Altitude is the only field behind a presence flag, so
		/// the body differs in length only by whether those two altitude bytes are present.
		/// </summary>
		public MessageTripBookSyncTrackingStatusSyncWithPosition(SerializedStream stream, int messageBodyLength)
		{
			var oldPos = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			ServerTrackId = stream.GetInt64();
			RecordedOnSutc = stream.GetInt32();
			X = stream.GetInt32();
			Y = stream.GetInt32();
			Speed = stream.GetUInt16();
			// A flag other than 1 leaves Altitude null, and the next read, HorizontalAccuracy,
			// begins on the byte right after the flag.
			if (stream.GetByte() == 1) Altitude = stream.GetInt16();
			else Altitude = null;
			// The accuracy, signal, connectivity and battery values are raw bytes with no flag.
			// Each ranges from 0 to 255 and is always present.
			HorizontalAccuracy = stream.GetByte();
			VerticalAccuracy = stream.GetByte();
			GSMSignal = stream.GetByte();
			// The distance and duration since the start are unsigned 32-bit values, so negative
			// values cannot be carried. They are written with WriteUInt32 to match.
			DistanceFromStart = stream.GetUInt32();
			DurationFromStart = stream.GetUInt32();
			InternetConnectivity = stream.GetByte();
			BatteryStatus = stream.GetByte();
		}
		/// <summary>
		/// Writes the fields in the reader's order, starting at ServerTrackId. This message has no
		/// Version field, unlike the trip and group messages.
		/// </summary>
		protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
		{
			int currentPosition = 0;
			WriteInt64(b, this.ServerTrackId, ref currentPosition);
			WriteInt32(b, this.RecordedOnSutc, ref currentPosition);
			WriteInt32(b, this.X, ref currentPosition);
			WriteInt32(b, this.Y, ref currentPosition);
			WriteUInt16(b, this.Speed, ref currentPosition);
			// Comparing a nullable Int16 with null is the same test as HasValue, so this behaves
			// like the other flag checks in the file.
			if (this.Altitude != null)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteInt16(b, this.Altitude.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			WriteByte(b, this.HorizontalAccuracy, ref currentPosition);
			WriteByte(b, this.VerticalAccuracy, ref currentPosition);
			WriteByte(b, this.GSMSignal, ref currentPosition);
			WriteUInt32(b, this.DistanceFromStart, ref currentPosition);
			WriteUInt32(b, this.DurationFromStart, ref currentPosition);
			WriteByte(b, this.InternetConnectivity, ref currentPosition);
			WriteByte(b, this.BatteryStatus, ref currentPosition);
			return currentPosition;
		}
	}
	/// <summary>
	/// The same status sample without any position data. It keeps ServerTrackId, RecordedOnSutc,
	/// GSMSignal, the distance and duration since the start, InternetConnectivity and
	/// BatteryStatus, in the same relative order as the message that carries a position.
	/// </summary>
	public class MessageTripBookSyncTrackingStatusSyncWithoutPosition : MessageRegularBase
	{
		public long ServerTrackId { get; set; }
		public int RecordedOnSutc { get; set; }
		public byte GSMSignal { get; set; }
		public UInt32 DistanceFromStart { get; set; }
		public UInt32 DurationFromStart { get; set; }
		public byte InternetConnectivity { get; set; }
		public byte BatteryStatus { get; set; }


		public override UInt16 SerializedType { get { return 616; } }

		public MessageTripBookSyncTrackingStatusSyncWithoutPosition()
		{
		}
		/// <summary>
		/// Every field here has a fixed width and no presence flag, so after Time this reader
		/// consumes the same number of bytes on every call.
		/// </summary>
		public MessageTripBookSyncTrackingStatusSyncWithoutPosition(SerializedStream stream, int messageBodyLength)
		{
			var oldPos = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			ServerTrackId = stream.GetInt64();
			RecordedOnSutc = stream.GetInt32();
			GSMSignal = stream.GetByte();
			DistanceFromStart = stream.GetUInt32();
			DurationFromStart = stream.GetUInt32();
			InternetConnectivity = stream.GetByte();
			BatteryStatus = stream.GetByte();
		}
		protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
		{
			int currentPosition = 0;
			WriteInt64(b, this.ServerTrackId, ref currentPosition);
			WriteInt32(b, this.RecordedOnSutc, ref currentPosition);
			WriteByte(b, this.GSMSignal, ref currentPosition);
			WriteUInt32(b, this.DistanceFromStart, ref currentPosition);
			WriteUInt32(b, this.DurationFromStart, ref currentPosition);
			WriteByte(b, this.InternetConnectivity, ref currentPosition);
			WriteByte(b, this.BatteryStatus, ref currentPosition);
			return currentPosition;
		}
	}

	/// <summary>
	/// Pairs a client-side track id with its server-side id. Both ids are required, unlike the
	/// nullable ClientTrackId in the closed-track message.
	/// </summary>
	public class MessageTripBookSyncNewTrackAddedShort : MessageRegularBase
	{
		public int Version { get; set; }
		public int ClientTrackId { get; set; }
		public long ServerTrackId { get; set; }

		public override UInt16 SerializedType { get { return 617; } }

		public MessageTripBookSyncNewTrackAddedShort()
		{
		}
		/// <summary>
		/// Reads Version, ClientTrackId and ServerTrackId in that order, with no flags, after Time.
		/// </summary>
		public MessageTripBookSyncNewTrackAddedShort(SerializedStream stream, int messageBodyLength)
		{
			var oldPos = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			Version = stream.GetInt32();
			ClientTrackId = stream.GetInt32();
			ServerTrackId = stream.GetInt64();
		}
		/// <summary>
		/// Writes the same three fields in the same order as the reader. Swapping ClientTrackId and
		/// ServerTrackId would also change where the Int32 and Int64 fall in the stream.
		/// </summary>
		protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
		{
			int currentPosition = 0;
			WriteInt32(b, this.Version, ref currentPosition);
			WriteInt32(b, this.ClientTrackId, ref currentPosition);
			WriteInt64(b, this.ServerTrackId, ref currentPosition);
			return currentPosition;
		}
	}

	/// <summary>
	/// Carries geocoding results for the start of a track, keyed by ClientTrackId. It has the same
	/// layout as the end-geocoding message and differs only in its SerializedType.
	/// </summary>
	public class MessageTripBookSyncTrackStartGeocodingUpdateFromClient : MessageRegularBase
	{
		public int Version { get; set; }
		public int ClientTrackId { get; set; }

		public string LongAddress { get; set; }
		public string ShortAddress { get; set; }
		public string SerializedReverseGeocoding { get; set; }

		public override UInt16 SerializedType { get { return 618; } }

		public MessageTripBookSyncTrackStartGeocodingUpdateFromClient()
		{
		}
		public MessageTripBookSyncTrackStartGeocodingUpdateFromClient(SerializedStream stream, int messageBodyLength)
		{
			var oldPos = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			Version = stream.GetInt32();
			ClientTrackId = stream.GetInt32();
			// These strings have no presence flag, unlike the address strings in the closed-track
			// message. Each is read directly with GetUtf8String, in the order LongAddress,
			// ShortAddress, SerializedReverseGeocoding.
			LongAddress = stream.GetUtf8String();
			ShortAddress = stream.GetUtf8String();
			SerializedReverseGeocoding = stream.GetUtf8String();
		}
		protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
		{
			int currentPosition = 0;
			WriteInt32(b, this.Version, ref currentPosition);
			WriteInt32(b, this.ClientTrackId, ref currentPosition);
			// The strings are passed straight to WriteUtf8String with no null test and no flag
			// byte. This must stay in step with the flagless reads in the constructor.
			WriteUtf8String(b, LongAddress, ref currentPosition);
			WriteUtf8String(b, ShortAddress, ref currentPosition);
			WriteUtf8String(b, SerializedReverseGeocoding, ref currentPosition);
			return currentPosition;
		}
	}
	/// <summary>
	/// Carries geocoding results for the end of a track. Its fields and layout match the
	/// start-geocoding message.
	/// </summary>
	public class MessageTripBookSyncTrackEndGeocodingUpdateFromClient : MessageRegularBase
	{
		public int Version { get; set; }
		public int ClientTrackId { get; set; }

		public string LongAddress { get; set; }
		public string ShortAddress { get; set; }
		public string SerializedReverseGeocoding { get; set; }

		public override UInt16 SerializedType { get { return 619; } }

		public MessageTripBookSyncTrackEndGeocodingUpdateFromClient()
		{
		}
		/// <summary>
		/// Reads the same flagless sequence as the start-geocoding reader: Version, ClientTrackId,
		/// then the three strings.
		/// </summary>
		public MessageTripBookSyncTrackEndGeocodingUpdateFromClient(SerializedStream stream, int messageBodyLength)
		{
			var oldPos = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			Version = stream.GetInt32();
			ClientTrackId = stream.GetInt32();
			LongAddress = stream.GetUtf8String();
			ShortAddress = stream.GetUtf8String();
			SerializedReverseGeocoding = stream.GetUtf8String();
		}
		protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
		{
			int currentPosition = 0;
			WriteInt32(b, this.Version, ref currentPosition);
			WriteInt32(b, this.ClientTrackId, ref currentPosition);
			WriteUtf8String(b, LongAddress, ref currentPosition);
			WriteUtf8String(b, ShortAddress, ref currentPosition);
			WriteUtf8String(b, SerializedReverseGeocoding, ref currentPosition);
			return currentPosition;
		}
	}

	/// <summary>
	/// Records the sharing state of a track group: an optional share token, plus optional time and
	/// account id for the last share and the last unshare. Each is behind its own presence flag.
	/// </summary>
	public class MessageTripBookSyncTrackGroupSharingChange : MessageRegularBase
	{
		public int Version { get; set; }
		public Guid TrackGroupId { get; set; }

		public Guid? ShareToken { get; set; }
		public int? LastShareOnSutc { get; set; }
		public Guid? LastShareByAccountId { get; set; }
		public int? LastUnshareOnSutc { get; set; }
		public Guid? LastUnshareByAccountId { get; set; }

		public override UInt16 SerializedType { get { return 620; } }

		public MessageTripBookSyncTrackGroupSharingChange()
		{
		}
		/// <summary>
		/// After Version and TrackGroupId, five flagged fields follow in a fixed order. Nullable
		/// Guids and nullable Int32 values alternate, so a misplaced flag would make the reader
		/// take 16 bytes where it expects 4, or 4 where it expects 16.
		/// </summary>
		public MessageTripBookSyncTrackGroupSharingChange(SerializedStream stream, int messageBodyLength)
		{
			var oldPos = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			Version = stream.GetInt32();
			TrackGroupId = stream.GetGuid();

			// A flag of 1 is followed by a Guid read with GetGuid. Any other flag leaves
			// ShareToken null, and the next flag byte follows at once.
			if (stream.GetByte() == 1) ShareToken = stream.GetGuid();
			else ShareToken = null;
			if (stream.GetByte() == 1) LastShareOnSutc = stream.GetInt32();
			else LastShareOnSutc = null;
			if (stream.GetByte() == 1) LastShareByAccountId = stream.GetGuid();
			else LastShareByAccountId = null;
			if (stream.GetByte() == 1) LastUnshareOnSutc = stream.GetInt32();
			else LastUnshareOnSutc = null;
			if (stream.GetByte() == 1) LastUnshareByAccountId = stream.GetGuid();
			else LastUnshareByAccountId = null;
		}
		/// <summary>
		/// Mirrors the reader: Version, TrackGroupId, then the five optional fields, each as a flag
		/// byte with its value only when the flag is 1.
		/// </summary>
		protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
		{
			int currentPosition = 0;
			WriteInt32(b, this.Version, ref currentPosition);
			WriteGuid(b, this.TrackGroupId, ref currentPosition);
			if (this.ShareToken.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteGuid(b, this.ShareToken.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			// The Guid fields use HasValue and the Int32 fields use != null. For nullable value
			// types the two tests are equivalent, so every field follows the same flag rule.
			if (this.LastShareOnSutc != null)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteInt32(b, this.LastShareOnSutc.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.LastShareByAccountId.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteGuid(b, this.LastShareByAccountId.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.LastUnshareOnSutc != null)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteInt32(b, this.LastUnshareOnSutc.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			if (this.LastUnshareByAccountId.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteGuid(b, this.LastUnshareByAccountId.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			return currentPosition;
		}
	}
	/// <summary>
	/// Changes the distance adjustment of a track group. The adjustment itself may be null, but its
	/// update time, DistanceAdjustmentUpdatedOnSutc, is a required Int32.
	/// </summary>
	public class MessageTripBookSyncTrackGroupDistanceAdjustmentChange : MessageRegularBase
	{
		public int Version { get; set; }
		public Guid TrackGroupId { get; set; }

		public int? DistanceAdjustment { get; set; }
		public int DistanceAdjustmentUpdatedOnSutc { get; set; }

		public override UInt16 SerializedType { get { return 621; } }

		public MessageTripBookSyncTrackGroupDistanceAdjustmentChange()
		{
		}
		public MessageTripBookSyncTrackGroupDistanceAdjustmentChange(SerializedStream stream, int messageBodyLength)
		{
			var oldPos = stream.GetCurrentPosition();
			this.Time = stream.GetInt32();
			Version = stream.GetInt32();
			TrackGroupId = stream.GetGuid();

			// A flag of 1 means an adjustment value follows. Any other flag sets
			// DistanceAdjustment to null while the update time that follows is still read.
			if (stream.GetByte() == 1) DistanceAdjustment = stream.GetInt32();
			else DistanceAdjustment = null;
			// The update time is read with no flag, so it takes the next four bytes after the
			// adjustment, or after the flag alone when the adjustment is null.
			DistanceAdjustmentUpdatedOnSutc = stream.GetInt32();
		}
		protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
		{
			int currentPosition = 0;
			WriteInt32(b, this.Version, ref currentPosition);
			WriteGuid(b, this.TrackGroupId, ref currentPosition);

			if (this.DistanceAdjustment.HasValue)
			{
				WriteByte(b, 1, ref currentPosition);
				WriteInt32(b, this.DistanceAdjustment.Value, ref currentPosition);
			}
			else
				WriteByte(b, 0, ref currentPosition);
			// Written unconditionally after the adjustment's flag and value, to match the
			// unflagged GetInt32 in the reader.
			WriteInt32(b, DistanceAdjustmentUpdatedOnSutc, ref currentPosition);
			return currentPosition;
		}
	}
}
