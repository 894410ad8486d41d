/*
 * Turns a serialized stream into a single MessageBase instance.
 */
namespace Briveren.ServerBase.Messages
{
    public interface IMessageDeserializer
    {
        MessageBase Deserialize(SerializedStream stream);
    }
}
