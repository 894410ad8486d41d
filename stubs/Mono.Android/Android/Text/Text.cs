// Stand-in for Android.Text (Mono.Android): editable text, text-change events and input types.
using System;

namespace Android.Text
{
    public interface IEditable : Java.Lang.ICharSequence
    {
    }

    public class Editable : Java.Lang.Object, IEditable
    {
        private readonly string text;

        public Editable(string text)
        {
            this.text = text ?? string.Empty;
        }

        public int Length()
        {
            return text.Length;
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The beforeCount and afterCount arguments are dropped, and there are no BeforeCount or
        /// AfterCount properties, unlike Mono.Android's event args, which expose both.
        /// </summary>
        public TextChangedEventArgs(string text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
        }

        /// <summary>
        /// The text after the change.
        /// </summary>
        public string Text { get; private set; }
        public int Start { get; private set; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; private set; }
    }
}
