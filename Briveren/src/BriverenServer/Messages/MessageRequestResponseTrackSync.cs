/*
 * Carries one recorded track as message type 3001: identifiers, start and finish times, from and
 * to positions and addresses, odometer readings, speed and altitude statistics, a bounding box and
 * a closed flag. The second constructor parses the fields from a SerializedStream in the same
 * order that WriteMessageBodyToBinaryWriter writes them. Time is the exception: only the
 * constructor reads it. Every nullable field is encoded as a one-byte presence flag, 1 when a
 * value follows and 0 when it does not. Unlike the track group message there is no optional
 * trailing section, and every field through IsClosed is read in a fixed sequence.
 */
using System;
using System.IO;
using Briveren.CloudPlatform;
using Briveren.Data.General;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
    public class MessageRequestResponseTrackSync : MessageRequestResponseBase
    {
        public int ValidToVersion { get; set; }
        /// <summary>
        /// Always present as an Int64.
        /// </summary>
        public long ServerTrackId { get; set; }
        /// <summary>
        /// Nullable Int32 behind a presence flag, unlike ServerTrackId before it.
        /// </summary>
        public int? ClientTrackId { get; set; }
        public long InstallationId { get; set; }
        public PlatformInfo Platform { get; set; }
        public Guid TrackGroupId { get; set; }
        public TrackOrigin TrackOrigin { get; set; }
        /// <summary>
        /// Flagged Int32. When the flag is not 1, the value is null.
        /// </summary>
        public int? AssetId { get; set; }
        /// <summary>
        /// Travels as a single byte, so only enum values 0 to 255 round-trip.
        /// </summary>
        public CutReason EndCutReason { get; set; }
        public int StartedOnSutc { get; set; }
        public int FinishedOnSutc { get; set; }
        public long? OdometerStart { get; set; }
        /// <summary>
        /// XFrom and YFrom each carry their own flag, so a message can hold one coordinate without
        /// the other. The same holds for XTo and YTo.
        /// </summary>
        public int? XFrom { get; set; }
        public int? YFrom { get; set; }
        public string LongAddressFrom { get; set; }
        public string ShortAddressFrom { get; set; }
        /// <summary>
        /// Sent as an opaque UTF-8 string. It is neither parsed nor checked here.
        /// </summary>
        public string SerializedReverseGeocodingFrom { get; set; }
        public long? OdometerEnd { get; set; }
        public int? XTo { get; set; }
        public int? YTo { get; set; }
        public string LongAddressTo { get; set; }
        public string ShortAddressTo { get; set; }
        public string SerializedReverseGeocodingTo { get; set; }
        /// <summary>
        /// Duration and TrackLength are plain Int32 values, always present and never flagged.
        /// </summary>
        public int Duration { get; set; }
        public int TrackLength { get; set; }
        public bool Speeding { get; set; }
        /// <summary>
        /// Speed statistics are unsigned 16-bit values, each behind its own flag, ranging from 0 to
        /// 65535 when present.
        /// </summary>
        public ushort? AverageSpeed { get; set; }
        public ushort? MinSpeed { get; set; }
        public ushort? MaxSpeed { get; set; }
        /// <summary>
        /// AverageAlt, MinAlt and MaxAlt are signed 16-bit, so they can hold -32768 to 32767.
        /// DownAlt and UpAlt are unsigned.
        /// </summary>
        public short? AverageAlt { get; set; }
        public ushort? DownAlt { get; set; }
        public ushort? UpAlt { get; set; }
        public short? MinAlt { get; set; }
        public short? MaxAlt { get; set; }
        /// <summary>
        /// The four boundaries are always present and go on the wire in the order Left, Right, Top,
        /// Bottom.
        /// </summary>
        public int LeftBoundary { get; set; }
        public int RightBoundary { get; set; }
        public int TopBoundary { get; set; }
        public int BottomBoundary { get; set; }
        /// <summary>
        /// Last field of the body, and nothing is read or written after it.
        /// </summary>
        public bool IsClosed { get; set; }

        #region Serialization and deserialization

        /// <summary>
        /// Fixed type code for this message. It differs from the 3000, 3002 and 3004 codes of the
        /// other messages in these files.
        /// </summary>
        public override ushort SerializedType
        {
            get { return 3001; }
        }

        public MessageRequestResponseTrackSync()
        {
        }

        /// <summary>
        /// Reads every field in a fixed order. Each step advances the stream, so inserting or
        /// reordering a read shifts all later fields unless the writer changes the same way.
        /// </summary>
        public MessageRequestResponseTrackSync(SerializedStream stream, int messageBodyLength)
        {
            // Read before RequestId. WriteMessageBodyToBinaryWriter does not write Time.
            Time = stream.GetInt32();
            RequestId = stream.GetGuid();
            ValidToVersion = stream.GetInt32();
            ServerTrackId = stream.GetInt64();
            // Presence flag: only 1 means an Int32 follows. Any other byte yields null and
            // consumes nothing further.
            if (stream.GetByte() == 1)
            {
                ClientTrackId = stream.GetInt32();
            }
            else
            {
                ClientTrackId = null;
            }
            InstallationId = stream.GetInt64();
            // Platform takes one byte here. In this message it comes before TrackGroupId, unlike
            // in the track group message.
            Platform = (PlatformInfo)stream.GetByte();
            TrackGroupId = stream.GetGuid();
            // TrackOrigin is a full Int32, matching the writer's (int) cast.
            TrackOrigin = (TrackOrigin)stream.GetInt32();
            if (stream.GetByte() == 1)
            {
                AssetId = stream.GetInt32();
            }
            else
            {
                AssetId = null;
            }
            // One byte, matching the writer's (byte) cast of EndCutReason.
            EndCutReason = (CutReason)stream.GetByte();
            StartedOnSutc = stream.GetInt32();
            FinishedOnSutc = stream.GetInt32();
            // The start odometer is a flagged Int64. The end odometer further down uses the same
            // encoding.
            if (stream.GetByte() == 1)
            {
                OdometerStart = stream.GetInt64();
            }
            else
            {
                OdometerStart = null;
            }
            if (stream.GetByte() == 1)
            {
                XFrom = stream.GetInt32();
            }
            else
            {
                XFrom = null;
            }
            if (stream.GetByte() == 1)
            {
                YFrom = stream.GetInt32();
            }
            else
            {
                YFrom = null;
            }
            // Long address, short address and serialized geocoding are three separately flagged
            // strings, so any of them can be absent on its own.
            if (stream.GetByte() == 1)
            {
                LongAddressFrom = stream.GetUtf8String();
            }
            else
            {
                LongAddressFrom = null;
            }
            if (stream.GetByte() == 1)
            {
                ShortAddressFrom = stream.GetUtf8String();
            }
            else
            {
                ShortAddressFrom = null;
            }
            if (stream.GetByte() == 1)
            {
                SerializedReverseGeocodingFrom = stream.GetUtf8String();
            }
            else
            {
                SerializedReverseGeocodingFrom = null;
            }
            if (stream.GetByte() == 1)
            {
                OdometerEnd = stream.GetInt64();
            }
            else
            {
                OdometerEnd = null;
            }
            if (stream.GetByte() == 1)
            {
                XTo = stream.GetInt32();
            }
            else
            {
                XTo = null;
            }
            if (stream.GetByte() == 1)
            {
                YTo = stream.GetInt32();
            }
            else
            {
                YTo = null;
            }
            if (stream.GetByte() == 1)
            {
                LongAddressTo = stream.GetUtf8String();
            }
            else
            {
                LongAddressTo = null;
            }
            if (stream.GetByte() == 1)
            {
                ShortAddressTo = stream.GetUtf8String();
            }
            else
            {
                ShortAddressTo = null;
            }
            if (stream.GetByte() == 1)
            {
                SerializedReverseGeocodingTo = stream.GetUtf8String();
            }
            else
            {
                SerializedReverseGeocodingTo = null;
            }
            // Duration, TrackLength and Speeding are unflagged and always consumed.
            Duration = stream.GetInt32();
            TrackLength = stream.GetInt32();
            Speeding = stream.GetBool();
            // Speed statistics are read as UInt16 behind a flag each.
            if (stream.GetByte() == 1)
            {
                AverageSpeed = stream.GetUInt16();
            }
            else
            {
                AverageSpeed = null;
            }
            if (stream.GetByte() == 1)
            {
                MinSpeed = stream.GetUInt16();
            }
            else
            {
                MinSpeed = null;
            }
            if (stream.GetByte() == 1)
            {
                MaxSpeed = stream.GetUInt16();
            }
            else
            {
                MaxSpeed = null;
            }
            // Altitude statistics switch between signed Int16 (average, min, max) and unsigned
            // UInt16 (down, up), so each read must use the matching width and sign.
            if (stream.GetByte() == 1)
            {
                AverageAlt = stream.GetInt16();
            }
            else
            {
                AverageAlt = null;
            }
            if (stream.GetByte() == 1)
            {
                DownAlt = stream.GetUInt16();
            }
            else
            {
                DownAlt = null;
            }
            if (stream.GetByte() == 1)
            {
                UpAlt = stream.GetUInt16();
            }
            else
            {
                UpAlt = null;
            }
            if (stream.GetByte() == 1)
            {
                MinAlt = stream.GetInt16();
            }
            else
            {
                MinAlt = null;
            }
            if (stream.GetByte() == 1)
            {
                MaxAlt = stream.GetInt16();
            }
            else
            {
                MaxAlt = null;
            }
            // The boundaries are read in the same Left, Right, Top, Bottom order the writer uses.
            LeftBoundary = stream.GetInt32();
            RightBoundary = stream.GetInt32();
            TopBoundary = stream.GetInt32();
            BottomBoundary = stream.GetInt32();
            IsClosed = stream.GetBool();
        }

        /// <summary>
        /// Writes the body from RequestId onward and returns the running byte total that the
        /// helpers accumulate through the ref parameter. The field order is the contract with the
        /// deserializing constructor.
        /// </summary>
        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bytesWritten = 0;

            WriteGuid(b, RequestId, ref bytesWritten);
            WriteInt32(b, ValidToVersion, ref bytesWritten);
            WriteInt64(b, ServerTrackId, ref bytesWritten);
            // Nullable value types emit flag 1 plus the value, or only flag 0 when HasValue is
            // false.
            if (ClientTrackId.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt32(b, ClientTrackId.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            WriteInt64(b, InstallationId, ref bytesWritten);
            // Platform is cast to a single byte, so the constructor's GetByte reads it back.
            WriteByte(b, (byte)Platform, ref bytesWritten);
            WriteGuid(b, TrackGroupId, ref bytesWritten);
            WriteInt32(b, (int)TrackOrigin, ref bytesWritten);
            if (AssetId.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt32(b, AssetId.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            // EndCutReason is cast to one byte, matching the read side.
            WriteByte(b, (byte)EndCutReason, ref bytesWritten);
            WriteInt32(b, StartedOnSutc, ref bytesWritten);
            WriteInt32(b, FinishedOnSutc, ref bytesWritten);
            if (OdometerStart.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt64(b, OdometerStart.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (XFrom.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt32(b, XFrom.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (YFrom.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt32(b, YFrom.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            // Strings use a null check for the flag. A null string costs only the 0 flag byte.
            if (LongAddressFrom != null)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteUtf8String(b, LongAddressFrom, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (ShortAddressFrom != null)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteUtf8String(b, ShortAddressFrom, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (SerializedReverseGeocodingFrom != null)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteUtf8String(b, SerializedReverseGeocodingFrom, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (OdometerEnd.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt64(b, OdometerEnd.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (XTo.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt32(b, XTo.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (YTo.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt32(b, YTo.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (LongAddressTo != null)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteUtf8String(b, LongAddressTo, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (ShortAddressTo != null)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteUtf8String(b, ShortAddressTo, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (SerializedReverseGeocodingTo != null)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteUtf8String(b, SerializedReverseGeocodingTo, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            WriteInt32(b, Duration, ref bytesWritten);
            WriteInt32(b, TrackLength, ref bytesWritten);
            // Speeding is written with WriteBool between TrackLength and the flagged speed
            // statistics.
            WriteBool(b, Speeding, ref bytesWritten);
            if (AverageSpeed.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteUInt16(b, AverageSpeed.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (MinSpeed.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteUInt16(b, MinSpeed.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (MaxSpeed.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteUInt16(b, MaxSpeed.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            // Signed altitude values go through WriteInt16, and the down/up values through
            // WriteUInt16, mirroring the reads.
            if (AverageAlt.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt16(b, AverageAlt.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (DownAlt.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteUInt16(b, DownAlt.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (UpAlt.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteUInt16(b, UpAlt.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (MinAlt.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt16(b, MinAlt.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            if (MaxAlt.HasValue)
            {
                WriteByte(b, 1, ref bytesWritten);
                WriteInt16(b, MaxAlt.Value, ref bytesWritten);
            }
            else
            {
                WriteByte(b, 0, ref bytesWritten);
            }
            // Boundaries and then IsClosed close the body with no flags.
            WriteInt32(b, LeftBoundary, ref bytesWritten);
            WriteInt32(b, RightBoundary, ref bytesWritten);
            WriteInt32(b, TopBoundary, ref bytesWritten);
            WriteInt32(b, BottomBoundary, ref bytesWritten);
            WriteBool(b, IsClosed, ref bytesWritten);
            // The returned total covers only the bytes written by this method.
            return bytesWritten;
        }
        #endregion
    }
}
