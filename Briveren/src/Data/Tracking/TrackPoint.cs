using System;
using ProtoBuf;
using Briveren.Cyradex;

namespace Briveren.Data.Tracking
{
    /// <summary>
    /// The ordering compares RecordedOnSutc only, so points recorded in the same second compare as
    /// equal.
    /// </summary>
    [ProtoContract]
    public class TrackPoint : IComparable<TrackPoint>
    { 
        /// <summary>
        /// Time when position was recorded in Cyradex time (seconds from 2001-01-01, GMT)
        /// </summary>
        [ProtoMember(1)]
        public int RecordedOnSutc { get; set; }

        /// <summary>
        /// Phone GSM signal level at this moment - 6 best, 0 lowest
        /// </summary>
        [ProtoMember(2)]
        public byte GSMSignal { get; set; }

        [ProtoMember(3)]
        public byte InternetConnectivity { get; set; }

        [ProtoMember(4)]
        public byte BatteryStatus { get; set; }

        /// <summary>
        /// Distance from trip start in meter. Int type for proto.
        /// </summary>
        [ProtoMember(5)]
        public int DistanceFromStart
        {
            get { return (int)DistanceFromStartD; }
            set { DistanceFromStartD = value; }
        }

        /// <summary>
        /// Distance from trip start in meter.
        /// </summary>
        public double DistanceFromStartD { get; set; }

        /// <summary>
        /// Duration from Trip start in seconds.
        /// </summary>
        [ProtoMember(6)]
        public int DurationFromStart { get; set; }

        /// <summary>
        /// Position data
        /// </summary>
        public virtual Position Position
        {
            get
            {
                if (this.PositionStore != null)
                {
                    // A stored position without its own time takes the track point's time. This
                    // changes the stored object on the first read.
                    if (this.PositionStore.RecordedOnSutc == 0)
                    {
                        this.PositionStore.RecordedOnSutc = this.RecordedOnSutc; //$CodeCoverage$
                    }
                    return this.PositionStore;
                }
                return null; //$CodeCoverage$
            }
            set
            {
                // Clears RecordedOnSutcSpecified on the object that was passed in, not on a copy.
                // Null is allowed and clears the position.
                if (value != null)
                {
                    value.RecordedOnSutcSpecified = false;
                }
                this.PositionStore = value;
            }
        }
        /// <summary>
        /// Serialized as field 7 in place of the virtual Position property, so reading it directly
        /// skips the time backfill in Position.
        /// </summary>
        [ProtoMember(7)]
        public Position PositionStore { get; set; }

        /// <summary>
        /// True when the point carries a position.
        /// </summary>
        public bool HasData { get { return this.PositionStore != null; } }

        /// <summary>
        /// Quality flags of the position; not serialized.
        /// </summary>
        public PositionStateFlags PositionState { get; set; }

        /// <summary>
        /// True when the point carries a position with coordinates.
        /// </summary>
        public bool HasLatLon()
        {
            return HasData && (this.PositionStore.X != 0 || this.PositionStore.Y != 0);
        }

        /// <summary>
        /// RecordedOnSutc converted to UTC time (.NET DateTime)
        /// </summary>
        public DateTime RecordedOnUtc { get { return RecordedOnSutc.FromCyradexTime(); } }

        #region IComparable<TrackPoint> Members

        /// <summary>
        /// Orders points by recording time, so sorting a list of track points puts the earliest
        /// first.
        /// </summary>
        public int CompareTo(TrackPoint other)
        {
            //returns -1 if other is greater then this
            if (other.RecordedOnSutc > RecordedOnSutc) return -1;
            else if (other.RecordedOnSutc == RecordedOnSutc) return 0;
            else return 1;
        }

        #endregion

        public override string ToString()
        {
            return string.Format("Briveren.Data.Tracking.TrackPoint RecordedOnSutc={0}, DistanceFromStart={1}, Position=[{2}]", RecordedOnSutc, DistanceFromStart, this.Position); //$CodeCoverage$
        }

    }
}
