/*
 * Links expenses to attribute values; with no primary key, duplicate pairs aren't rejected.
 */
using System;
using SQLite;

namespace Briveren.Client.Data.Model
{
    public class ExpenseAttributeValueMapping
    {
        [Indexed]
        public Guid ExpenseId { get; set; }

        [Indexed]
        public int AttributeValueId { get; set; }
    }
}
