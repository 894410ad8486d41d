/*
 * Reads and writes the binary bodies for asset synchronisation: a full record with odometer, an
 * odometer-only update, a metadata update without odometer, a closing marker carrying
 * AssetSyncVersion, and a client odometer report. Each class pairs a reading constructor, which
 * pulls Time and then its fields from a SerializedStream, with a writer that emits the same fields
 * in the same order. The writer returns the size accumulated through bodySize. The three asset
 * record variants overlap in fields but have different layouts, and each class has its own
 * SerializedType code from 200 to 204, with none repeated.
 */
using System;
using System.IO;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
    /// <summary>
    /// Complex sync - where name or description or both are supplied
    /// </summary>
    public class MessageAssetComplexSynchronisation : MessageRegularBase
    {
        /* CONSTRUCTORS */

        public MessageAssetComplexSynchronisation()
        {
        }

        public MessageAssetComplexSynchronisation(SerializedStream stream, int messageBodyLength)
        {
            // Time is read before the body but is not written by WriteMessageBodyToBinaryWriter.
            // The remaining reads must match the writer's order exactly, since the values are
            // written one after another with no field tags.
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();

            AssetId = stream.GetInt32();
            Name = stream.GetUtf8String();
            Description = stream.GetUtf8String();
            // AssetTypeId stays a raw byte, so any value from 0 to 255 passes through unchanged.
            AssetTypeId = stream.GetByte();
            Odometer = stream.GetInt64();
            AssetSyncVersion = stream.GetInt32();
            IsDeleted = stream.GetBool();
        }

        /* PROPERTIES */

        public int AssetId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public byte AssetTypeId { get; set; }
        public long Odometer { get; set; }
        public int AssetSyncVersion { get; set; }
        public bool IsDeleted { get; set; }
        
        /* SERIALIZATION */

        public override UInt16 SerializedType
        {
            get { return 200; }
        }

        public override MessagePriority Priority
        {
            get { return MessagePriority.High; }
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            // bodySize starts at zero and is passed by ref through each write helper, so the
            // returned value covers every field written below.
            int bodySize = 0;

            WriteInt32(b, AssetId, ref bodySize);
            WriteUtf8String(b, Name, ref bodySize);
            WriteUtf8String(b, Description, ref bodySize);
            WriteByte(b, AssetTypeId, ref bodySize);
            WriteInt64(b, Odometer, ref bodySize);
            WriteInt32(b, AssetSyncVersion, ref bodySize);
            WriteBool(b, IsDeleted, ref bodySize);

            return bodySize;
        }
    }

    /// <summary>
    /// Odometer only sync (name and description are not present)
    /// </summary>
    public class MessageAssetOdometerSynchronisation : MessageRegularBase
    {   
        /* CONSTRUCTORS */

        public MessageAssetOdometerSynchronisation()
        {
        }

        /// <summary>
        /// This layout has only AssetId, Odometer and AssetSyncVersion after Time. Name,
        /// description, type and the deleted flag are absent, so reading them here would run past
        /// this body.
        /// </summary>
        public MessageAssetOdometerSynchronisation(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();

            AssetId = stream.GetInt32();
            Odometer = stream.GetInt64();
            AssetSyncVersion = stream.GetInt32();

        }
        
        /* PROPERTIES */
        
        public int AssetId { get; set; }
        public long Odometer { get; set; }
        public int AssetSyncVersion { get; set; }
        
        /* SERIALIZATION */
        
        public override UInt16 SerializedType
        {
            get { return 201; }
        }

        public override MessagePriority Priority
        {
            get { return MessagePriority.High; }
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;

            WriteInt32(b, AssetId, ref bodySize);
            WriteInt64(b, Odometer, ref bodySize);
            WriteInt32(b, AssetSyncVersion, ref bodySize);

            return bodySize;
        }
    }

    /// <summary>
    /// Asset metadata synchronisation (without odometer)
    /// </summary>
    public class MessageAssetMetadataSynchronisation : MessageRegularBase
    {
        public MessageAssetMetadataSynchronisation()
        {
        }

        /// <summary>
        /// Same layout as the full asset record, except that the Int64 odometer between AssetTypeId
        /// and AssetSyncVersion is missing. Parsing this body with the full layout would shift
        /// AssetSyncVersion and IsDeleted onto the wrong bytes.
        /// </summary>
        public MessageAssetMetadataSynchronisation(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();
            
            AssetId = stream.GetInt32();
            Name = stream.GetUtf8String();
            Description = stream.GetUtf8String();
            AssetTypeId = stream.GetByte();
            AssetSyncVersion = stream.GetInt32();
            IsDeleted = stream.GetBool();
        }
  
        /* PROPERTIES */
        
        public int AssetId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public byte AssetTypeId { get; set; }
        public int AssetSyncVersion { get; set; }
        public bool IsDeleted { get; set; }

        /* SERIALIZATION */
        
        public override UInt16 SerializedType
        {
            get { return 202; }
        }

        public override MessagePriority Priority
        {
            get { return MessagePriority.High; }
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;

            WriteInt32(b, AssetId, ref bodySize);
            WriteUtf8String(b, Name, ref bodySize);
            WriteUtf8String(b, Description, ref bodySize);
            WriteByte(b, AssetTypeId, ref bodySize);
            WriteInt32(b, AssetSyncVersion, ref bodySize);
            WriteBool(b, IsDeleted, ref bodySize);

            return bodySize;
        }
    }

    /// <summary>
    /// Message indicating that all assets have been sent
    /// </summary>
    public class MessageAssetSynchronisationDone : MessageRegularBase
    {   
        public MessageAssetSynchronisationDone()
        {
        }

        public MessageAssetSynchronisationDone(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();

            // AssetSyncVersion is the only body field after Time.
            AssetSyncVersion = stream.GetInt32();
        }
        
        /* PROPERTIES */
        
        public int AssetSyncVersion { get; set; }
        
        /* SERIALIZATION */
        
        public override UInt16 SerializedType
        {
            get { return 203; }
        }

        public override MessagePriority Priority
        {
            get { return MessagePriority.High; }
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;

            WriteInt32(b, AssetSyncVersion, ref bodySize);

            return bodySize;
        }
    }
    
    /// <summary>
    /// Unlike every other class in this file, this one does not override Priority, so it takes
    /// whatever the base class supplies.
    /// </summary>
    public class MessageClientOdometerSynchronisation : MessageRegularBase
    {
        public MessageClientOdometerSynchronisation()
        {
        }
        
        /// <summary>
        /// Body order after Time is AssetId, SyncTime as an Int32, then OdometerValue as an Int64.
        /// This differs from the asset records, where the odometer comes before the version.
        /// </summary>
        public MessageClientOdometerSynchronisation(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();
            
            AssetId = stream.GetInt32();
            SyncTime = stream.GetInt32();
            OdometerValue = stream.GetInt64();
        }
        
        /* PROPERTIES */
        
        public int AssetId { get; set; }
        public int SyncTime { get; set; }
        public long OdometerValue { get; set; }
        
        /* SERIALIZATION */
        
        public override ushort SerializedType
        {
            get { return 204; }
        }
        
        /// <summary>
        /// Writes AssetId, SyncTime and OdometerValue in the order the reading constructor consumes
        /// them.
        /// </summary>
        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;
            
            WriteInt32(b, AssetId, ref bodySize);
            WriteInt32(b, SyncTime, ref bodySize);
            WriteInt64(b, OdometerValue, ref bodySize);

            return bodySize;
        }
    }
}
