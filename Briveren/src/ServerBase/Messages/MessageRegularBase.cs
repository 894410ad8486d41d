namespace Briveren.ServerBase.Messages
{
    /// <summary>
    /// A message that is not needed to be confirmed by the server. The message will be removed from the queue assuming its been routed to the server. If the connection is
    /// interrupted during sending the message, this message can be lost.
    /// </summary>
    public class MessageRegularBase : MessageBase
    {
        /// <summary>
        /// Time starts at 0 until it is set.
        /// </summary>
        public MessageRegularBase() : base()
        {
        }

        /// <summary>
        /// Reads only Time; a subclass reads its own fields after this.
        /// </summary>
        public MessageRegularBase(SerializedStream stream) : base(stream)
        {
        }
    }
}
