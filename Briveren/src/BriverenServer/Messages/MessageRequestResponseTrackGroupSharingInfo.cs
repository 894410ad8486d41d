/*
 * Conveys the sharing state of one track group in a binary message: the group id, an optional
 * share token, and when and by whom it was last shared and unshared. The stream constructor and
 * WriteMessageBodyToBinaryWriter handle the same fields in the same order after Time. Each of the
 * five optional fields travels as a presence byte, followed by the value only when the byte is 1.
 */
using System;
using System.IO;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
    public class MessageRequestResponseTrackGroupSharingInfo : MessageRequestResponseBase
    {
        public Guid TrackGroupId { get; set; }
        /// <summary>
        /// Null is encoded as a single 0 byte with no Guid following.
        /// </summary>
        public Guid? ShareToken { get; set; }
        public int? LastShareOnSutc { get; set; }
        public Guid? LastShareByAccountId { get; set; }
        public int? LastUnshareOnSutc { get; set; }
        public Guid? LastUnshareByAccountId { get; set; }

        public override ushort SerializedType
        {
            // Type code distinct from the 3006 to 3009 codes of the neighbouring response
            // messages.
            get { return 3005; }
        }

        public MessageRequestResponseTrackGroupSharingInfo()
        {
        }

        public MessageRequestResponseTrackGroupSharingInfo(SerializedStream stream, int messageBodyLength)
        {
            Time = stream.GetInt32();
            RequestId = stream.GetGuid();
            TrackGroupId = stream.GetGuid();

            // Any flag other than 1 gives null without reading a Guid, so the next byte is taken
            // as the following field's flag.
            if (stream.GetByte() == 1)
                ShareToken = stream.GetGuid();
            else
                ShareToken = null;

            if (stream.GetByte() == 1)
                LastShareOnSutc = stream.GetInt32();
            else
                LastShareOnSutc = null;

            // Each share and unshare field has its own flag, so the encoding allows a timestamp
            // without an account id, or the reverse.
            if (stream.GetByte() == 1)
                LastShareByAccountId = stream.GetGuid();
            else
                LastShareByAccountId = null;

            if (stream.GetByte() == 1)
                LastUnshareOnSutc = stream.GetInt32();
            else
                LastUnshareOnSutc = null;

            if (stream.GetByte() == 1)
                LastUnshareByAccountId = stream.GetGuid();
            else
                LastUnshareByAccountId = null;
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter writer)
        {
            // Running byte total that each Write helper increases through ref; it becomes the
            // method's result.
            int length = 0;
            WriteGuid(writer, RequestId, ref length);
            WriteGuid(writer, TrackGroupId, ref length);

            if (ShareToken.HasValue)
            {
                WriteByte(writer, 1, ref length);
                WriteGuid(writer, ShareToken.Value, ref length);
            }
            else
                WriteByte(writer, 0, ref length);

            if (LastShareOnSutc.HasValue)
            {
                WriteByte(writer, 1, ref length);
                WriteInt32(writer, LastShareOnSutc.Value, ref length);
            }
            else
                WriteByte(writer, 0, ref length);

            if (LastShareByAccountId.HasValue)
            {
                WriteByte(writer, 1, ref length);
                WriteGuid(writer, LastShareByAccountId.Value, ref length);
            }
            else
                WriteByte(writer, 0, ref length);

            if (LastUnshareOnSutc.HasValue)
            {
                WriteByte(writer, 1, ref length);
                WriteInt32(writer, LastUnshareOnSutc.Value, ref length);
            }
            else
                WriteByte(writer, 0, ref length);

            if (LastUnshareByAccountId.HasValue)
            {
                WriteByte(writer, 1, ref length);
                WriteGuid(writer, LastUnshareByAccountId.Value, ref length);
            }
            else
                WriteByte(writer, 0, ref length);

            // With all five optional fields null, the body is the two Guids followed by five 0
            // bytes.
            return length;
        }
    }
}
