using System;
using System.Text;
using SQLite;
using Briveren.CloudPlatform;
using Briveren.Data.General;

namespace Briveren.Client.Data.Model
{
    /// <summary>
    /// One continuous part of a trip, as recorded on the device or received from the server.
    /// The stored columns are those of the Track table (initial script plus the 1-to-2 upgrade).
    /// </summary>
    public class Track
    {
        [PrimaryKey, AutoIncrement]
        public int TrackId { get; set; }

        /// <summary>
        /// Id of the trip (track group) this track belongs to.
        /// </summary>
        [Indexed]
        public Guid TrackGroupId { get; set; }

        public long? ServerTrackId { get; set; }

        public long InstallationId { get; set; }

        public int PlatformId { get; set; }

        [Ignore]
        public PlatformInfo Platform { get { return (PlatformInfo)(byte)PlatformId; } set { PlatformId = (int)value; } }

        public int TrackOriginId { get; set; }

        [Ignore]
        public TrackOrigin TrackOrigin { get { return (TrackOrigin)(byte)TrackOriginId; } set { TrackOriginId = (int)value; } }

        public int? AssetId { get; set; }

        public string Name { get; set; }

        public int EndCutReasonId { get; set; }

        [Ignore]
        public CutReason EndCutReason { get { return (CutReason)(byte)EndCutReasonId; } set { EndCutReasonId = (int)value; } }

        public int StartedOnSutc { get; set; }

        public int FinishedOnSutc { get; set; }

        /// <summary>
        /// Track length already counted into the vehicle odometer (reset by a manual calibration).
        /// </summary>
        public int OdometerOffset { get; set; }

        public long OdometerStart { get; set; }

        public long OdometerEnd { get; set; }

        #region Start and end positions

        [Indexed]
        public int? XFrom { get; set; }

        [Indexed]
        public int? YFrom { get; set; }

        public string LongAddressFrom { get; set; }

        public string ShortAddressFrom { get; set; }

        public string SerializedReverseGeocodingFrom { get; set; }

        public bool ReverseGeocodingFromOnServer { get; set; }

        public int PlaceIdFrom { get; set; }

        [Indexed]
        public int? XTo { get; set; }

        [Indexed]
        public int? YTo { get; set; }

        public string LongAddressTo { get; set; }

        public string ShortAddressTo { get; set; }

        public string SerializedReverseGeocodingTo { get; set; }

        public bool ReverseGeocodingToOnServer { get; set; }

        public int PlaceIdTo { get; set; }

        /// <summary>
        /// The start address; setting it stores the serialized result and its long and short
        /// address texts, null clears them.
        /// </summary>
        [Ignore]
        public ReverseGeoCodingResult ReverseGeocodingFrom
        {
            get { return ReverseGeoCodingResult.Deserialize(SerializedReverseGeocodingFrom); }
            set
            {
                SerializedReverseGeocodingFrom = value == null ? null : Encoding.UTF8.GetString(value.Serialize());
                LongAddressFrom = value == null ? null : value.LongAddress;
                ShortAddressFrom = value == null ? null : value.ShortAddress;
            }
        }

        /// <summary>
        /// The end address, stored the same way as <see cref="ReverseGeocodingFrom"/>.
        /// </summary>
        [Ignore]
        public ReverseGeoCodingResult ReverseGeocodingTo
        {
            get { return ReverseGeoCodingResult.Deserialize(SerializedReverseGeocodingTo); }
            set
            {
                SerializedReverseGeocodingTo = value == null ? null : Encoding.UTF8.GetString(value.Serialize());
                LongAddressTo = value == null ? null : value.LongAddress;
                ShortAddressTo = value == null ? null : value.ShortAddress;
            }
        }

        #endregion

        #region Statistics

        /// <summary>
        /// Duration in seconds.
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// Length in meters.
        /// </summary>
        public int TrackLength { get; set; }

        public bool Speeding { get; set; }

        public ushort? MinSpeed { get; set; }

        public ushort? MaxSpeed { get; set; }

        public ushort? DownAlt { get; set; }

        public ushort? UpAlt { get; set; }

        public short? MinAlt { get; set; }

        public short? MaxAlt { get; set; }

        public int LeftBoundary { get; set; }

        public int RightBoundary { get; set; }

        public int TopBoundary { get; set; }

        public int BottomBoundary { get; set; }

        public long SumOfSpeedMeasurements { get; set; }

        public long SumOfAltitudeMeasurements { get; set; }

        public int NumberOfValidPositions { get; set; }

        public int NumberOfValidAltitudes { get; set; }

        /// <summary>
        /// Average speed received from the server for tracks not measured on this device.
        /// </summary>
        public ushort? AverageSpeedPrecomputed { get; set; }

        public short? AverageAltPrecomputed { get; set; }

        /// <summary>
        /// Average of the measured speeds, or the precomputed value when nothing was measured here.
        /// </summary>
        [Ignore]
        public ushort? AverageSpeed
        {
            get { return NumberOfValidPositions > 0 ? (ushort?)(SumOfSpeedMeasurements / NumberOfValidPositions) : AverageSpeedPrecomputed; }
        }

        /// <summary>
        /// Average of the measured altitudes, or the precomputed value when nothing was measured here.
        /// </summary>
        [Ignore]
        public short? AverageAlt
        {
            get { return NumberOfValidAltitudes > 0 ? (short?)(SumOfAltitudeMeasurements / NumberOfValidAltitudes) : AverageAltPrecomputed; }
        }

        #endregion

        public bool IsClosed { get; set; }

        public bool IsInTrash { get; set; }

        /// <summary>
        /// Set when the server confirmed the start (resp. end) of this track.
        /// </summary>
        public bool IsStartOnServer { get; set; }

        public bool IsEndOnServer { get; set; }
    }
}
