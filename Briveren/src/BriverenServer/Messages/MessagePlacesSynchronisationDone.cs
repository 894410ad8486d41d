/*
 * Encodes and decodes a high-priority message of type 501 whose body holds only PlaceSyncVersion.
 * The stream constructor reads a leading Int32 into Time before that field, while the body writer
 * emits only the version.
 */
using System.IO;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
    public class MessagePlacesSynchronisationDone : MessageRegularBase
    {
        public int PlaceSyncVersion { set; get; }

        public override ushort SerializedType { get { return 501; } }
        public override MessagePriority Priority { get { return MessagePriority.High; } }

        public MessagePlacesSynchronisationDone()
        { }

        public MessagePlacesSynchronisationDone(SerializedStream stream, int messageBodyLength)
        {
            int P = stream.GetCurrentPosition();

            Time = stream.GetInt32();
            PlaceSyncVersion = stream.GetInt32();
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int j = 0;
            WriteInt32(b, PlaceSyncVersion, ref j);
            return j;
        }
    }
}
