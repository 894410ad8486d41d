// Stand-in for the core widgets of Android.Widget (Mono.Android): layouts, text views, buttons,
// check boxes and image views keep their state (text, hint, checked, ...) and raise their events
// when it changes or the device host taps them.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        public FrameLayout(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            /// <summary>
            /// The gravity is ignored here; Android's FrameLayout.LayoutParams stores it in its
            /// Gravity field.
            /// </summary>
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { }
        }
    }

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        public LinearLayout(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public Orientation Orientation { get; set; }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ScrollView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
    }

    public class TextView : View
    {
        private string text = string.Empty;

        public TextView(Context context) : base(context) { }

        public TextView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            var value = attrs == null ? null : attrs.GetAttributeValue(null, "text");
            if (value != null)
            {
                text = Android.Content.Res.Resources.System.Resolve(value);
            }
            var hint = attrs == null ? null : attrs.GetAttributeValue(null, "hint");
            if (hint != null)
            {
                Hint = Android.Content.Res.Resources.System.Resolve(hint);
            }
        }

        public TextView(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs) { }
        public TextView(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        /// <summary>
        /// The text; setting it raises BeforeTextChanged, TextChanged and AfterTextChanged.
        /// </summary>
        public virtual string Text
        {
            get { return text; }
            set
            {
                var before = text;
                var after = value ?? string.Empty;
                var beforeHandler = BeforeTextChanged;
                if (beforeHandler != null) beforeHandler(this, new TextChangedEventArgs(before, 0, before.Length, after.Length));
                text = after;
                var handler = TextChanged;
                if (handler != null) handler(this, new TextChangedEventArgs(after, 0, before.Length, after.Length));
                var afterHandler = AfterTextChanged;
                if (afterHandler != null) afterHandler(this, new AfterTextChangedEventArgs(new Editable(after)));
            }
        }

        public string Hint { get; set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public Typeface Typeface { get; set; }
        public float TextSize { get; set; }
        public GravityFlags Gravity { get; set; }

        public void SetText(int resid) { Text = Resources.GetString(resid); }
        /// <summary>
        /// Both overloads drop the color here, unlike Android, which applies it to the drawn text.
        /// </summary>
        public void SetTextColor(Color color) { }
        public void SetTextColor(Android.Content.Res.ColorStateList colors) { }
        /// <summary>
        /// The style argument is ignored here; Android applies it and fakes bold or italic when the
        /// typeface lacks that style.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = tf; }
        public string Error { get; set; }
        public void Append(string text) { Text = Text + text; }

        public override string ScreenText { get { return Text; } }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }
            public ImeAction ActionId { get; private set; }
            public KeyEvent Event { get; private set; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public EditText(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        public EditText(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        /// <summary>
        /// Both overloads do nothing here; Android's EditText moves the cursor or selection and
        /// throws for an index outside the text.
        /// </summary>
        public void SetSelection(int index) { }
        public void SetSelection(int start, int stop) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Button(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        public Button(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public abstract class CompoundButton : Button, ICheckable
    {
        private bool isChecked;

        protected CompoundButton(Context context) : base(context) { }

        protected CompoundButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            isChecked = attrs != null && attrs.GetAttributeBooleanValue(null, "checked", false);
        }

        protected CompoundButton(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs) { }

        /// <summary>
        /// Checked; a change raises CheckedChange.
        /// </summary>
        public virtual bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    var handler = CheckedChange;
                    if (handler != null) handler(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public void Toggle()
        {
            Checked = !Checked;
        }

        /// <summary>
        /// A tap toggles the button, then raises Click.
        /// </summary>
        public override bool PerformClick()
        {
            // Android's performClick toggles even a disabled button and returns whether a click
            // listener ran. Here a disabled button neither toggles nor clicks and returns false,
            // and an enabled one returns true whatever the base click returns.
            if (!Enabled)
            {
                return false;
            }
            Toggle();
            base.PerformClick();
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; private set; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CheckBox(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public Drawable Drawable { get; private set; }

        public void SetImageResource(int resId) { Drawable = new Drawable(Resources.GetResourceEntryName(resId)); }
    }
}
