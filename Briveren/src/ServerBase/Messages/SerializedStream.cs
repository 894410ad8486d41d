/*
 * Forward-only reader over a byte array that mirrors the MessageBase write helpers: each getter
 * reads at the current position and advances it by the value's width. Strings, int arrays and
 * dictionaries read a UInt16 count first, as the writers emit it. No bounds checks are made, so
 * reading past the end throws from the array index or BitConverter.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Briveren.ServerBase.Messages
{
    public class SerializedStream
    {
        #region Constructors and Destructors

        /// <summary>
        /// pos is the starting offset; the container deserializer passes 4 to skip the seed.
        /// </summary>
        public SerializedStream(byte[] data, int pos)
        {
            this.data = data;
            this.pos = pos;
        }

        #endregion

        #region Fields

        private byte[] data = null;
        private int pos = 0;


        #endregion

        #region Methods

        /// <summary>
        /// SetPosition and Skip accept any value without checks, so a bad position only surfaces on
        /// the next read.
        /// </summary>
        public void SetPosition(int pos)
        {
            this.pos = pos;
        }

        public void Skip(int count)
        {
            this.pos += count;
        }

        public int GetCurrentPosition()
        {
            return this.pos;
        }

        /// <summary>
        /// Returns the total buffer length, not the bytes left after the position.
        /// </summary>
        public int GetLength()
        {
            if (data == null) return 0;
            return data.Length;
        }

        public bool GetBool()
        {
            // Any nonzero byte reads as true.
            var ret = (data[pos] == 0x00 ? false : true);
            pos++;
            return ret;
        }

        public byte GetByte()
        {
            var ret = data[pos];
            pos++;
            return ret;
        }

        public UInt16 GetUInt16()
        {
            var ret = BitConverter.ToUInt16(data, pos);
            pos += 2;
            return ret;
        }

        public Int16 GetInt16()
        {
            var ret = BitConverter.ToInt16(data, pos);
            pos += 2;
            return ret;
        }

        public UInt32 GetUInt32()
        {
            var ret = BitConverter.ToUInt32(data, pos);
            pos += 4;
            return ret;
        }

        public Int32 GetInt32()
        {
            var ret = BitConverter.ToInt32(data, pos);
            pos += 4;
            return ret;
        }

        public UInt64 GetUInt64()
        {
            var ret = BitConverter.ToUInt64(data, pos);
            pos += 8;
            return ret;
        }

        public Int64 GetInt64()
        {
            var ret = BitConverter.ToInt64(data, pos);
            pos += 8;
            return ret;
        }

        public double GetDouble()
        {
            var ret = BitConverter.ToDouble(data, pos);
            pos += 8;
            return ret;
        }

        public string GetUtf8String()
        {
            // The prefix counts bytes, not characters: a prefix of 3 followed by "abc" advances
            // pos by 5.
            var messageLength = BitConverter.ToUInt16(data, pos);
            pos += 2;
            var messageString = Encoding.UTF8.GetString(data, pos, messageLength);
            pos += messageLength;
            return messageString;
        }

        public int[] GetIntArray()
        {
            var count = BitConverter.ToUInt16(data, pos);
            pos += 2;
            var retArray = new int[count];
            for (int i = 0; i < count; ++i)
            {
                retArray[i] = BitConverter.ToInt32(data, pos);
                pos += 4;
            }
            
            return retArray;
        }

        public Dictionary<int, int> GetDictionaryInt32Int32()
        {
            var count = BitConverter.ToUInt16(data, pos);
            pos += 2;
            // A repeated key in the data makes Add throw ArgumentException.
            var returnDict = new Dictionary<int, int>(count);
            for (int i = 0; i < count; ++i)
            {
                var key = BitConverter.ToInt32(data, pos);
                pos += 4;
                var value = BitConverter.ToInt32(data, pos);
                pos += 4;
                returnDict.Add(key, value);
            }

            return returnDict;
        }

        public Guid GetGuid()
        {
            byte[] guidByte = new byte[16];
            Buffer.BlockCopy(data, pos, guidByte, 0, 16);
            // Uses the same byte layout that Guid.ToByteArray produces in WriteGuid.
            var guid = new Guid(guidByte);
            pos += 16;
            return guid;
        }
        #endregion
    }
}
