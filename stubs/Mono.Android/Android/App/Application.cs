// Stand-in for Android's android.app.Application (Mono.Android); no Android runtime exists here.
namespace Android.App
{
    /// <summary>
    /// The application object; <see cref="Context"/> is the running application.
    /// </summary>
    public class Application : Android.Content.Context
    {
        public static Android.Content.Context Context { get; protected set; }
    }
}
