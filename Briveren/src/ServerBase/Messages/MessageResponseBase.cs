namespace Briveren.ServerBase.Messages
{
    /// <summary>
    /// A message which is not expecting to recieve a reponse
    /// </summary>
    public class MessageResponseBase : MessageBase
    {
        public MessageResponseBase() : base()
        {

        }

        /// <summary>
        /// Reads only Time from the stream.
        /// </summary>
        public MessageResponseBase(SerializedStream stream) : base(stream)
        {
        }
    }
}
