/*
 * Names four kinds of position lookup: the start and end of a track, and the start and end of a
 * group not measured by GPS. Every later name is an alias of one of these four values, so an alias
 * compares equal to its target and a switch may use only one name per value.
 */
namespace Briveren.Client.Services.Core
{
    public enum PositionTaskType
    {
        TrackStartLocation,
        TrackEndLocation,
        NonGpsMeasuredTrackGroupStartLocation,
        NonGpsMeasuredTrackGroupEndLocation,
        From = TrackStartLocation,
        Origin = TrackStartLocation,
        TrackFrom = TrackStartLocation,
        To = TrackEndLocation,
        Destination = TrackEndLocation,
        TripEnd = TrackEndLocation,
        CurrentGroup = NonGpsMeasuredTrackGroupStartLocation,
        WaypointGroup = NonGpsMeasuredTrackGroupEndLocation
    }
}
