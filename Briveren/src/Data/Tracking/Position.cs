using System;
using ProtoBuf;

namespace Briveren.Data.Tracking
{
    /// <summary>
    /// ProtoMember numbers 1 to 7 define the wire format. The two properties without a ProtoMember
    /// are never serialized.
    /// </summary>
    [ProtoContract]
    public class Position
    {
        /// <summary>
        /// Cyradex time when position was recorded (a number of seconds from 2001-01-01)
        /// </summary>
        [ProtoMember(1)]
        public int RecordedOnSutc { get; set; }

        /// <summary>
        /// Longitude (also known as X axis) in Cyradex coordinates
        /// </summary>
        [ProtoMember(2)]
        public int X { get; set; }

        /// <summary>
        /// Latitude (also known as Y axis) in Cyradex coordinates
        /// </summary>
        [ProtoMember(3)]
        public int Y { get; set; }

        /// <summary>
        /// Speed in Kilometers per hour
        /// </summary>
        [ProtoMember(4)]
        public ushort Speed { get; set; }

        /// <summary>
        /// Altitude above sea level in metres
        /// </summary>
        [ProtoMember(5)]
        public short? Altitude { get; set; }

        /// <summary>
        /// Horizontal accuracy in meters (0 - invalid, 1 - shows 10+, 2 - shows between 10 and 20 meters, 3 - 20+ meters, 4 - best accuracy)
        /// </summary>
        [ProtoMember(6)]
        public byte HorizontalAccuracy { get; set; }

        /// <summary>
        /// Vertical accuracy in meters (0 - invalid, 4 - best accuracy)
        /// </summary>
        [ProtoMember(7)]
        public byte VerticalAccuracy { get; set; }

        /// <summary>
        /// If true means that the server accepted only Cyradex time, not exact client time
        /// </summary>
        public bool RecordedOnSutcSpecified { get; set; }

        /// <summary>
        /// Time in Cyradex time when was the position recorded on the device. It is same as RecordedOnSutc if RecordedOnSutcSpecified property is true
        /// </summary>
        public int RecordedOnDeviceTimeSutc { get; set; }

        /// <summary>
        /// X is in 1/100000 of a degree. For example, X = 1442123 gives 14.42123.
        /// </summary>
        public double Longitude { get { return ((double)X) / 100000; } }

        public double Latitude { get { return ((double)Y) / 100000; } }

        /// <summary>
        /// Copies every property, including the two that are not serialized, so copies keep
        /// device-time details.
        /// </summary>
        public Position DeepCopy()
        {
            return new Position {
                                    HorizontalAccuracy = this.HorizontalAccuracy,
                                    VerticalAccuracy = this.VerticalAccuracy,
                                    Altitude = this.Altitude,
                                    RecordedOnSutc = this.RecordedOnSutc,
                                    Speed = this.Speed,
                                    X = this.X,
                                    Y = this.Y,
                                    RecordedOnSutcSpecified = this.RecordedOnSutcSpecified,
                                    RecordedOnDeviceTimeSutc = this.RecordedOnDeviceTimeSutc,
                                };
        }

        public override string ToString()
        {
            // Formats with the current culture, so the decimal separator in Latitude and Longitude
            // follows the device locale.
            return String.Format("Briveren.Data.Tracking.Position RecordedOnSutc={0}, X={1}, Y={2}, Latitude={3}, Longitude={4}, Altitude={5}, Speed={6}", this.RecordedOnSutc, this.X, this.Y, this.Latitude, this.Longitude, this.Altitude, this.Speed); //$CodeCoverage$
        }
    }
}
