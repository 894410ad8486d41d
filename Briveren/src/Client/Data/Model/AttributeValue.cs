/*
 * SQLite row model for a named value belonging to an attribute, linked through AttributeId.
 */
using System;
using SQLite;

namespace Briveren.Client.Data.Model
{
    public class AttributeValue
    {
        [PrimaryKey]
        public int AttributeValueId { get; set; }

        public int AttributeId { get; set; }

        public string Name { get; set; }

        public bool IsDeleted { get; set; }

        /// <summary>
        /// Not stored as a column, so it stays null after loading until code sets it.
        /// </summary>
        [Ignore]
        public Attribute Attribute { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
