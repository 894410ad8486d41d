/*
 * Turns a longitude/latitude point into a ReverseGeoCodingResult using Google's reverse geocoding
 * JSON. ReverseGeocode downloads the response and renames every "results" key after the first. It
 * deserializes the text into the data-contract classes below and passes the object to
 * ToReverseGeoCodingResult. That step returns null for a rate-limit status, and an address of "-"
 * for a null object, a missing status or any status other than OK. Otherwise it takes the long
 * address and components from the first result and picks a short address from all results by a
 * fixed type priority. A network failure is logged and returns null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Briveren.Client.Services.Logging;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Briveren.Data.General;

namespace Briveren.Client.Services.ReverseGeocoding
{
    public static partial class Extensions
    {
        /// <summary>
        /// Keeps the first occurrence of oldValue and replaces every later one. Example: source
        /// "a,a,a", oldValue "a", newValue "b" gives first index 0 and last index 4, so the result
        /// is "a" + ",b,b" = "a,b,b". With no occurrence or exactly one, the source comes back
        /// unchanged.
        /// </summary>
        public static string ReplaceOtherThanFirstOccurence(this string source, string oldValue, string newValue)
        {
            var firstIndex = source.IndexOf(oldValue);
            var lastIndex = source.LastIndexOf(oldValue);
            if (firstIndex < 0 || firstIndex == lastIndex)
                return source;

            var result = source.Substring(0, firstIndex + oldValue.Length) + source.Substring(firstIndex + oldValue.Length).Replace(oldValue, newValue);
            return result;
        }

        public static ReverseGeoCodingResult ToReverseGeoCodingResult(this GoogleLookupAddressResult g)
        {
            if (g == null || g.Status == null)
            {
                return new ReverseGeoCodingResult
                           {
                               Provider = ReverseGeocodingProvider.Google,
                               LongAddress = "-",
                               ShortAddress = "-",
                           };
            }

            // OVER_QUERY_LIMIT alone yields null, so a caller can tell a rate limit apart from a
            // point with no address. The other listed error statuses, like any unknown status
            // below, yield an address of "-".
            switch (g.Status)
            {
                case "OVER_QUERY_LIMIT":
                    return null;
                case "ZERO_RESULTS":
                    return new ReverseGeoCodingResult
                           {
                               Provider = ReverseGeocodingProvider.Google,
                               LongAddress = "-",
                               ShortAddress = "-",
                           };
                case "REQUEST_DENIED":
                    return new ReverseGeoCodingResult
                           {
                               Provider = ReverseGeocodingProvider.Google,
                               LongAddress = "-",
                               ShortAddress = "-",
                           };
                case "INVALID_REQUEST":
                    return new ReverseGeoCodingResult
                           {
                               Provider = ReverseGeocodingProvider.Google,
                               LongAddress = "-",
                               ShortAddress = "-",
                           };
            }

            if (g.Status != "OK")
            {
                return new ReverseGeoCodingResult
                           {
                               Provider = ReverseGeocodingProvider.Google,
                               LongAddress = "-",
                               ShortAddress = "-",
                           };
            }

            // With status OK the code relies on Results holding at least one entry, since the long
            // address and the components both read Results[0].
            var result = new ReverseGeoCodingResult
            {
                Provider = ReverseGeocodingProvider.Google,
                LongAddress = GetLongAddress(g),
                ShortAddress = GetShortAddress(g),
                ResultComponents = GetResultComponents(g), 
            };
            return result;
        }

        private static ReverseGeocodingResultComponent[] GetResultComponents(GoogleLookupAddressResult g)
        {
            // The output array is sized to the first result's component list and filled index by
            // index, one component per Google component, with its type strings passed through
            // GetAttributes.
            var resultComponents = new ReverseGeocodingResultComponent[g.Results[0].AddressComponents.Length];
            for (int i = 0; i < g.Results[0].AddressComponents.Length; i++)
            {
                var component = g.Results[0].AddressComponents[i];
                var result = new ReverseGeocodingResultComponent
                {
                    LongString = component.LongName,
                    ShortString = component.ShortName,
                    Attributes = GetAttributes(component.Types),
                };
                resultComponents[i] = result;
            }

            return resultComponents;
        }

        private static string GetLongAddress(GoogleLookupAddressResult g)
        {
            return g.Results[0].FormattedAddress;
        }

        private static string GetShortAddress(GoogleLookupAddressResult g)
        {
            string result;

            // Tries result types in a fixed priority and returns the first match's formatted
            // address. The order is locality, a result with no types, a lone postal_town, a lone
            // postal_code, a postal code prefix, then administrative areas from level 3 up to
            // level 1. Example: with results typed ["route"] and ["locality","political"], the
            // second wins because locality is checked first.
            result = g.Results.Where(a => a.Types.Contains("political") && a.Types.Contains("locality")).Select(a => a.FormattedAddress).FirstOrDefault();

            if (result != null)
                return result;

            // try for empty type (probably a road)
            result = g.Results.Where(a => a.Types.Length == 0).Select(a => a.FormattedAddress).FirstOrDefault();
            if (result != null)
                return result;

            result = g.Results.Where(a => a.Types.Contains("postal_town") && a.Types.Length == 1).Select(a => a.FormattedAddress).FirstOrDefault();
            if (result != null)
                return result;

            result = g.Results.Where(a => a.Types.Contains("postal_code") && a.Types.Length == 1).Select(a => a.FormattedAddress).FirstOrDefault();
            if (result != null)
                return result;

            result = g.Results.Where(a => a.Types.Contains("postal_code_prefix") && a.Types.Contains("postal_code")).Select(a => a.FormattedAddress).FirstOrDefault();
            if (result != null)
                return result;

            result = g.Results.Where(a => a.Types.Contains("administrative_area_level_3") && a.Types.Contains("political")).Select(a => a.FormattedAddress).FirstOrDefault();
            if (result != null)
                return result;

            result = g.Results.Where(a => a.Types.Contains("administrative_area_level_2") && a.Types.Contains("political")).Select(a => a.FormattedAddress).FirstOrDefault();
            if (result != null)
                return result;

            result = g.Results.Where(a => a.Types.Contains("administrative_area_level_1") && a.Types.Contains("political")).Select(a => a.FormattedAddress).FirstOrDefault();
            if (result != null)
                return result;

            // ok, no luck with sane data, just use first one
            return g.Results[0].FormattedAddress;
        }
    }

    /// <summary>
    /// Each DataMember name is the JSON key read from the response, so renaming a property does not
    /// change what it binds to.
    /// </summary>
    [DataContract]
    public class GoogleAddressResult
    {
        [DataMember(Name = "types")]
        public string[] Types { get; set; }

        [DataMember(Name = "formatted_address")]
        public string FormattedAddress { get; set; }

        [DataMember(Name = "address_components")]
        public GoogleAddressComponent[] AddressComponents { get; set; }
    }

    [DataContract]
    public class GoogleAddressComponent
    {
        [DataMember(Name = "long_name")]
        public string LongName { get; set; }

        [DataMember(Name = "short_name")]
        public string ShortName { get; set; }

        [DataMember(Name = "types")]
        public string[] Types { get; set; }
    }

    [DataContract]
    public class GoogleLookupAddressResult
    {
        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "results")]
        public GoogleAddressResult[] Results { get; set; }
    }

    
    public class GoogleReverseGeocoder : IReverseGeocoder
    {
        private static readonly string API_URL = Constants.ReverseGeocodingUrl;
        /// <summary>
        /// Reported through MinDelayBetweenQueries as the required gap between consecutive queries.
        /// </summary>
        private const int RequestDelay = 1000;

        public ReverseGeoCodingResult ReverseGeocode(double lon, double lat)
        {
            // The invariant culture keeps a "." decimal separator on any device locale. Latitude
            // goes first: lon 10.5, lat 59.9 appends "&latlng=59.9,10.5".
            var requestUrl = string.Format(CultureInfo.InvariantCulture, "{0}&latlng={1},{2}", API_URL, lat, lon);
            Log.Information("Geocoding point {0},{1}", lon, lat);
            
            string response = string.Empty;
            try
            {
                using (var wc = new WebClient())
                {
                    // UTF-8 decoding keeps non-ASCII place names intact.
                    wc.Encoding = Encoding.UTF8;
                    response = wc.DownloadString(requestUrl);
                }
            }
            catch (Exception ex)
            {
                // Any download failure is logged with its stack trace and reported to the caller
                // as null, the same result as a rate limit.
                Log.Error(ex);
                return null;    
            }
            
            // Only the first "results" key in the text keeps the name the data contract maps.
            // Later ones become "results2", which the deserializer does not bind.
            response = response.ReplaceOtherThanFirstOccurence("\"results\"", "\"results2\"");
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(response)))
            {
                // If deserialization throws, extsys stays null, and the conversion then returns
                // the "-" address instead of failing.
                GoogleLookupAddressResult extsys = null;
                try
                {
                    DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(GoogleLookupAddressResult));
                    extsys = (GoogleLookupAddressResult)deserializer.ReadObject(ms);
                }
                catch
                {
                }

                var result = extsys.ToReverseGeoCodingResult();
                return result;
            }
        }

        public int MinDelayBetweenQueries
        {
            get
            {
                return RequestDelay;
            }
        }
    }
}
