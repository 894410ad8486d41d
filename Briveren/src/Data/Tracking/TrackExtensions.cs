using System.Collections.Generic;
using System.Linq;
using Briveren.Client.Data.Model;

namespace Briveren.Data.Tracking
{
    public static class TrackExtensions
    {
        /// <summary>
        /// Return the average speed of a collection considering the duration of track
        /// </summary>
        /// <param name="tracks">It must be end track</param>
        public static ushort? AverageSpeed(this IEnumerable<Track> tracks)
        {
            if (tracks == null || !tracks.Any()) return null;
            ushort averageSpeed = 0;
            int totalDuration = 0;
            foreach (var track in tracks)
            {
                if (!track.XFrom.HasValue) continue;
                totalDuration += track.Duration;
            }
            if (totalDuration == 0) return null;
            foreach (var track in tracks)
            {
                if (!track.XFrom.HasValue) continue;
                averageSpeed += (ushort)((double)track.Duration / totalDuration * track.AverageSpeed ?? 0);
            }
            return averageSpeed;
        }

        /// <summary>
        /// Return the max speed of a collection
        /// </summary>
        /// <param name="tracks">It must be end track</param>
        public static ushort? MaxSpeed(this IEnumerable<Track> tracks)
        {
            if (tracks == null || !tracks.Any()) return null;
            var speeds = tracks.ToArray()
                .Where(t => t.XFrom.HasValue && t.MaxSpeed.HasValue)
                .Select(t => t.MaxSpeed.Value);
            return speeds.Any() ? speeds.Max() : (ushort?)null;
        }

        /// <summary>
        /// Return the min speed of a collection
        /// </summary>
        /// <param name="tracks">It must be end track</param>
        public static ushort? MinSpeed(this IEnumerable<Track> tracks)
        {
            if (tracks == null || !tracks.Any()) return null;
            var speeds = tracks.ToArray()
                .Where(t => t.XFrom.HasValue && t.MinSpeed.HasValue)
                .Select(t => t.MinSpeed.Value);
            return speeds.Any() ? speeds.Min() : (ushort?)null;
        }

        /// <summary>
        /// Return the average alt (GPS) of a collection considering the duration of track
        /// </summary>
        /// <param name="tracks">It must be end track</param>
        public static short? AverageAlt(this IEnumerable<Track> tracks)
        {
            if (tracks == null || !tracks.Any()) return null;
            short averageAlt = 0;
            int totalDuration = 0;
            foreach (var track in tracks)
            {
                if (!track.XFrom.HasValue || track.MinAlt == null) continue;
                totalDuration += track.Duration;
            }
            if (totalDuration == 0) return null;
            foreach (var track in tracks)
            {
                if (!track.XFrom.HasValue || track.MinAlt == null) continue;
                averageAlt += (short)((double)track.Duration / totalDuration * track.AverageAlt ?? 0);
            }
            return averageAlt;
        }

        /// <summary>
        /// Return the max alt (GPS) of a collection
        /// </summary>
        /// <param name="tracks">It must be end track</param>
        public static short? MaxAlt(this IEnumerable<Track> tracks)
        {
            if (tracks == null || !tracks.Any()) return null;
            var alts = tracks.ToArray()
                .Where(t => t.MaxAlt.HasValue && t.XFrom.HasValue)
                .Select(t => t.MaxAlt.Value);
            return alts.Any() ? alts.Max() : (short?)null;
        }

        /// <summary>
        /// Return the min alt of a collection
        /// </summary>
        /// <param name="tracks">It must be end track</param>
        public static short? MinAlt(this IEnumerable<Track> tracks)
        {
            if (tracks == null || !tracks.Any()) return null;
            var alts = tracks.ToArray()
                .Where(t => t.MinAlt.HasValue && t.XFrom.HasValue)
                .Select(t => t.MinAlt.Value);
            return alts.Any() ? alts.Min() : (short?)null;
        }
    }
}
