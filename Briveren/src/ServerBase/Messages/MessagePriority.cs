/*
 * Defines three message priorities; High is zero and so is the default.
 */
namespace Briveren.ServerBase.Messages
{
    public enum MessagePriority
    {
        High,
        Medium,
        Low
    }
}
