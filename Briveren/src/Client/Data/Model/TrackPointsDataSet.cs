/*
 * A protobuf container for a list of track points. The constructor starts with an empty list, so
 * the list is not null right after new.
 */
using System.Collections.Generic;
using ProtoBuf;
using Briveren.Data.Tracking;

namespace Briveren.Client.Data.Model
{
    [ProtoContract]
    public class TrackPointsDataSet
    {
        public TrackPointsDataSet()
        {
            TrackPointsList = new List<TrackPoint>();
        }

        [ProtoMember(1)]
        public List<TrackPoint> TrackPointsList { get; set; }
    }
}
