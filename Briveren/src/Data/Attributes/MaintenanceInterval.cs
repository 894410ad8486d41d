/*
 * Holds a maintenance interval in months and in meters, each nullable, plus a company-default
 * flag.
 */
namespace Briveren.Data.Attributes
{
    public class MaintenanceInterval
    {
        public MaintenanceInterval()
        {
        }

        public bool IsCompanyDefault { get; set; }
        public short? TimeIntervalInMonths { get; set; }
        public int? DistanceIntervalInMeters { get; set; }
    }
}
