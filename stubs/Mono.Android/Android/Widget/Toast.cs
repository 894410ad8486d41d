// Stand-in for Android's android.widget.Toast (Mono.Android): a toast is recorded, not drawn.
using System.Collections.Generic;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>
    /// A short message; <see cref="Show"/> records its text in <see cref="Shown"/>.
    /// </summary>
    public class Toast
    {
        /// <summary>
        /// Texts of the toasts shown, in order; the host prints and clears them.
        /// </summary>
        public static readonly List<string> Shown = new List<string>();

        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public static Toast MakeText(Android.Content.Context context, int resId, ToastLength duration)
        {
            return new Toast(context.GetString(resId));
        }

        public void Show()
        {
            lock (Shown)
            {
                Shown.Add(this.text);
            }
        }
    }
}
