/*
 * Single-column table where the Version number itself is the primary key.
 */
using SQLite;

namespace Briveren.Client.Data.Model
{
    public class DbVersion
    {
        [PrimaryKey]
        public int Version { get; set; }
    }
}
