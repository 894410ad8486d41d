// Stand-in for Android.Database.Sqlite (Mono.Android): the app imports the namespace but calls
// nothing in it (its database goes through sqlite-net); this type only makes the namespace exist.
namespace Android.Database.Sqlite
{
    public sealed class SQLiteDatabase : Java.Lang.Object
    {
        private SQLiteDatabase()
        {
        }
    }
}
