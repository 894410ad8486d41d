using System;

namespace Briveren.ServerBase.Messages
{
    /// <summary>
    /// These messages are send by servers to notify the request server a request has processed so it can delete its future requests if they are still in queue
    /// </summary>
    public class MessageRequestRespondedBase : MessageBase
    {
        public Guid RequestId { get; set; }

        public MessageRequestRespondedBase() : base () 
        {

        }

        /// <summary>
        /// Reads only Time; RequestId is left empty unless a subclass reads it.
        /// </summary>
        public MessageRequestRespondedBase(SerializedStream stream) : base(stream)
        {
        }
    }
}
