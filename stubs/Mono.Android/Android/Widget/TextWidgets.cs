// Stand-in for Android.Widget.CheckedTextView, AutoCompleteTextView and ICheckable (Mono.Android):
// a text with a check mark the app sets itself, and an edit text whose suggestions (its adapter's
// items that match the typed text) the device host can list and pick.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;

namespace Android.Widget
{
    /// <summary>
    /// A view with a checked state (check boxes, radio buttons, checked text views).
    /// </summary>
    public interface ICheckable
    {
        bool Checked { get; set; }

        void Toggle();
    }

    /// <summary>
    /// A text view with a check mark; a tap only raises Click (the app sets Checked).
    /// </summary>
    public class CheckedTextView : TextView, ICheckable
    {
        public CheckedTextView(Context context) : base(context) { }

        public CheckedTextView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Checked = attrs != null && attrs.GetAttributeBooleanValue(null, "checked", false);
        }

        public CheckedTextView(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs) { }

        public bool Checked { get; set; }

        public void Toggle()
        {
            Checked = !Checked;
        }
    }

    /// <summary>
    /// An edit text with suggestions from its adapter.
    /// </summary>
    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public IListAdapter Adapter { get; set; }

        /// <summary>
        /// The number of typed characters from which suggestions show.
        /// </summary>
        public int Threshold { get; set; } = 2;

        /// <summary>
        /// The suggestions for the current text, as the adapter's filter keeps them: the items
        /// whose text, or one of its words, starts with the typed text (ignoring case); all items
        /// when nothing is typed.
        /// </summary>
        public IList<string> DropDownItems
        {
            get
            {
                var matches = new List<string>();
                if (Adapter == null)
                {
                    return matches;
                }
                var prefix = Text.ToLowerInvariant();
                for (int i = 0; i < Adapter.Count; i++)
                {
                    var item = Adapter.GetItem(i);
                    var text = item == null ? string.Empty : item.ToString();
                    if (Matches(text.ToLowerInvariant(), prefix))
                    {
                        matches.Add(text);
                    }
                }
                return matches;
            }
        }

        private static bool Matches(string text, string prefix)
        {
            if (prefix.Length == 0 || text.StartsWith(prefix, StringComparison.Ordinal))
            {
                return true;
            }
            foreach (var word in text.Split(' '))
            {
                if (word.StartsWith(prefix, StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether the suggestion list is open (ShowDropDown opens it; a pick closes it).
        /// </summary>
        public bool IsPopupShowing { get; private set; }

        public void ShowDropDown()
        {
            IsPopupShowing = true;
        }

        /// <summary>
        /// The user taps suggestion N of <see cref="DropDownItems"/>: the text becomes that item
        /// (raising the text-change events). False when there is no such suggestion.
        /// </summary>
        public bool PickDropDownItem(int position)
        {
            var items = DropDownItems;
            if (position < 0 || position >= items.Count)
            {
                return false;
            }
            IsPopupShowing = false;
            Text = items[position];
            return true;
        }
    }
}
