/*
 * Reverses container serialization on a buffer that begins at the seed. The first 4 bytes become
 * the seed, the rest is decrypted in place and the footer is checked. Then version, flags and
 * count are read, and each message is handed to the supplied deserializer. Too little data, a bad
 * footer, an unknown version or a null message all return null.
 */
using Briveren.Client.Services.Logging;
using Briveren.ServerBase.Main;
using System;

namespace Briveren.ServerBase.Messages
{
    public class MessageContainerDeserializer
    {
        #region Public Methods

        public MessageContainer Deserialize(IMessageDeserializer messageDeserializer, byte[] data, byte[] key)
        {
            if (data.Length < 4)
            {
                return null;
            }

            var RC4key = new byte[4];
            Buffer.BlockCopy(data, 0, RC4key, 0, 4);
            // Decrypts in place, so the caller's array is changed.
            Util.RC4(ref data, 4, data.Length - 4, key == null ? MessageContainer.UnauthorizedKey : key, RC4key);

            // A wrong key or a corrupted frame shows up here as a mismatched footer.
            if (data[data.Length - 2] != CommunicationConstants.FooterMark[0] ||
                data[data.Length - 1] != CommunicationConstants.FooterMark[1])
            {
                return null;
            }

            // Position 4 skips the seed and lands on the version byte.
            var ms = new SerializedStream(data,4);

            var containerversion = ms.GetByte();

            if (containerversion != 0x01)
            {
                Log.Error("Unsupported protocol version ! version {0}", containerversion);
                return null;
            }

            var containerFlags = ms.GetByte();

            var length = ms.GetUInt16();

            var retMsgContainer = new MessageContainer(length);
            retMsgContainer.ContainerFlags = containerFlags;

            for (var i = 0; i < length; i++)
            {
                var message = messageDeserializer.Deserialize(ms);
                if (message == null) return null;
                retMsgContainer.Messages[i] = message;
            }
            return retMsgContainer;
        }

        #endregion
    }
}
