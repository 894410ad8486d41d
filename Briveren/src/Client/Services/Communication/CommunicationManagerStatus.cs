/*
 * Gives the communication manager three connection states; NotConnected is the zero default.
 */
namespace Briveren.Client.Services.Communication
{
    public enum CommunicationManagerStatus
    {
        NotConnected,
        Connecting,
        Connected,
    }
}
