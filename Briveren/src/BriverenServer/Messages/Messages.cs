/*
 * Defines message classes that each carry one kind of payload and convert it to and from bytes. A
 * constructor taking a SerializedStream reads the fields in a fixed order, and
 * WriteMessageBodyToBinaryWriter writes them back in the same order, adding up a running count
 * through each Write helper and returning it. Each stream constructor except MessageNone's reads
 * Time first, a value none of the write methods emit, so the read and write layouts agree only
 * from the field after Time. MessageTrackStart and MessageTrackEnd end with fields read only while
 * the body length allows, so shorter bodies still decode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Briveren.CloudPlatform;
using Briveren.Data.General;
using Briveren.ServerBase.Messages;
using ProtoBuf;

namespace Briveren.BriverenServer.Messages
{
    /// <summary>
    /// Carries no fields of its own. Its stream constructor hands the stream to the base
    /// constructor and ignores messageBodyLength, and the class defines no write method of its own.
    /// </summary>
    public class MessageNone : MessageRegularBase
    {
        public override ushort SerializedType { get { return 0; } }
        public MessageNone() { }

        /// <summary>
        /// Deserializes the <see cref="MessageNone"/> from the current position of the provided reader.
        /// </summary>
        /// <param name="stream">The reader that is positioned at the beginning of the <see cref="MessageNone"/>'s body.</param>
        /// <param name="messageBodyLength">The length of the serialized message (without its header).</param>
        public MessageNone(SerializedStream stream, int messageBodyLength) : base(stream)
        {
        }

    }
    /// <summary>
    /// Body layout after Time: protocol byte, two UTF-8 strings, a 64-bit installation id, two more
    /// strings, a platform byte, a 32-bit build number and an Int32-to-Int32 dictionary. The reader
    /// and the writer below must keep this order field for field; moving one field on only one side
    /// shifts every later field.
    /// </summary>
    public class MessageLogin : MessageRegularBase
    {
        public byte Protocol { get; set; }
        public string Login { get; set; }
        public string PasswordHash { get; set; }
        public long InstallationId { get; set; }
        public string SoftwareType { get; set; }
        public string SoftwareVersion { get; set; }
        /// <summary>
        /// Travels as a single byte and is cast to PlatformInfo on read. The C# enum cast accepts
        /// any byte value, including ones with no named member.
        /// </summary>
        public PlatformInfo Platform { get; set; }
        public int BuildNumber { get; set; }
        public Dictionary<int, int> IntSyncParameters { get; set; }

        public override ushort SerializedType { get { return 1; } }
        /// <summary>
        /// Among the classes defined here, only MessageLogin and MessageReconnect raise Priority to
        /// High; the others keep the base value.
        /// </summary>
        public override MessagePriority Priority { get { return MessagePriority.High; } }

        public MessageLogin() { }   

        /// <summary>
        /// Deserializes the <see cref="MessageLogin"/> from the current position of the provided reader.
        /// </summary>
        /// <param name="stream">The reader that is positioned at the beginning of the <see cref="MessageLogin"/>'s body.</param>
        /// <param name="messageBodyLength">The length of the serialized message (without its header).</param>
        public MessageLogin(SerializedStream stream, int messageBodyLength)
        {
            var currentPosition = stream.GetCurrentPosition();

            // Time is the first value in the body, yet the write method below starts with
            // Protocol. The two layouts line up only from Protocol onward.
            Time = stream.GetInt32();
            Protocol = stream.GetByte();
            Login = stream.GetUtf8String();
            PasswordHash = stream.GetUtf8String();
            InstallationId = stream.GetInt64();
            SoftwareType = stream.GetUtf8String();
            SoftwareVersion = stream.GetUtf8String();
            Platform = (PlatformInfo)stream.GetByte();
            BuildNumber = stream.GetInt32();
            IntSyncParameters = stream.GetDictionaryInt32Int32();
        }

        /// <summary>
        /// Each Write helper receives count by ref and adds to it. The method returns the
        /// accumulated total after the last field, the dictionary, has been written.
        /// </summary>
        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            var count = 0;

            WriteByte(b, Protocol, ref count);
            WriteUtf8String(b, Login, ref count);
            WriteUtf8String(b, PasswordHash, ref count);
            WriteInt64(b, InstallationId, ref count);
            WriteUtf8String(b, SoftwareType, ref count);
            WriteUtf8String(b, SoftwareVersion, ref count);
            WriteByte(b, (byte)Platform, ref count);
            WriteInt32(b, BuildNumber, ref count);
            WriteDictionaryInt32Int32(b, IntSyncParameters, ref count);

            return count;
        }
    }
    /// <summary>
    /// Uses the same scheme as MessageLogin, but starts with a 64-bit SessionToken and has no Login
    /// or PasswordHash fields. ConnectionMode travels as one byte.
    /// </summary>
    public class MessageReconnect : MessageRegularBase
    {
        public long SessionToken { get; set; }
        public long InstallationId { get; set; }
        public string SoftwareType { get; set; }
        public string SoftwareVersion { get; set; }
        public int BuildNumber { get; set; }

        public ClientConnectionMode ConnectionMode { get; set; }
        public Dictionary<int, int> IntSyncParameters { get; set; }

        public override ushort SerializedType { get { return 2; } }
        public override MessagePriority Priority { get { return MessagePriority.High; } }

        public MessageReconnect() { }

        /// <summary>
        /// Deserializes the <see cref="MessageReconnect"/> from the current position of the provided reader.
        /// </summary>
        /// <param name="stream">The reader that is positioned at the beginning of the <see cref="MessageReconnect"/>'s body.</param>
        /// <param name="messageBodyLength">The length of the serialized message (without its header).</param>
        public MessageReconnect(SerializedStream stream, int messageBodyLength)
        {
            var currentPosition = stream.GetCurrentPosition();

            // As in MessageLogin, Time is read here but not written by the matching write method,
            // which begins with SessionToken.
            Time = stream.GetInt32();
            SessionToken = stream.GetInt64();
            InstallationId = stream.GetInt64();
            SoftwareType = stream.GetUtf8String();
            SoftwareVersion = stream.GetUtf8String();
            BuildNumber = stream.GetInt32();
            // Cast from a single byte, so any value 0-255 becomes a ClientConnectionMode, named
            // member or not.
            ConnectionMode = (ClientConnectionMode)stream.GetByte();
            IntSyncParameters = stream.GetDictionaryInt32Int32();
        }
        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            var count = 0;

            WriteInt64(b, SessionToken, ref count);
            WriteInt64(b, InstallationId, ref count);
            WriteUtf8String(b, SoftwareType, ref count);
            WriteUtf8String(b, SoftwareVersion, ref count);
            WriteInt32(b, BuildNumber, ref count);
            WriteByte(b, (byte)ConnectionMode, ref count);
            WriteDictionaryInt32Int32(b, IntSyncParameters, ref count);

            return count;
        }
    }
    /// <summary>
    /// The body starts with a fixed run of required fields ending with AttributeValues, followed by
    /// three optional ones: TrackOrigin, StartReason and a flagged StartReasonInfo. The writer
    /// always emits all three, and the reader takes each only if bytes remain.
    /// </summary>
    public class MessageTrackStart : MessageRegularBase
    {
        public int PreviousClientTrackId { get; set; }
        public Guid TrackGroupId { get; set; }
        public UInt32 ClientTrackId { get; set; }
        public int AssetId { get; set; }
        public int TrackTime { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public string LongAddress { get; set; }
        public string ShortAddress { get; set; }
        public string SerializedReverseGeocoding { get; set; }
        public Int64 Odometer { get; set; }
        public Permission Permission { get; set; }
        public string Name { get; set; }
        public int[] AttributeValues { get; set; }
        public TrackOrigin TrackOrigin { get; set; }
        public StartStopReason StartReason { get; set; }
        public string StartReasonInfo { get; set; }


        public override ushort SerializedType { get { return 100; } }
       
        public MessageTrackStart(){}

            /// <summary>
        /// Deserializes the <see cref="MessageTrackStart"/> from the current position of the provided reader.
        /// </summary>
        /// <param name="stream">The reader that is positioned at the beginning of the <see cref="MessageTrackStart"/>'s body.</param>
        /// <param name="messageBodyLength">The length of the serialized message (without its header).</param>
        public MessageTrackStart(SerializedStream stream, int messageBodyLength)
        {
            // The position before Time is the start of the body, so currentPosition +
            // messageBodyLength is its end. Each optional field below is read only while the
            // stream is still short of that end.
            var currentPosition = stream.GetCurrentPosition();

            Time = stream.GetInt32();
            PreviousClientTrackId = stream.GetInt32();
            TrackGroupId = stream.GetGuid();
            ClientTrackId = stream.GetUInt32();
            AssetId = stream.GetInt32();
            TrackTime = stream.GetInt32();
            X = stream.GetInt32();
            Y = stream.GetInt32();
            LongAddress = stream.GetUtf8String();
            ShortAddress = stream.GetUtf8String();
            SerializedReverseGeocoding = stream.GetUtf8String();
            Odometer = stream.GetInt64();
            Permission = (Permission) stream.GetByte();
            Name = stream.GetUtf8String();
            AttributeValues = stream.GetIntArray();
            // Example: when the body ends exactly after AttributeValues, all three checks fail,
            // TrackOrigin and StartReason keep the enum default 0, and StartReasonInfo stays null.
            // With 4 more bytes present, only TrackOrigin is read.
            if (currentPosition + messageBodyLength > stream.GetCurrentPosition())
                TrackOrigin = (TrackOrigin) stream.GetInt32();
            if (currentPosition + messageBodyLength > stream.GetCurrentPosition())
                StartReason = (StartStopReason) stream.GetByte();
            if (currentPosition + messageBodyLength > stream.GetCurrentPosition())
            {
                // A flag byte of 1 means a UTF-8 string follows; any other value means no string,
                // and StartReasonInfo is set to null.
                if (stream.GetByte() == 1)
                {
                    StartReasonInfo = stream.GetUtf8String();
                }
                else
                {
                    StartReasonInfo = null;
                }
            }
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            var count = 0;

            WriteInt32(b, PreviousClientTrackId, ref count);
            WriteGuid(b, TrackGroupId, ref count);
            WriteUInt32(b, ClientTrackId, ref count);
            WriteInt32(b, AssetId, ref count);
            WriteInt32(b, TrackTime, ref count);
            WriteInt32(b, X, ref count);
            WriteInt32(b, Y, ref count);
            WriteUtf8String(b, LongAddress, ref count);
            WriteUtf8String(b, ShortAddress, ref count);
            WriteUtf8String(b, SerializedReverseGeocoding, ref count);
            WriteInt64(b, Odometer, ref count);
            WriteByte(b, (byte)Permission, ref count);
            WriteUtf8String(b, Name, ref count);
            WriteIntArray(b, AttributeValues, ref count);
            // Unlike the reader, the writer emits the optional tail unconditionally, so every
            // message built here carries TrackOrigin, StartReason and the flag byte.
            WriteInt32(b, (int) TrackOrigin, ref count);
            WriteByte(b, (byte) StartReason, ref count);
            // Mirrors the reader's flag rule: 1 plus the string when StartReasonInfo is set, 0
            // alone when it is null.
            if (StartReasonInfo != null)
            {
                WriteByte(b, 1, ref count);
                WriteUtf8String(b, StartReasonInfo, ref count);
            }
            else
            {
                WriteByte(b, 0, ref count);
            }
            return count;
        }
    }

    /// <summary>
    /// Required fields end with Odometer; StopReason and a flagged StopReasonInfo form an optional
    /// tail, read the same way as the tail in MessageTrackStart.
    /// </summary>
    public class MessageTrackEnd : MessageRegularBase
    {
        public uint ClientTrackId { get; set; }
        public int TrackTime { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public CutReason EndCutReason { get; set; }
        public string LongAddress { get; set; }
        public string ShortAddress { get; set; }
        public string SerializedReverseGeocoding { get; set; }

        public UInt32 Duration { get; set; }
        public UInt32 Length { get; set; }
        public ushort AverageSpeed { get; set; }
        public ushort MaxSpeed { get; set; }
        public ushort MinSpeed { get; set; }
        public short DownAlt { get; set; }
        public short UpAlt { get; set; }
        public short AverageAlt { get; set; }
        public short MaxAlt { get; set; }
        public short MinAlt { get; set; }
        public short AverageAccel { get; set; }
        public short MaxAccel { get; set; }
        public short MinAccel { get; set; }

        public Int64 Odometer { get; set; }

        public StartStopReason StopReason { get; set; }
        public string StopReasonInfo { get; set; }

        public override ushort SerializedType { get { return 101; } }

        public MessageTrackEnd() { }

        /// <summary>
        /// Deserializes the <see cref="MessageTrackEnd"/> from the current position of the provided reader.
        /// </summary>
        /// <param name="stream">The reader that is positioned at the beginning of the <see cref="MessageTrackEnd"/>'s body.</param>
        /// <param name="messageBodyLength">The length of the serialized message (without its header).</param>
        public MessageTrackEnd(SerializedStream stream, int messageBodyLength)
        {
            var currentPosition = stream.GetCurrentPosition();

            Time = stream.GetInt32();
            ClientTrackId = stream.GetUInt32();
            TrackTime = stream.GetInt32();
            X = stream.GetInt32();
            Y = stream.GetInt32();
            // EndCutReason travels as one byte and is cast without range checking.
            EndCutReason = (CutReason) stream.GetByte();
            LongAddress = stream.GetUtf8String();
            ShortAddress = stream.GetUtf8String();
            SerializedReverseGeocoding = stream.GetUtf8String();
            Duration = stream.GetUInt32();
            Length = stream.GetUInt32();
            AverageSpeed = stream.GetUInt16();
            MaxSpeed = stream.GetUInt16();
            MinSpeed = stream.GetUInt16();
            DownAlt = stream.GetInt16();
            UpAlt = stream.GetInt16();
            AverageAlt = stream.GetInt16();
            MaxAlt = stream.GetInt16();
            MinAlt = stream.GetInt16();
            AverageAccel = stream.GetInt16();
            MaxAccel = stream.GetInt16();
            MinAccel = stream.GetInt16();
            Odometer = stream.GetInt64();
            // Example: a body ending right after Odometer leaves StopReason at 0 and
            // StopReasonInfo null. One extra byte gives StopReason only, and the flag check then
            // fails.
            if (currentPosition + messageBodyLength > stream.GetCurrentPosition())
                StopReason = (StartStopReason) stream.GetByte();
            if (currentPosition + messageBodyLength > stream.GetCurrentPosition())
            {
                // A flag byte of 1 is followed by the string; any other value sets StopReasonInfo
                // to null.
                if (stream.GetByte() == 1)
                {
                    StopReasonInfo = stream.GetUtf8String();
                }
                else
                {
                    StopReasonInfo = null;
                }
            }
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            var count = 0;

            WriteUInt32(b, ClientTrackId, ref count);
            WriteInt32(b, TrackTime, ref count);
            WriteInt32(b, X, ref count);
            WriteInt32(b, Y, ref count);
            WriteByte(b, (byte) EndCutReason, ref count);
            WriteUtf8String(b, LongAddress, ref count);
            WriteUtf8String(b, ShortAddress, ref count);
            WriteUtf8String(b, SerializedReverseGeocoding, ref count);
            WriteUInt32(b, Duration, ref count);
            WriteUInt32(b, Length, ref count);
            WriteUInt16(b, AverageSpeed, ref count);
            WriteUInt16(b, MaxSpeed, ref count);
            WriteUInt16(b, MinSpeed, ref count);
            WriteInt16(b, DownAlt, ref count);
            WriteInt16(b, UpAlt, ref count);
            WriteInt16(b, AverageAlt, ref count);
            WriteInt16(b, MaxAlt, ref count);
            WriteInt16(b, MinAlt, ref count);
            WriteInt16(b, AverageAccel, ref count);
            WriteInt16(b, MaxAccel, ref count);
            WriteInt16(b, MinAccel, ref count);
            WriteInt64(b, Odometer, ref count);
            // StopReason and the flag byte are always written, so a body written here always
            // reaches the reader's optional branches.
            WriteByte(b, (byte) StopReason, ref count);
            if (StopReasonInfo != null)
            {
                WriteByte(b, 1, ref count);
                WriteUtf8String(b, StopReasonInfo, ref count);
            }
            else
            {
                WriteByte(b, 0, ref count);
            }
            return count;
        }
    }
    /// <summary>
    /// Holds only fixed-width fields and reads every one unconditionally, so it has no optional
    /// tail. At the standard widths of 4, 2 and 1 bytes, the fields read here take 37 bytes
    /// including Time.
    /// </summary>
    public class MessageTrackingStatusWithPosition : MessageRegularBase
    {
        public int ClientTrackId { get; set; }
        public int RecordedOnSutc { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public ushort Speed { get; set; }
        public short Altitude { get; set; }
        public byte HorizontalAccuracy { get; set; }
        public byte VerticalAccuracy { get; set; }
        public byte GSMSignal { get; set; }
        public UInt32 DistanceFromStart { get; set; }
        public UInt32 DurationFromStart { get; set; }
        public byte InternetConnectivity { get; set; }
        public byte BatteryStatus { get; set; }

        public override ushort SerializedType { get { return 102; } }

        public MessageTrackingStatusWithPosition() { }

        /// <summary>
        /// Deserializes the <see cref="MessageTrackingStatusWithPosition"/> from the current position of the provided reader.
        /// </summary>
        /// <param name="stream">The reader that is positioned at the beginning of the <see cref="MessageTrackingStatusWithPosition"/>'s body.</param>
        /// <param name="messageBodyLength">The length of the serialized message (without its header).</param>
        public MessageTrackingStatusWithPosition(SerializedStream stream, int messageBodyLength)
        {
            var currentPosition = stream.GetCurrentPosition();

            // Time is read here but not written below. The write method therefore covers the
            // remaining fields only: 33 bytes at the same widths.
            Time = stream.GetInt32();
            ClientTrackId = stream.GetInt32();
            RecordedOnSutc = stream.GetInt32();
            X = stream.GetInt32();
            Y = stream.GetInt32();
            Speed = stream.GetUInt16();
            Altitude = stream.GetInt16();
            HorizontalAccuracy = stream.GetByte();
            VerticalAccuracy = stream.GetByte();
            GSMSignal = stream.GetByte();
            DistanceFromStart = stream.GetUInt32();
            DurationFromStart = stream.GetUInt32();
            InternetConnectivity = stream.GetByte();
            BatteryStatus = stream.GetByte();
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            var count = 0;

            WriteInt32(b, ClientTrackId, ref count);
            WriteInt32(b, RecordedOnSutc, ref count);
            WriteInt32(b, X, ref count);
            WriteInt32(b, Y, ref count);
            WriteUInt16(b, Speed, ref count);
            WriteInt16(b, Altitude, ref count);
            WriteByte(b, HorizontalAccuracy, ref count);
            WriteByte(b, VerticalAccuracy, ref count);
            WriteByte(b, GSMSignal, ref count);
            WriteUInt32(b, DistanceFromStart, ref count);
            WriteUInt32(b, DurationFromStart, ref count);
            WriteByte(b, InternetConnectivity, ref count);
            WriteByte(b, BatteryStatus, ref count);

            // Returns the count accumulated through the Write helpers, in the same field order as
            // the reader from ClientTrackId onward.
            return count;
        }
    }
}
