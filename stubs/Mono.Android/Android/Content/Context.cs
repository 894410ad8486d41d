// Stand-in for Android's android.content.Context (Mono.Android); no Android runtime exists here.
namespace Android.Content
{
    /// <summary>
    /// The app's view of its environment.
    /// </summary>
    public abstract class Context
    {
    }
}
