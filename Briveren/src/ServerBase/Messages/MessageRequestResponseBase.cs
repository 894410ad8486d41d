using System;

namespace Briveren.ServerBase.Messages
{
    /// <summary>
    /// A message which is responding to a request. Similar to a MessageResponeBase but since it's associated to a request, it might need to get requested and once the request is responded back
    /// by the server, it should not be requested after that. This way, a request can be responded by the different servers. For example a request is going to get responded but the connection
    /// is lost before the respond reachs the client but the server already side processed the request and there's no point processing it again. However, if there is a necessity for a server to not 
    /// get knowledge about the request respond, the sooner server will request the respond needs to be dealt with accordingly
    /// </summary>
    public class MessageRequestResponseBase : MessageBase
    {
        /// <summary>
        /// Not written by MessageBase. A subclass must serialize it itself, so that the receiving
        /// side can match this response to its request and stop requesting it.
        /// </summary>
        public Guid RequestId { get; set; }

        public MessageRequestResponseBase() : base() 
        {

        }

        /// <summary>
        /// Reads only Time; RequestId is not read here.
        /// </summary>
        public MessageRequestResponseBase(SerializedStream stream) : base(stream)
        {
        }
    }
}
