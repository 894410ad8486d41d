using System;

namespace Briveren.ServerBase.Messages
{
    /// <summary>
    /// A message which must get a respond from the server. The message will be requested as many as needed (dependant on current policy) until its responded.
    /// The server will use the request id to check whether the message has been received
    /// </summary>
    public class MessageRequestBase : MessageBase
    {
        /// <summary>
        /// MessageBase does not serialize RequestId; a subclass must write it in its body to put it
        /// on the wire.
        /// </summary>
        public Guid RequestId { get; set; }

        public MessageRequestBase() : base()
        {

        }

        public MessageRequestBase(SerializedStream stream) : base(stream)
        {

        }
    }
}
