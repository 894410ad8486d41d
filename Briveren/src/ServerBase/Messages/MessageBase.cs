/*
 * Base type for wire messages, each serialized as an 8-byte header (length, type, time) followed
 * by a subclass body. Every write helper takes a writer that may be null and a running length, so
 * one code path both writes bytes and, given a null writer, only measures size. GetSerializedSize
 * relies on this measuring mode. Serialize first writes a zero length and patches it once the body
 * size is known. Messages compare by Time, earliest first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Briveren.ServerBase.Messages
{
    public class MessageBase : IComparable<MessageBase>
    {
        public int Time { get; set; }

        public virtual ushort SerializedType { get { return 0; } }

        public virtual MessagePriority Priority { get { return MessagePriority.Medium; } }

        /// <summary>
        /// An earlier Time sorts first, and equal times compare as equal.
        /// </summary>
        int IComparable<MessageBase>.CompareTo(MessageBase other)
        {
            if (other.Time > Time) return -1;
            else if (other.Time == Time) return 0;
            else return 1;
        }

        protected MessageBase()
        {

        }

        /// <summary>
        /// Only Time is read here, although length and type are written ahead of it, so the stream
        /// must already sit past those two fields.
        /// </summary>
        protected MessageBase(SerializedStream stream)
        {
            Time = stream.GetInt32();
        }

        /// <summary>
        /// bufferSize only sets the stream's initial capacity; the result holds exactly the bytes
        /// written.
        /// </summary>
        public byte[] Serialize(int bufferSize)
        {
            using (MemoryStream ms = new MemoryStream(bufferSize))
            using (BinaryWriter b = new BinaryWriter(ms))
            {
                Serialize(b);

                // Closing flushes the writer, and MemoryStream.ToArray still works after the
                // stream is closed.
                b.Close();

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Returns the full message size including the length field. The start position is captured
        /// so the length is patched at this message's own start, which matters when several
        /// messages share one writer inside a container.
        /// </summary>
        public int Serialize(BinaryWriter b)
        {
            var position = b.BaseStream.Position;

            int messageSerializedSize = 0;

            messageSerializedSize += WriteMessageHeaderToBinaryWriter(b);
            messageSerializedSize += WriteMessageBodyToBinaryWriter(b);

            // The stored length excludes its own two bytes: a 6-byte body gives 8 + 6 = 14 bytes
            // written, so 12 is stored.
            WriteLength(b, position, messageSerializedSize - /* lenght 2 */2);

            return messageSerializedSize;
        }

        public int GetSerializedSize()
        {
            // Passing null makes every helper skip writing and only add widths, so overrides of
            // the body writer must handle a null writer.
            return WriteMessageHeaderToBinaryWriter(null) + WriteMessageBodyToBinaryWriter(null);
        }

        protected virtual int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            return 0;
        }

        /// <summary>
        /// Seeks back, writes the length as UInt16, then restores the position so that later writes
        /// continue at the end.
        /// </summary>
        protected void WriteLength(BinaryWriter b, long position, int length)
        {
            var currentPos = b.BaseStream.Position;

            b.Seek((int)position, SeekOrigin.Begin);
            b.Write((ushort)length);

            b.Seek((int)currentPos, SeekOrigin.Begin);
        }

        protected void WriteBool(BinaryWriter b, bool value, ref int len)
        {
            if (b != null) b.Write((byte)(value ? 0x01 : 0x00));
            len += 1;
        }

        protected void WriteByte(BinaryWriter b, byte value, ref int len)
        {
            if (b != null) b.Write(value);
            len += 1;
        }

        protected void WriteUInt16(BinaryWriter b, UInt16 value, ref int len)
        {
            if (b != null) b.Write(value);
            len += 2;
        }

        protected void WriteInt16(BinaryWriter b, Int16 value, ref int len)
        {
            if (b != null) b.Write(value);
            len += 2;
        }

        protected void WriteUInt32(BinaryWriter b, UInt32 value, ref int len)
        {
            if (b != null) b.Write(value);
            len += 4;
        }

        protected void WriteInt32(BinaryWriter b, Int32 value, ref int len)
        {
            if (b != null) b.Write(value);
            len += 4;
        }

        protected void WriteInt64(BinaryWriter b, Int64 value, ref int len)
        {
            if (b != null) b.Write(value);
            len += 8;
        }

        protected void WriteDouble(BinaryWriter b, double value, ref int len)
        {
            if (b != null) b.Write(value);
            len += 8;
        }

        /// <summary>
        /// Writes a UInt16 byte count and then the UTF-8 bytes; a null value is written with length
        /// 0, so it reads back as an empty string. For example, "héllo" encodes to 6 bytes and adds
        /// 8.
        /// </summary>
        protected void WriteUtf8String(BinaryWriter b, string value, ref int len)
        {
            var enc = new UTF8Encoding();
            byte[] data;

            if (value == null) data = new byte[0];
            else
                data = enc.GetBytes(value);

            if (b != null)
            {
                b.Write((UInt16)data.Length);
                b.Write(data);
            }

            len += data.Length + 2;
        }

        /// <summary>
        /// Writes the count as UInt16 and then 4 bytes per element, treating a null array as empty;
        /// three ints add 2 + 12 = 14.
        /// </summary>
        protected void WriteIntArray(BinaryWriter b, int[] value, ref int len)
        {
            int actualSize = 0;
            if (value != null) actualSize = value.Length;

            if (b != null)
            {
                b.Write((UInt16)actualSize);
                if (value != null)
                {
                    for (uint i = 0; i < value.Length; i++)
                    {
                        b.Write(value[i]);
                    }
                }
            }

            len += (actualSize * 4) + 2;
        }

        /// <summary>
        /// Writes the count as UInt16 and then each entry as a key and a value of Int32, 8 bytes
        /// per entry, in the dictionary's enumeration order.
        /// </summary>
        protected void WriteDictionaryInt32Int32(BinaryWriter b, Dictionary<int, int> value, ref int len)
        {
            int actualSize = 0;
            if (value != null) actualSize = value.Count;

            if (b != null)
            {
                b.Write((UInt16)actualSize);
                if (value != null)
                {
                    foreach (var dictionaryItem in value)
                    {
                        b.Write(dictionaryItem.Key);
                        b.Write(dictionaryItem.Value);
                    }
                }
            }

            len += (actualSize * 8) + 2;
        }

        /// <summary>
        /// Always adds 16 bytes from Guid.ToByteArray, in the layout that SerializedStream.GetGuid
        /// reads back.
        /// </summary>
        protected void WriteGuid(BinaryWriter b, Guid value, ref int len)
        {
            byte[] guidValue = value.ToByteArray();

            if (b != null) b.Write(guidValue);

            len += 16;
        }

        #region private members

        /// <summary>
        /// The zero length is a placeholder that WriteLength overwrites, and the header is 8 bytes.
        /// </summary>
        private int WriteMessageHeaderToBinaryWriter(BinaryWriter b)
        {
            int len = 0;

            WriteUInt16(b, 0, ref len);             // Length ; This needs to be the first filed to be sent
            WriteUInt16(b, SerializedType, ref len);
            WriteInt32(b, Time, ref len);

            return len;
        }

        #endregion
    }
}
