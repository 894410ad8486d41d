// Stand-in for Android.Widget.TableLayout and TableRow (Mono.Android): vertical and horizontal
// groups of views; nothing is measured.
using Android.Content;
using Android.Util;

namespace Android.Widget
{
    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context) { }
        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
