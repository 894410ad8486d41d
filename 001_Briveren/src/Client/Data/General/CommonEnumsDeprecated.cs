using Briveren.Data.General;

namespace Briveren.Client.Data.General
{
    /// <summary>
    /// Which odometer reading the adjust dialog edits.
    /// </summary>
    public enum AdjustOdometerDialogType
    {
        Current,
        TrackGroupStart,
        TrackGroupEnd
    }

    public enum ExportTripType
    {
        GPX,
        KML
    }

    public enum FontType
    {
        /// <summary>
        /// Values start at 1, so default(FontType) is not a named member.
        /// </summary>
        FontAwesome = 1,
        Glyphicns = 2
    }

    public enum TimePeriod
    {
        ThisMonth,
        LastMonth,
        Last3Months,
        Last6Months,
        ThisYear,
        AllTime
    }
}
