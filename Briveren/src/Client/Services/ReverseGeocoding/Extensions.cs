using System;
using System.Collections.Generic;
using Briveren.Data.General;

namespace Briveren.Client.Services.ReverseGeocoding
{
    public static partial class Extensions
    {
        /// <summary>
        /// Maps Google's address component types (e.g. "street_number") to the matching
        /// Google_* attributes; types with no matching attribute are left out.
        /// </summary>
        public static ReverseGeocodingResultComponentAttribute[] GetAttributes(string[] googleTypes)
        {
            var attributes = new List<ReverseGeocodingResultComponentAttribute>();
            if (googleTypes == null)
                return attributes.ToArray();

            foreach (var googleType in googleTypes)
            {
                ReverseGeocodingResultComponentAttribute attribute;
                if (Enum.TryParse("Google_" + googleType, out attribute))
                    attributes.Add(attribute);
            }
            return attributes.ToArray();
        }
    }
}
