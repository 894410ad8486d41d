namespace Briveren.Client.Droid.Activities
{
    /// <summary>
    /// Indicates - where does dashboard activity need to navigate.
    /// </summary>
    public enum NavigateFromMainTo
    {
        /// <summary>
        /// Nowhere comes first, so it is the default (0) value.
        /// </summary>
        Nowhere,
        TripInProgress,
        TripDetail
    }
}
