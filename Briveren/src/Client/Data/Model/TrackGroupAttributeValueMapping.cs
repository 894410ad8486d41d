/*
 * Links track groups to attribute values; with no primary key, duplicate pairs aren't rejected.
 */
using System;
using SQLite;

namespace Briveren.Client.Data.Model
{
    public class TrackGroupAttributeValueMapping
    {
        [Indexed]
        public Guid TrackGroupId { get; set; }

        [Indexed]
        public int AttributeValueId { get; set; }
    }
}
