using Briveren.Data.Sync;

namespace Briveren.Client.Services.Resources
{
    /// <summary>
    /// Keys of the sync parameters that the peer (server) reports about the tracking data it has
    /// received; the values are the wire keys of <see cref="SyncParametersIdentifiers"/>.
    /// </summary>
    public static class PeerSessionSyncParameter
    {
        public const int LastReceivedTrackId = (int)SyncParametersIdentifiers.LastTrackId;
        public const int LastReceiveTrackClosedBool = (int)SyncParametersIdentifiers.LastTrackClosed;
        public const int LastReceiveTrackPointRecordedOnSutc = (int)SyncParametersIdentifiers.LastPointRecordedOnSutc;
        public const int LastTripBookChangeVersion = (int)SyncParametersIdentifiers.LastTripBookChangeVersion;
    }
}
