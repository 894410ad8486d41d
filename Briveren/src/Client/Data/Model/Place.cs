/*
 * Maps a named place to a SQLite row keyed by PlaceId, with integer X and Y, an address, a radius
 * and a soft-delete flag.
 */
using Briveren.Data.Tracking;
using Briveren.Cyradex;
using SQLite;

namespace Briveren.Client.Data.Model
{
    public class Place
    {
        [PrimaryKey]
        public int PlaceId { get; set; }

        public string Name { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public string Address { get; set; }

        public int RadiusInCm { get; set; }

        public int PlaceSyncVersion { get; set; }

        public bool IsDeleted { get; set; }

        [Ignore]
        public Position Position
        {
            get
            {
                // Builds a new Position on every read, stamped with Time.Now, so two reads differ
                // in RecordedOnSutc. Altitude is null and speed is 0.
                return new Position
                {
                    RecordedOnSutc = Time.Now,
                    X = X,
                    Y = Y,
                    Altitude = null,
                    HorizontalAccuracy = 1,
                    VerticalAccuracy = 255,
                    Speed = 0
                };
            }
        }
    }
}
