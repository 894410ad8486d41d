/*
 * Reads and writes the binary bodies used to synchronise attributes, their values, purpose
 * visibility mappings, and vehicle service intervals and schedules. It also covers two messages
 * that carry only an AttributeId, and a closing marker carrying AttributeSyncVersion. Each class
 * reads Time and then its fields from a SerializedStream in a fixed order, writes the same fields
 * back in that order, and returns the accumulated body size. The service interval and schedule
 * messages encode each nullable field as a one-byte presence flag, followed by the value only when
 * the flag is 1, so reader and writer must apply flags to the same fields in the same sequence.
 * All eight classes report High priority and use type codes 400 to 407.
 */
using System;
using System.IO;
using Briveren.Data.General;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
    /// <summary>
    /// Message containing attribute information.
    /// 
    /// Each of these messages is followed by x messages of type MessageAttributeValue as defined by the AttributeValuesCount
    /// on this message
    /// </summary>
    public class MessageAttributeSynchronisation : MessageRegularBase
    {
        /* CONSTRUCTORS */

        public MessageAttributeSynchronisation()
        {
        }

        public MessageAttributeSynchronisation(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();

            AttributeId = stream.GetInt32();
            Name = stream.GetUtf8String();
            // The type is cast from a raw byte with no validation, so any byte becomes an
            // AttributeType value even if no member is defined for it.
            AttributeType = (AttributeType)stream.GetByte();
            // AttributeValuesCount is an unsigned 16-bit value, so one attribute can announce from
            // 0 to 65535 value messages.
            AttributeValuesCount = stream.GetUInt16();
            AttributeSyncVersion = stream.GetInt32();
            IsDeleted = stream.GetBool();
        }

        /* PROPERTIES */

        public int AttributeId { get; set; }
        public string Name { get; set; }
        public AttributeType AttributeType { get; set; }
        public UInt16 AttributeValuesCount { get; set; }
        public int AttributeSyncVersion { get; set; }
        public bool IsDeleted { get; set; }
    
        /* SERIALIZATION */

        public override UInt16 SerializedType
        {
            get { return 400; }
        }

        public override MessagePriority Priority
        {
            get { return MessagePriority.High; }
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;

            WriteInt32(b, AttributeId, ref bodySize);
            WriteUtf8String(b, Name, ref bodySize);
            // The enum is narrowed to a byte here, so if its underlying value ever exceeded 255
            // only the low eight bits would be written.
            WriteByte(b, (byte)AttributeType, ref bodySize);
            WriteUInt16(b, AttributeValuesCount, ref bodySize);
            WriteInt32(b, AttributeSyncVersion, ref bodySize);
            WriteBool(b, IsDeleted, ref bodySize);

            return bodySize;
        }
    }

    public class MessageAttributeValue : MessageRegularBase
    {
        /* CONSTRUCTORS */

        public MessageAttributeValue()
        {
        }

        /// <summary>
        /// Each value record carries its own AttributeId, which ties it to an attribute
        /// independently of message order. IsDeleted is read last because the writer emits it last.
        /// </summary>
        public MessageAttributeValue(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();

            AttributeId = stream.GetInt32();
            AttributeValueId = stream.GetInt32();
            Name = stream.GetUtf8String();
            IsDeleted = stream.GetBool();
        }

        /* PROPERTIES */

        public int AttributeId { get; set; }
        public int AttributeValueId { get; set; }
        public string Name { get; set; }
        public bool IsDeleted { get; set; }

        /* SERIALIZATION */

        public override UInt16 SerializedType
        {
            get { return 401; }
        }

        public override MessagePriority Priority
        {
            get { return MessagePriority.High; }
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;

            WriteInt32(b, AttributeId, ref bodySize);
            WriteInt32(b, AttributeValueId, ref bodySize);
            WriteUtf8String(b, Name, ref bodySize);
            WriteBool(b, IsDeleted, ref bodySize);

            return bodySize;
        }
    }

    /// <summary>
    /// Attribute definition request
    /// </summary>
    public class MessageAttributeRequest : MessageRegularBase
    {
        /* CONSTRUCTORS */

        public MessageAttributeRequest()
        {
        }

        /// <summary>
        /// The body is a single AttributeId after Time.
        /// </summary>
        public MessageAttributeRequest(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();

            AttributeId = stream.GetInt32();
        }

        /* PROPERTIES */

        public int AttributeId { get; set; }

        /* SERIALIZATION */

        public override UInt16 SerializedType
        {
            get { return 402; }
        }

        public override MessagePriority Priority
        {
            get { return MessagePriority.High; }
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;

            WriteInt32(b, AttributeId, ref bodySize);

            return bodySize;
        }
    }

    /// <summary>
    /// Same single-field layout as MessageAttributeRequest, so only SerializedType, 403 versus 402,
    /// tells the two apart on the wire.
    /// </summary>
    public class MessageAttributeUnknownToServer : MessageRegularBase
    {
        /* CONSTRUCTORS */

        public MessageAttributeUnknownToServer()
        {
        }

        public MessageAttributeUnknownToServer(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();

            AttributeId = stream.GetInt32();
        }


        /* PROPERTIES */

        public int AttributeId { get; set; }

        /* SERIALIZATION */

        public override UInt16 SerializedType
        {
            get { return 403; }
        }

        public override MessagePriority Priority
        {
            get { return MessagePriority.High; }
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;

            WriteInt32(b, AttributeId, ref bodySize);

            return bodySize;
        }
    }

    public class MessageAttributesSynchronisationDone : MessageRegularBase
    {
        /* CONSTRUCTORS */

        public MessageAttributesSynchronisationDone()
        {
        }

        public MessageAttributesSynchronisationDone(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();

            AttributeSyncVersion = stream.GetInt32();
        }

        /* PROPERTIES */

        public int AttributeSyncVersion { get; set; }

        /* SERIALIZATION */

        public override UInt16 SerializedType
        {
            get { return 404; }
        }

        public override MessagePriority Priority
        {
            get { return MessagePriority.High; }
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;

            WriteInt32(b, AttributeSyncVersion, ref bodySize);

            return bodySize;
        }
    }

    public class MessagePurposeVisibilityMappingSynchronisation : MessageRegularBase
    {
        /* CONSTRUCTORS */

        public MessagePurposeVisibilityMappingSynchronisation()
        {
        }

        public MessagePurposeVisibilityMappingSynchronisation(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();

            AttributeValueId = stream.GetInt32();
            // Permission is cast from one byte with no range check, and the writer narrows it back
            // to a byte on the way out.
            Permission = (Permission)stream.GetByte();
            UpdatedOnSutc = stream.GetInt32();
        }

        /* PROPERTIES */

        public int AttributeValueId { get; set; }
        public Permission Permission { get; set; }
        public int UpdatedOnSutc { get; set; }
        
        /* SERIALIZATION */

        public override UInt16 SerializedType
        {
            get { return 405; }
        }

        public override MessagePriority Priority
        {
            get { return MessagePriority.High; }
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;

            WriteInt32(b, AttributeValueId, ref bodySize);
            WriteByte(b, (byte)Permission, ref bodySize);
            WriteInt32(b, UpdatedOnSutc, ref bodySize);

            return bodySize;
        }
    }

    public class MessageCompanyDefaultVehicleServiceIntervalSynchronisation : MessageRegularBase
    {
        /* CONSTRUCTORS */

        public MessageCompanyDefaultVehicleServiceIntervalSynchronisation()
        {
        }

        /// <summary>
        /// Each optional interval is a flag byte followed by its value. Any flag other than 1 is
        /// read as absent and no value bytes are consumed, so the following reads stay aligned only
        /// if the writer used the same flags.
        /// </summary>
        public MessageCompanyDefaultVehicleServiceIntervalSynchronisation(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();

            // Parse
            VehicleServiceAttributeValueId = stream.GetInt32();
            // Example: flag 1 followed by the Int16 12 gives TimeIntervalInMonths = 12. Flag 0
            // gives null, and the next byte is then taken as the distance flag. GetByte runs
            // before GetInt16 in the conditional, so the flag is always consumed before its value.
            TimeIntervalInMonths = (stream.GetByte() == 1) ? stream.GetInt16() : (Int16?)null;
            DistanceIntervalInMeters = (stream.GetByte() == 1) ? stream.GetInt32() : (Int32?)null;
            UpdatedOnSutc = stream.GetInt32();
        }

        /* PROPERTIES */
        
        public Int32 VehicleServiceAttributeValueId { get; set; }
        public Int16? TimeIntervalInMonths { get; set; }
        public Int32? DistanceIntervalInMeters { get; set; }
        public Int32 UpdatedOnSutc { get; set; }

        /* SERIALIZATION */

        public override UInt16 SerializedType
        {
            get { return 406; }
        }

        public override MessagePriority Priority
        {
            get { return MessagePriority.High; }
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;

            WriteInt32(b, VehicleServiceAttributeValueId, ref bodySize);

            // A present value is written as byte 1 plus the value, and an absent one as a lone
            // byte 0, mirroring the reader. For example, TimeIntervalInMonths = 6 with no distance
            // produces 1, 6, 0 before UpdatedOnSutc.
            if (TimeIntervalInMonths.HasValue)
            {
                WriteByte(b, 1, ref bodySize);
                WriteInt16(b, TimeIntervalInMonths.Value, ref bodySize);
            }
            else
                WriteByte(b, 0, ref bodySize);

            if (DistanceIntervalInMeters.HasValue)
            {
                WriteByte(b, 1, ref bodySize);
                WriteInt32(b, DistanceIntervalInMeters.Value, ref bodySize);
            }
            else
                WriteByte(b, 0, ref bodySize);

            WriteInt32(b, UpdatedOnSutc, ref bodySize);
            return bodySize;
        }

    }

    public class MessageVehicleServiceScheduleAndIntervalOverrideSynchronisation : MessageRegularBase
    {
        /* CONSTRUCTORS */

        public MessageVehicleServiceScheduleAndIntervalOverrideSynchronisation()
        {
        }

        /// <summary>
        /// After the two fixed Int32 ids come seven optional fields, each behind its own flag byte,
        /// and then the fixed UpdatedOnSutc. The reads must keep this exact order, because a flag
        /// byte carries nothing that says which field it belongs to.
        /// </summary>
        public MessageVehicleServiceScheduleAndIntervalOverrideSynchronisation(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();

            // Parse
            VehicleServiceAttributeValueId = stream.GetInt32();
            AssetId = stream.GetInt32();

            TimeIntervalInMonths = (stream.GetByte() == 1) ? stream.GetInt16() : (Int16?)null;
            DistanceIntervalInMeters = (stream.GetByte() == 1) ? stream.GetInt32() : (Int32?)null;

            // An absent field leaves the property null rather than zero or a default Guid, so a
            // missing value stays distinguishable from a stored zero.
            LastServiceExpenseId = (stream.GetByte() == 1) ? stream.GetGuid() : (Guid?)null;
            LastServiceOnSutc = (stream.GetByte() == 1) ? stream.GetInt32() : (Int32?)null;
            LastServiceOnOdometer = (stream.GetByte() == 1) ? stream.GetInt64() : (Int64?)null;

            NextServiceOnSutc = (stream.GetByte() == 1) ? stream.GetInt32() : (Int32?)null;
            NextServiceOnOdometer = (stream.GetByte() == 1) ? stream.GetInt64() : (Int64?)null;

            // UpdatedOnSutc is unconditional and closes the body; any flag mismatch earlier would
            // make this read land on the wrong bytes.
            UpdatedOnSutc = stream.GetInt32();
        }

        /* PROPERTIES */

        public Int32 VehicleServiceAttributeValueId { get; set; }
        public Int32 AssetId { get; set; }

        public Int16? TimeIntervalInMonths { get; set; }
        public Int32? DistanceIntervalInMeters { get; set; }

        public Guid? LastServiceExpenseId { get; set; }
        public Int32? LastServiceOnSutc { get; set; }
        public Int64? LastServiceOnOdometer { get; set; }

        public Int32? NextServiceOnSutc { get; set; }
        public Int64? NextServiceOnOdometer { get; set; }

        public Int32 UpdatedOnSutc { get; set; }

        /* SERIALIZATION */

        public override UInt16 SerializedType
        {
            get { return 407; }
        }

        public override MessagePriority Priority
        {
            get { return MessagePriority.High; }
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;

            WriteInt32(b, VehicleServiceAttributeValueId, ref bodySize);
            WriteInt32(b, AssetId, ref bodySize);

            // Every nullable property is written as flag 1 plus its value when HasValue, else as
            // flag 0, in the order the constructor reads them. For example, if only
            // NextServiceOnOdometer is set, the writer emits six 0 flags, then 1 and the Int64,
            // then UpdatedOnSutc.
            if (TimeIntervalInMonths.HasValue)
            {
                WriteByte(b, 1, ref bodySize);
                WriteInt16(b, TimeIntervalInMonths.Value, ref bodySize);
            }
            else
                WriteByte(b, 0, ref bodySize);

            if (DistanceIntervalInMeters.HasValue)
            {
                WriteByte(b, 1, ref bodySize);
                WriteInt32(b, DistanceIntervalInMeters.Value, ref bodySize);
            }
            else
                WriteByte(b, 0, ref bodySize);

            if (LastServiceExpenseId.HasValue)
            {
                WriteByte(b, 1, ref bodySize);
                WriteGuid(b, LastServiceExpenseId.Value, ref bodySize);
            }
            else
                WriteByte(b, 0, ref bodySize);

            if (LastServiceOnSutc.HasValue)
            {
                WriteByte(b, 1, ref bodySize);
                WriteInt32(b, LastServiceOnSutc.Value, ref bodySize);
            }
            else
                WriteByte(b, 0, ref bodySize);

            if (LastServiceOnOdometer.HasValue)
            {
                WriteByte(b, 1, ref bodySize);
                WriteInt64(b, LastServiceOnOdometer.Value, ref bodySize);
            }
            else
                WriteByte(b, 0, ref bodySize);

            if (NextServiceOnSutc.HasValue)
            {
                WriteByte(b, 1, ref bodySize);
                WriteInt32(b, NextServiceOnSutc.Value, ref bodySize);
            }
            else
                WriteByte(b, 0, ref bodySize);

            if (NextServiceOnOdometer.HasValue)
            {
                WriteByte(b, 1, ref bodySize);
                WriteInt64(b, NextServiceOnOdometer.Value, ref bodySize);
            }
            else
                WriteByte(b, 0, ref bodySize);

            WriteInt32(b, UpdatedOnSutc, ref bodySize);
            return bodySize;
        }
    }
}
