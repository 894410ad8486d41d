namespace Briveren.Client.Services.Core
{
    /// <summary>
    /// Default value is Stopped; the middle state covers both directions.
    /// </summary>
    public enum AppTrackingAndCommunicationStatus
    {
        Stopped,
        StoppingOrStarting,
        Running,
    }
}
