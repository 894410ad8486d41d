/*
 * Reads and writes the binary bodies of two high-priority account synchronisation messages: a
 * per-account record and a closing marker that carries AccountsSyncVersion. Each class has a
 * reading constructor that consumes Time and then its fields from a SerializedStream in a fixed
 * order. Its writer emits the same body fields in the same order, so any field change has to be
 * made in both places together.
 */
using System;
using System.IO;
using Briveren.Data.General;
using Briveren.ServerBase.Messages;

namespace Briveren.BriverenServer.Messages
{
    public class MessageAccountSynchronisation : MessageRegularBase
    {
        /* CONSTRUCTORS */

        public MessageAccountSynchronisation()
        {
        }

        /// <summary>
        /// Time is read before the body fields, but WriteMessageBodyToBinaryWriter does not write
        /// it. Only the reads after Time have to mirror the writer's order.
        /// </summary>
        public MessageAccountSynchronisation(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();

            AccountClientId = stream.GetInt32();
            FirstName = stream.GetUtf8String();
            LastName = stream.GetUtf8String();
            // The byte is cast with no range check, so a value that no AccountType member defines
            // still becomes an AccountType.
            AccountType = (AccountType)stream.GetByte();
            AccountsSyncVersion = stream.GetInt32();
            IsDeleted = stream.GetBool();
            // AccountId is optional on read: it is parsed only while the stream is still short of
            // before_start + messageBodyLength. For example, a length of 40 with 40 bytes already
            // consumed skips it, and the property keeps its default, yet the writer always appends
            // the Guid. The test only checks that some bytes remain, not that a whole Guid does.
            if ((before_start + messageBodyLength) > stream.GetCurrentPosition())
                AccountId = stream.GetGuid();
        }

        /* PROPERTIES */

        public int AccountClientId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }
        
        public AccountType AccountType { get; set; }
        
        public int AccountsSyncVersion { get; set; }

        public bool IsDeleted { get; set; }

        public Guid AccountId { get; set; }
        
        /* SERIALIZATION */

        public override UInt16 SerializedType
        {
            get { return 300; }
        }

        public override MessagePriority Priority
        {
            get { return MessagePriority.High; }
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;

            WriteInt32(b, AccountClientId, ref bodySize);
            WriteUtf8String(b, FirstName, ref bodySize);
            WriteUtf8String(b, LastName, ref bodySize);
            WriteByte(b, (byte)AccountType, ref bodySize);
            WriteInt32(b, AccountsSyncVersion, ref bodySize);
            WriteBool(b, IsDeleted, ref bodySize);
            WriteGuid(b, AccountId, ref bodySize);

            return bodySize;
        }
    }

    public class MessageAccountsSynchronisationDone : MessageRegularBase
    {
        /* CONSTRUCTORS */

        public MessageAccountsSynchronisationDone()
        {
        }

        public MessageAccountsSynchronisationDone(SerializedStream stream, int messageBodyLength)
        {
            int before_start = stream.GetCurrentPosition();
            Time = stream.GetInt32();

            AccountsSyncVersion = stream.GetInt32();
        }
        
        /* PROPERTIES */
        
        public int AccountsSyncVersion { get; set; }

        /* SERIALIZATION */

        public override UInt16 SerializedType
        {
            get { return 301; }
        }

        public override MessagePriority Priority
        {
            get { return MessagePriority.High; }
        }

        protected override int WriteMessageBodyToBinaryWriter(BinaryWriter b)
        {
            int bodySize = 0;

            WriteInt32(b, AccountsSyncVersion, ref bodySize);

            return bodySize;
        }
    }
}
