using System;

using Android.Graphics;
using Environment = System.Environment;
using Android.Content;
using Android.Provider;
using Android.Content.Res;
using Briveren.Client.Services.Services;
using SQLite;

namespace Briveren.Client.Services.Db
{
    /// <summary>
    /// Thrown to signal the database was used before it was set up; it carries no message or inner
    /// exception.
    /// </summary>
    public class DbNotInitializedException : Exception
    {
        public DbNotInitializedException()
        {
        }
    }

    public struct TrackGroupQueryListItem
    {
        public Guid TrackGroupId { get; set; }
        public int StartedOnSutc { get; set; }
    }

    public struct NameAutocompleteItem
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Single-column row shapes for scalar query results; the property must be named Value to
    /// receive the selected column.
    /// </summary>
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
