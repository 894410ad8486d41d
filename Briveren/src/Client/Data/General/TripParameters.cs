/*
 * Describes a trip's name, permission, asset, attribute values and GPS tracking flag, serialized
 * as a DataContract.
 */
using Briveren.Data.General;
using Briveren.Client.Localization;
using System.Runtime.Serialization;

namespace Briveren.Client.Data.General
{
    [DataContract]
    public class TripParameters
    {

        /// <summary>
        /// Each call builds a new instance, and the name is read from the localized resources at
        /// call time.
        /// </summary>
        public static TripParameters GetDefaultTripParameters()
        {
            return new TripParameters() {
                                            AssetId = null,
                                            Name = i18n.TripNameControl_NoTripName,
                                            Permission = Permission.Public,
                                            AttributeValueIds = null,
                                            GpsTrackingEnabled = true,
                                       };
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Permission Permission { get; set; }

        [DataMember]
        public int? AssetId { get; set; }

        [DataMember]
        public int[] AttributeValueIds { get; set; }

        /// <summary>
        /// This is nullable so that data stored without the member reads back as null.
        /// GpsTrackingEnabled turns that null into true.
        /// </summary>
        [DataMember]
        public bool? GpsTrackingEnabledStorage { get; set; }

        /// <summary>
        /// This is not a DataMember, so only the storage property above is serialized.
        /// </summary>
        public bool GpsTrackingEnabled
        {
            get
            {
                return GpsTrackingEnabledStorage ?? true; //Default is true for compatibility
            }
            set
            {
                GpsTrackingEnabledStorage = value;
            }
        }
    }
}
