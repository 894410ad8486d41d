// Stand-in for Android.App.Dialog, AlertDialog and ProgressDialog (Mono.Android): a shown dialog
// is kept by the device, which the host prints and whose buttons and items it taps.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Content
{
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; private set; }
    }

    public class DialogKeyEventArgs : EventArgs
    {
        public DialogKeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
        {
            Handled = handled;
            KeyCode = keyCode;
            Event = e;
        }

        public bool Handled { get; set; }

        public Keycode KeyCode { get; private set; }

        public KeyEvent Event { get; private set; }
    }
}

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private readonly Dictionary<DialogButtonType, Button> buttons = new Dictionary<DialogButtonType, Button>();

        public Dialog(Context context)
        {
            Context = context;
            Cancelable = true;
        }

        /// <summary>
        /// The theme is ignored here; Android styles the dialog with it.
        /// </summary>
        public Dialog(Context context, int theme)
            : this(context)
        {
        }

        public Context Context { get; private set; }

        public string Title { get; protected set; }

        public virtual string Message { get; protected set; }

        public bool Cancelable { get; private set; }

        public bool IsShowing { get; private set; }

        public View ContentView { get; private set; }

        /// <summary>
        /// Gives null here; Android returns the dialog's window.
        /// </summary>
        public Window Window { get { return null; } }

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        /// <summary>
        /// A key reaches the dialog (the back key, as the host presses it).
        /// </summary>
        public event EventHandler<DialogKeyEventArgs> KeyPress;

        /// <summary>
        /// The dialog's list items, in order (empty when it has none).
        /// </summary>
        public virtual IList<string> Items { get { return new string[0]; } }

        public virtual void SetTitle(string title)
        {
            Title = title;
        }

        public void SetTitle(int titleId)
        {
            SetTitle(Context.GetString(titleId));
        }

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        /// <summary>
        /// Does nothing here; Android uses the flag to cancel the dialog when the user touches
        /// outside its window.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public void SetContentView(int layoutResID)
        {
            SetContentView(new LayoutInflater(Context).Inflate(layoutResID, null));
        }

        public void SetContentView(View view)
        {
            ContentView = view;
        }

        public View FindViewById(int id)
        {
            return ContentView == null ? null : ContentView.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewById(id);
        }

        public Button GetButton(int whichButton)
        {
            Button button;
            return buttons.TryGetValue((DialogButtonType)whichButton, out button) ? button : null;
        }

        public void Show()
        {
            if (!IsShowing)
            {
                IsShowing = true;
                ActivityThread.DialogShown(this);
            }
        }

        /// <summary>
        /// The back key while the dialog shows: the KeyPress handlers get the key down and up first
        /// (as Android's key listener does); then a cancelable dialog that still shows cancels.
        /// </summary>
        internal void PerformBack()
        {
            var handler = KeyPress;
            if (handler != null)
            {
                handler(this, new DialogKeyEventArgs(true, Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back)));
                handler(this, new DialogKeyEventArgs(true, Keycode.Back, new KeyEvent(KeyEventActions.Up, Keycode.Back)));
            }
            if (IsShowing && Cancelable)
            {
                Cancel();
            }
        }

        /// <summary>
        /// The window went away with its activity: not showing any more, no listener hears it.
        /// </summary>
        internal void WindowRemoved()
        {
            IsShowing = false;
        }

        public void Hide()
        {
            // Dismisses the dialog and raises DismissEvent here; Android only hides the window,
            // with no dismiss, and can show it again.
            Dismiss();
        }

        public void Dismiss()
        {
            if (IsShowing)
            {
                IsShowing = false;
                ActivityThread.DialogDismissed(this);
                // Handlers run inside Dismiss here; Android delivers the dismiss listener through
                // a message on the dialog's handler, after Dismiss returns.
                var handler = DismissEvent;
                if (handler != null) handler(this, EventArgs.Empty);
            }
        }

        public void Cancel()
        {
            // CancelEvent handlers run at once inside Cancel here; Android posts the cancel
            // listener as a message on the dialog's handler.
            var handler = CancelEvent;
            if (handler != null) handler(this, EventArgs.Empty);
            Dismiss();
        }

        /// <summary>
        /// Taps the button (the host's "dialog positive|negative|neutral").
        /// </summary>
        public virtual bool ClickButton(DialogButtonType which)
        {
            Button button;
            if (!buttons.TryGetValue(which, out button))
            {
                return false;
            }
            button.PerformClick();
            return true;
        }

        /// <summary>
        /// Taps list item N.
        /// </summary>
        public virtual bool ClickItem(int which)
        {
            return false;
        }

        internal Button AddButton(DialogButtonType which, string text, Action onClick)
        {
            var button = new Button(Context) { Text = text };
            button.Click += (s, e) =>
            {
                if (onClick != null)
                {
                    onClick();
                }
                Dismiss();
            };
            buttons[which] = button;
            return button;
        }
    }

    public interface IDialogInterface
    {
        void Dismiss();
        void Cancel();
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }

    public class AlertDialog : Dialog
    {
        private readonly List<string> items = new List<string>();
        private EventHandler<DialogClickEventArgs> itemClick;

        protected AlertDialog(Context context)
            : base(context)
        {
        }

        public override IList<string> Items
        {
            get { return items; }
        }

        public void SetMessage(string message)
        {
            Message = message;
        }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            AddButton((DialogButtonType)whichButton, text, () => { if (handler != null) handler(this, new DialogClickEventArgs(whichButton)); });
        }

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            SetButton((int)DialogButtonType.Positive, text, handler);
        }

        public override bool ClickItem(int which)
        {
            if (which < 0 || which >= items.Count)
            {
                return false;
            }
            if (itemClick != null) itemClick(this, new DialogClickEventArgs(which));
            Dismiss();
            return true;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            /// <summary>
            /// The theme is ignored here as well.
            /// </summary>
            public Builder(Context context, int theme)
                : this(context)
            {
            }

            public Context Context { get { return dialog.Context; } }

            public Builder SetTitle(string title) { dialog.SetTitle(title); return this; }
            public Builder SetTitle(int titleId) { dialog.SetTitle(titleId); return this; }
            public Builder SetMessage(string message) { dialog.SetMessage(message); return this; }
            public Builder SetMessage(int messageId) { dialog.SetMessage(dialog.Context.GetString(messageId)); return this; }
            /// <summary>
            /// Both SetIcon overloads drop the icon here; Android shows it in the dialog's title.
            /// </summary>
            public Builder SetIcon(int iconId) { return this; }
            public Builder SetIcon(Android.Graphics.Drawables.Drawable icon) { return this; }
            public Builder SetCancelable(bool cancelable) { dialog.SetCancelable(cancelable); return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton((int)DialogButtonType.Positive, text, handler);
                return this;
            }

            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return SetPositiveButton(dialog.Context.GetString(textId), handler);
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton((int)DialogButtonType.Negative, text, handler);
                return this;
            }

            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return SetNegativeButton(dialog.Context.GetString(textId), handler);
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton((int)DialogButtonType.Neutral, text, handler);
                return this;
            }

            public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler)
            {
                return SetNeutralButton(dialog.Context.GetString(textId), handler);
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.items.Clear();
                dialog.items.AddRange(items);
                dialog.itemClick = handler;
                return this;
            }

            public Builder SetItems(int itemsId, EventHandler<DialogClickEventArgs> handler)
            {
                return SetItems(dialog.Context.Resources.GetStringArray(itemsId), handler);
            }

            /// <summary>
            /// Returns the one dialog the builder has filled all along, so every Create or Show
            /// gives the same object; Android's Builder makes a new dialog on each Create.
            /// </summary>
            public AlertDialog Create()
            {
                return dialog;
            }

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context)
            : base(context)
        {
        }

        public bool Indeterminate { get; set; }

        public static ProgressDialog Show(Context context, string title, string message)
        {
            return Show(context, title, message, true, false);
        }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
        {
            return Show(context, title, message, indeterminate, false);
        }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
        {
            var dialog = new ProgressDialog(context);
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.Indeterminate = indeterminate;
            dialog.SetCancelable(cancelable);
            dialog.Show();
            return dialog;
        }
    }
}
