/*
 * Computes the great-circle distance in metres between two points given in Cyradex coordinates
 * (degrees times 100000). It uses an arctangent form of the central angle and the projection's
 * Earth radius.
 */
using System;

namespace Briveren.Cyradex
{
    public static class Util
    {
        public static double DistanceD(int x1_lon, int y1_lat, int x2_lon, int y2_lat)
        {
            if (x1_lon == x2_lon && y1_lat == y2_lat)
                return 0;

            // Example: two points one degree of latitude apart (100000 units) give an angle of
            // π/180, which is about 111226 m.
            double s1 = Math.Sin(y1_lat / 100000.0 * Math.PI / 180.0);
            double s2 = Math.Sin(y2_lat / 100000.0 * Math.PI / 180.0);
            double c1 = Math.Cos(y1_lat / 100000.0 * Math.PI / 180.0);
            double c2 = Math.Cos(y2_lat / 100000.0 * Math.PI / 180.0);
            double c12 = Math.Cos((x2_lon - x1_lon) / 100000.0 * Math.PI / 180.0);
            double sin_deltta_long = Math.Sin((x2_lon - x1_lon) / 100000.0 * Math.PI / 180.0);

            double y = c2 * sin_deltta_long;
            double x = c1 * s2 - s1 * c2 * c12;
            double z = s1 * s2 + c1 * c2 * c12;
            double vc = y * y + x * x;
            double y1 = Math.Sqrt(vc);
            y = y1 / z;
            y1 = Math.Atan(y);
            // Atan returns a negative angle when z, the dot product, is negative, meaning the
            // points are more than 90° apart, and adding π gives the obtuse angle.
            while (y1 < 0)
                y1 = y1 + Math.PI;
            return y1 * CyradexProjection.EarthRadius;
        }

        public static long Distance(int x1, int y1, int x2, int y2)
        {
            // The cast drops the fractional metres.
            return (long)(DistanceD(x1, y1, x2, y2));
        }
    }
}
