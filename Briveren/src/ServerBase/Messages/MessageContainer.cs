/*
 * Packs messages into one encrypted frame. The header holds the length, the mark, a random 4-byte
 * seed, the version, the flags and the message count; the messages follow, then the footer mark.
 * After writing, the total length is patched at offset 0, and everything from the version byte
 * onward is encrypted with RC4, keyed by the given key or the built-in one plus the seed. Flag
 * bits 0x01 and 0x02 carry RequestingResponse and MessageQueueEmpty.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Briveren.ServerBase.Main;
using System;

namespace Briveren.ServerBase.Messages
{
    public class MessageContainer
    {
        #region Constructors and Destructors

        private static readonly byte[] unauthorizedKey = new byte[]
                                                             {
                                                                 (byte) 'P', (byte) 'L', (byte) 'A',
                                                                 (byte) 'C', (byte) 'E', (byte) 'H', (byte) 'D'
                                                             };

        public const byte ContainerVersion = 0x01;

        /// <summary>
        /// The slots start null and must all be filled before Serialize, which calls Serialize on
        /// each message.
        /// </summary>
        public MessageContainer(int numOfMessages)
        {
            Messages = new MessageBase[numOfMessages];
        }
        /// <summary>
        /// Wraps a single response, with RequestingResponse cleared.
        /// </summary>
        public MessageContainer(MessageResponseBase response)
        {
            RequestingResponse = false;
            Messages = new MessageBase[1];
            Messages[0] = response;
        }

        public MessageContainer(MessageBase[] messages)
        {
            Messages = messages;
        }

        #endregion

        #region Public Properties
        private byte containerFlags = 0x00;
        public byte ContainerFlags
        {
            get { return containerFlags; }
            set { containerFlags = value; }
        }

        public bool RequestingResponse
        {
            get { return (containerFlags & (byte)0x01) > 0; }
            // Setting true ORs in bit 0x01 and false masks it out; the other flag bits stay
            // unchanged.
            set { if (value) containerFlags |= (byte)0x01; else containerFlags &= unchecked((byte) ~(0x01)); }
        }

        public bool MessageQueueEmpty
        {
            get { return (containerFlags & (byte)0x02) > 0; }
            set { if (value) containerFlags |= (byte)(0x02); else containerFlags &= unchecked((byte) ~(0x02)); }
        }

        internal static byte[] UnauthorizedKey
        {
            get
            {
                return unauthorizedKey;
            }
        }

        /// <summary>
        /// One generator shared by all instances supplies the per-container seed.
        /// </summary>
        static RandomNumberGenerator random = RandomNumberGenerator.Create();

        public MessageBase[] Messages { get; set; }

        #endregion

        #region Public Methods

        public byte[] Serialize(int bufferSize, byte[] key)
        {
            using (MemoryStream ms = new MemoryStream(bufferSize))
            using (BinaryWriter b = new BinaryWriter(ms))
            {
                int containerSerializedSize = 0;

                byte[] seed = new byte[4];

                // A fresh seed per container changes the RC4 key between frames, even when the
                // same key is used.
                random.GetBytes(seed);

                containerSerializedSize += WriteContainerHeader(b, seed);                

                // Resets the running size to the stream position, which is the 10-byte header when
                // the stream starts empty.
                containerSerializedSize = (ushort)ms.Position;

                foreach (var message in Messages)
                {
                    // Each message serializes itself in place and patches its own length.
                    containerSerializedSize += (ushort)message.Serialize(b);
                }

                containerSerializedSize += WriteContainerFooter(b);
                b.Seek(0, SeekOrigin.Begin);
                // The stored length excludes this 2-byte field; for example, a 10-byte header, one
                // 14-byte message and a 2-byte footer total 26, so 24 is stored.
                b.Write((ushort)(containerSerializedSize - /* length 2*/ 2));

                b.Close();

                var bytes = ms.ToArray();

                // Offset 8 skips the length, mark and seed, which the reader needs in the clear to
                // rebuild the key; the footer is encrypted as well.
                Util.RC4(ref bytes, 8, containerSerializedSize - 8, key == null ? unauthorizedKey : key, seed);
                
                return bytes;
            }

        }

        public int WriteContainerFooter(BinaryWriter b)
        {
            int len = 0;

            if (b != null)
            {
                b.Write(CommunicationConstants.FooterMark);
            }
            len += 2;

            return len;
        }

        #endregion

        #region Private Members
        /// <summary>
        /// Writes 10 bytes, with a zero length placeholder that Serialize later overwrites.
        /// </summary>
        private int WriteContainerHeader(BinaryWriter b, byte[] seed)
        {
            int len = 0;

            if (b != null) b.Write((UInt16)0x00);
            len += 2;
            if (b != null)
            {
                b.Write(CommunicationConstants.HeaderMark);
            }
            len += 2;
            if (b != null) b.Write(seed);
            len += 4;
            if (b != null) b.Write(ContainerVersion);
            len += 1;
            if (b != null) b.Write(containerFlags);
            len += 1;
            if (b != null) b.Write((UInt16) Messages.Length);
            len += 2;

            return len;
        }

        #endregion

    }
}
