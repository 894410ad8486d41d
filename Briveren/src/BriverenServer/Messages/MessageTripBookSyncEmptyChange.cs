/*
 * Encodes and decodes message type 600, a trip book sync message whose only body field is Version.
 * The reader first consumes a leading Int32 into Time, so the writer's single Int32 must stay the
 * field that follows it.
 */
using System;
using System.IO;
using Briveren.CloudPlatform;
using Briveren.ServerBase.Messages;
using Briveren.Data.General;

namespace Briveren.BriverenServer.Messages
{
    public class MessageTripBookSyncEmptyChange : MessageRegularBase
    {
        public int Version { get; set; }
        public override ushort SerializedType { get { return 600; } }

        public MessageTripBookSyncEmptyChange()
        { }

        public MessageTripBookSyncEmptyChange(SerializedStream stream, int messageBodyLength)
        {
            int P = stream.GetCurrentPosition();

            this.Time = stream.GetInt32();
            this.Version = stream.GetInt32();
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int j = 0;
            WriteInt32(b, Version, ref j);
            return j;
        }
    }
}
