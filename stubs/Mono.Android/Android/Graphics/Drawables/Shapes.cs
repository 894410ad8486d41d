// Stand-in for Android.Graphics.Drawables.Shapes (Mono.Android): the app only imports the
// namespace; its base type is here so the namespace exists. Nothing is drawn.
namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object
    {
    }
}
