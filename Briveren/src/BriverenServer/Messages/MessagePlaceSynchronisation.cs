/*
 * Encodes and decodes one place record as a binary message of type 500 with high priority. The
 * stream constructor first reads an Int32 into Time. It then reads the place fields in exactly the
 * order WriteMessageBodyToBinaryWriter writes them. Any field added, removed or reordered
 * therefore has to change in both methods together, or every later field is read from the wrong
 * offset.
 */
using System.IO;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
    public class MessagePlaceSynchronisation : MessageRegularBase
    {
        public int PlaceId { set; get; }
        public string Name { set; get; }
        public string Address { set; get; }
        public int X { set; get; }
        public int Y { set; get; }
        public int RadiusInCm { set; get; }
        public int PlaceSyncVersion { set; get; }
        public bool IsDeleted { set; get; }

        public override ushort SerializedType { get { return 500; } }
        public override MessagePriority Priority { get { return MessagePriority.High; }}

        public MessagePlaceSynchronisation()
        { }

        public MessagePlaceSynchronisation(SerializedStream stream, int messageBodyLength)
        {
            int P = stream.GetCurrentPosition();

            Time = stream.GetInt32();

            PlaceId = stream.GetInt32();
            // Name and Address travel as plain UTF-8 strings with no presence flag before them, so
            // the layout always expects a string in both slots.
            Name = stream.GetUtf8String();
            Address = stream.GetUtf8String();
            X = stream.GetInt32();
            Y = stream.GetInt32();
            RadiusInCm = stream.GetInt32();
            PlaceSyncVersion = stream.GetInt32();
            IsDeleted = stream.GetBool();
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int j = 0;
            WriteInt32(b, PlaceId, ref j);
            WriteUtf8String(b, Name, ref j);
            WriteUtf8String(b, Address, ref j);
            WriteInt32(b, X, ref j);
            WriteInt32(b, Y, ref j);
            WriteInt32(b, RadiusInCm, ref j);
            WriteInt32(b, PlaceSyncVersion, ref j);
            WriteBool(b, IsDeleted, ref j);
            return j;
        }
    }
}
