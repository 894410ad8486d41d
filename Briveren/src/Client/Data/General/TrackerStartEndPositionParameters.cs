/*
 * A protobuf-serialized start or end point of a track group. It holds a position, an optional
 * address, a distance and a reverse-geocoding result kept as bytes.
 */
using System;
using Briveren.Data.Tracking;
using Briveren.Data.General;
using ProtoBuf;

namespace Briveren.Client.Data.General
{
    [ProtoContract]
    public struct TrackerStartEndPositionParameters
    {
        [ProtoMember(1)]
        public Guid TrackGroupId { get; set; }

        [ProtoMember(2)]
        public Position Position { get; set; }

        [ProtoMember(3)]
        public string CustomAddress { get; set; }

        [ProtoMember(4)]
        public byte[] ReverseGeocodingSerialized { get; set; }

        /// <summary>
        /// This is not a ProtoMember, so only the byte form is serialized and the getter rebuilds
        /// this lazily. Because the type is a struct, a cache filled on a copy is not seen by the
        /// original.
        /// </summary>
        private ReverseGeoCodingResult reverseGeoCoding { get; set; }
        public ReverseGeoCodingResult ReverseGeocoding
        {
            get
            {
                if (ReverseGeocodingSerialized != null && reverseGeoCoding == null)
                    reverseGeoCoding = ReverseGeoCodingResult.Deserialize(ReverseGeocodingSerialized);

                return (reverseGeoCoding != null ? reverseGeoCoding : null);
            }
            set
            {
                // The setter updates the cached object and the bytes together, and a null value
                // clears both.
                reverseGeoCoding = value;
                if (value == null)
                {
                    ReverseGeocodingSerialized = null;
                }
                else
                {
                    ReverseGeocodingSerialized = value.Serialize();
                }
            }
        }

        [ProtoMember(5)]
        public Guid? PositionTokenId { get; set; }

        [ProtoMember(6)]
        public int? Distance { get; set; }
    }
}
