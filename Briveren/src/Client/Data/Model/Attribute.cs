/*
 * Maps an attribute to a SQLite row keyed by AttributeId, with its type stored as a byte and
 * exposed as the AttributeType enum. AttributeValues is not mapped and must be assigned
 * separately.
 */
using System.Collections.Generic;
using System.Linq;
using Briveren.Data.General;
using SQLite;

namespace Briveren.Client.Data.Model
{
    public class Attribute
    {
        [PrimaryKey]
        public int AttributeId { get; set; }

        public string Name { get; set; }

        public byte AttributeTypeId { get; set; }

        [Ignore]
        public AttributeType AttributeType
        {
            get { return (AttributeType)AttributeTypeId; }
            set { AttributeTypeId = (byte)value; }
        }

        public bool IsDeleted { get; set; }

        public int AttributeValuesCount { get; set; }

        public int AttributeSyncVersion { get; set; }

        [Ignore]
        public List<AttributeValue> AttributeValues { get; set; }

        [Ignore]
        public IEnumerable<AttributeValue> AvailableAttributeValues
        {
            // Skips deleted values, and the filter runs again on each enumeration.
            get { return AttributeValues.Where(av => !av.IsDeleted); }
        }
    }
}
