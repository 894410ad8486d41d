/*
 * Idle aliases AllDone (2); NoProviderSet is set explicitly to 3, the next free value.
 */
namespace Briveren.Client.Services.Core
{
    public enum ReverseGeocodingManagerStatus
    {
        Unknown,
        InProcess,
        AllDone,
        Idle = AllDone,
        NoProviderSet = 3
    }
}
