/*
 * Row classes that sqlite-net query results fill by column name: a track group id with its start
 * value, a name for autocompletion, and single-column int, long and Guid scalars read through
 * Value.
 */
using System;

using Environment = System.Environment;
using Briveren.Client.Services.Services;
using SQLite;

namespace Briveren.Client.Services.Db
{
    public class TrackGroupQueryListItem
    {
        public Guid TrackGroupId { get; set; }
        public int StartedOnSutc { get; set; }
    }

    public class NameAutocompleteItem
    {
        public string Name { get; set; }
    }

    public class ScalarValueInt32
    {
        public int Value { get; set; }
    }

    public class ScalarValueInt64
    {
        public long Value { get; set; }
    }

    public class ScalarValueGuid
    {
        public Guid Value { get; set; }
    }
}
