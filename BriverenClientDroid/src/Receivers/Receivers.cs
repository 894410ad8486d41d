using Android.Content;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Database.Sqlite;
using Briveren.Client.Droid.Services;
using Android.Preferences;
using Java.Lang;

namespace Briveren.Client.Droid.Receivers
{
}
