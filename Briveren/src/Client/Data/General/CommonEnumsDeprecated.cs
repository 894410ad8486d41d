/*
 * Client-side enums for odometer adjustment dialogs, trip export formats, font families and
 * reporting periods. Several members are aliases that share another member's value, so one stored
 * number can read under more than one name.
 */
using Briveren.Data.General;

namespace Briveren.Client.Data.General
{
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

    /// <summary>
    /// The alias names add no new values: Awesome and AwesomeSolid are both 1, and the three Glyph
    /// spellings are all 2.
    /// </summary>
    public enum FontType
    {
        FontAwesome = 1,
        Glyphicns = 2,
        Awesome = FontAwesome,
        AwesomeSolid = FontAwesome,
        Glyph = Glyphicns,
        GlyphIcons = Glyphicns,
        Glyphicons = Glyphicns,
        Icomoon = 3,
        Icon = 4,
        Icons = 5,
        PhoneNormal = 6,
        Silk = 7,
        Title = 8,
        UltralightMed = 9
    }

    /// <summary>
    /// Implicit values run from ThisMonth 0 to AllTime 5, so Hour, Today and Week are set
    /// explicitly to 6–8; All, Month and Year reuse 5, 0 and 4.
    /// </summary>
    public enum TimePeriod
    {
        ThisMonth,
        LastMonth,
        Last3Months,
        Last6Months,
        ThisYear,
        AllTime,
        All = AllTime,
        Hour = 6,
        Today = 7,
        Week = 8,
        Month = ThisMonth,
        Year = ThisYear
    }
}
