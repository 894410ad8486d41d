/*
 * Shared constants for the message transport. The two marks frame each serialized container:
 * HeaderMark follows the length field, and FooterMark ends the frame and is checked after
 * decryption.
 */
namespace Briveren.ServerBase.Main
{
    public static class CommunicationConstants
    {
        public const int SocketConnectAndReceiveTimeOut = 15000;
        public const int ConnectionRetriesLimit = 3;
        public const int TimeOutRetriesLimit = 3;
        public readonly static byte[] FooterMark = new byte[] { 0x4D, 0x44 };       // MD (as HEX string)
        public readonly static byte[] HeaderMark = new byte[] { 0x15, 0x13 };       // 21, 19 (as decimal string)
        public const int ShortLivedConnectionConnectionIntervalInNormalSyncMode = 60;
        public const int ShortLivedConnectionConnectionIntervalInSlowSyncMode = 1800;
    }
}
