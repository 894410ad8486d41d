/*
 * Holds at most one permission per attribute value, keyed by AttributeValueId. The Permission enum
 * is stored as a byte, with one UpdatedOnSutc column.
 */
using Briveren.Data.General;
using SQLite;

namespace Briveren.Client.Data.Model
{
    public class PurposeVisibilityMapping
    {
        [PrimaryKey]
        public int AttributeValueId { get; set; }

        public byte PermissionId { get; set; }

        [Ignore]
        public Permission Permission
        {
            get { return (Permission)PermissionId; }
            set { PermissionId = (byte)value; }
        }

        public int UpdatedOnSutc { get; set; }
    }
}
