using System;

namespace Briveren.Cyradex
{
    public static class CyradexProjection
    {
        /// <summary>
        /// Cyradex SDK v9 invalid coord
        /// </summary>
        public const int CyradexInvalidCoord = -999999999; 
        /// <summary>
        /// Wsg84 invalid coord
        /// </summary>
        public const double Wsg84InvalidCoordLimit = -9990.99999;

        public const double EarthRadius = 6372797.0;

        /// <summary>
        /// Has two axes: X and Y , latitude/longitude
        /// </summary>
        public const string ProjectionSystemEpsg4326 = "EPSG:4326";
        /// <summary>
        /// Cyradex coordinates are degrees times 100000. For example, 14.42123 degrees is stored
        /// as 1442123.
        /// </summary>
        public const double CyradexPositionMultiplier = 100000.0;
        public const string ProjectionSystem = ProjectionSystemEpsg4326; //We recommend using more common system

        /// <summary>
        /// Converts the specified cyradex position to wsg84 representation that is used for valu displaying on map. 
        /// </summary>
        /// <param name="position">The cyradex position.</param>
        public static double ToWsg84(int position)
        {
            return ((double)position) / CyradexPositionMultiplier;
        }

        public static double? ToWsg84(int? position)
        {
            if (position.HasValue)
            {
                return (double)position / CyradexPositionMultiplier; //$CodeCoverage$
            }
            return null;
        }

        /// <summary>
        /// Convert.ToInt32 rounds to the nearest integer, with halves going to even. Values outside
        /// the int range return -1.
        /// </summary>
        public static int ToCyradex(double position)
        {
            try
            {
                return Convert.ToInt32(position * CyradexPositionMultiplier);
            }
            catch (OverflowException exc)
            {
                return -1;
            }
        }
    }
}
