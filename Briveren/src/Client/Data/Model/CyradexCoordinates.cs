/*
 * Plain integer X and Y pair with no SQLite mapping attributes.
 */
namespace Briveren.Client.Data.Model
{
    public class CyradexCoordinates
    {
        public int X { get; set; }

        public int Y { get; set; }
    }
}
