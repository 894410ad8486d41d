// Stand-in for the Android support libraries (Xamarin.Android.Support.v4 / v7): the app imports
// Android.Support.V4.App, V4.Content, V4.View and V7.App but uses none of their types; one type
// each is here so the namespaces exist, and none of them does anything.
namespace Android.Support.V4.App
{
    /// <summary>
    /// Stand-in for NotificationCompat (unused by the app).
    /// </summary>
    public class NotificationCompat : Java.Lang.Object
    {
    }
}

namespace Android.Support.V4.Content
{
    /// <summary>
    /// Stand-in for ContextCompat (unused by the app).
    /// </summary>
    public class ContextCompat : Java.Lang.Object
    {
    }
}

namespace Android.Support.V4.View
{
    /// <summary>
    /// Stand-in for ViewPager (unused by the app).
    /// </summary>
    public class ViewPager : Android.Views.ViewGroup
    {
        public ViewPager(Android.Content.Context context)
            : base(context)
        {
        }
    }
}

namespace Android.Support.V7.App
{
    /// <summary>
    /// Stand-in for AppCompatActivity (unused by the app).
    /// </summary>
    public class AppCompatActivity : Android.App.Activity
    {
    }
}
