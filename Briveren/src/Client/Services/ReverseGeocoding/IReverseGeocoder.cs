/*
 * Abstracts reverse geocoding of one point, taking longitude before latitude, and reports a
 * minimum delay between queries.
 */
using Briveren.Data.General;

namespace Briveren.Client.Services.ReverseGeocoding
{
    public interface IReverseGeocoder
    {
        int MinDelayBetweenQueries { get; }
        ReverseGeoCodingResult ReverseGeocode(double lon, double lat);
    }
}
