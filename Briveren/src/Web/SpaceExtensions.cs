/*
 * Formats Cyradex integer coordinates as WGS84 degrees by dividing by 100000, so 1442123 becomes
 * 14.42123.
 */
using System.Globalization;
using Briveren.Cyradex;

namespace Briveren.Web
{
    public static class SpaceExtensions
    {
        public static double ToGpsPosition (this int position)
        {
            return CyradexProjection.ToWsg84(position);
        }

        public static string ToGpsPositionString(this int position)
        {
            // The round-trip "R" format with the invariant culture always uses a dot, so the text
            // does not depend on the user's locale.
            return CyradexProjection.ToWsg84(position).ToString("R", CultureInfo.InvariantCulture);
        }

        public static string GetLatLonString(this int cyradexX, int cyradexY, string formatString = "{0}, {1}")
        {
            // The receiver is X, the longitude, but latitude Y fills {0} and longitude fills {1},
            // giving the usual latitude-then-longitude order.
            return string.Format(CultureInfo.InvariantCulture, formatString, cyradexY.ToGpsPositionString(), cyradexX.ToGpsPositionString());
        }
        
        public static bool IsValidWsg84PositionCoord(this double position)
        {
            // CyradexInvalidCoord divided by 100000 gives -9999.99999, which is below this limit,
            // so a converted invalid coordinate counts as invalid.
            return position > CyradexProjection.Wsg84InvalidCoordLimit;
        }
    }
}
