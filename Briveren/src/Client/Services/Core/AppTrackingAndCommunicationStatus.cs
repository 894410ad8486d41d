/*
 * Has only three distinct values. Every later name is an alias that shares one of them, so
 * comparisons treat an alias and its target as the same value.
 */
namespace Briveren.Client.Services.Core
{
    public enum AppTrackingAndCommunicationStatus
    {
        Stopped,
        StoppingOrStarting,
        Running,
        /// <summary>
        /// Because aliases share values, a switch cannot have case labels for both Stopped and
        /// Undefined, since the compiler rejects duplicate cases. ToString may also return either
        /// name.
        /// </summary>
        Undefined = Stopped,
        None = Stopped,
        WaitingForStartStopToComplete = StoppingOrStarting,
        Started = Running,
        Tracking = Running,
        TrackingActive = Running,
        Recording = Running,
        TrackingAndConnected = Running
    }
}
