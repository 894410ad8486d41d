/*
 * Carries only a RequestId and a ValidToVersion number in a binary message, read after Time by the
 * stream constructor and written in the same order by WriteMessageBodyToBinaryWriter.
 */
using System.IO;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
    public class MessageRequestResponseTripBookEmpty : MessageRequestResponseBase
    {
        public int ValidToVersion { get; set; }

        public override ushort SerializedType
        {
            get { return 3007; }
        }

        public MessageRequestResponseTripBookEmpty()
        {
        }

        public MessageRequestResponseTripBookEmpty(SerializedStream stream, int messageBodyLength)
        {
            Time = stream.GetInt32();
            RequestId = stream.GetGuid();
            // Last and only payload field; its position after RequestId must match the writer.
            ValidToVersion = stream.GetInt32();
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter writer)
        {
            int length = 0;
            WriteGuid(writer, RequestId, ref length);
            WriteInt32(writer, ValidToVersion, ref length);
            return length;
        }
    }
}
