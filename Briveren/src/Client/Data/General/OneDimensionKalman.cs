/*
 * Smooths a stream of numbers with a scalar Kalman filter. Each update moves x toward the new
 * measurement by the gain k, which is derived from p, q and r.
 */
namespace Briveren.Client.Data.General
{
    public class OneDimensionKalman
    {
        public OneDimensionKalman(double initialMeasurement)
        {
            x = initialMeasurement;
        }

        double k;
        double q = 0.0003;
        double r = 0.009;
        double p = 1;
        double x = 0;
        private void MeasurementUpdate()
        {
            // Example: on the first call p=1 gives k≈0.991 and then p≈0.0089, so the next k is
            // about 0.506.
            k = (p + q) / (p + q + r);
            p = (r * (p + q)) / (r + p + q);
        }
        public double update(double measurement)
        {
            MeasurementUpdate();
            double result = x + (measurement - x) * k;
            x = result;
            return result;
        }
    }
}
