// Stand-in for Android.Graphics.Drawables.Drawable and BitmapDrawable (Mono.Android): a drawable
// is only named here, nothing is drawn.
namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Drawable()
        {
        }

        public Drawable(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The drawable resource it came from, if any.
        /// </summary>
        public string Name { get; private set; }
    }

    /// <summary>
    /// A drawable made from a bitmap (nothing is drawn).
    /// </summary>
    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; private set; }
    }
}
