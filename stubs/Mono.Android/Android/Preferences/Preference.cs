// Stand-in for Android.Preferences.Preference and its PreferenceClick / PreferenceChange event
// arguments (Mono.Android): one entry of a settings screen. It keeps its key, title, summary and
// enabled state; a preference with a key keeps its value in the default shared preferences, as
// Android does. Nothing is drawn: the device host lists the entries and acts on them through
// PreferenceActivity.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Preferences
{
    public class PreferenceClickEventArgs : EventArgs
    {
        public PreferenceClickEventArgs(bool handled, Preference preference)
        {
            Handled = handled;
            Preference = preference;
        }

        /// <summary>
        /// True (the default) when the click was handled; false lets the preference start its
        /// intent.
        /// </summary>
        public bool Handled { get; set; }

        public Preference Preference { get; private set; }
    }

    public class PreferenceChangeEventArgs : EventArgs
    {
        public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue)
        {
            Handled = handled;
            Preference = preference;
        }

        /// <summary>
        /// True (the default) to accept the new value; false keeps the old one.
        /// </summary>
        public bool Handled { get; set; }

        public Preference Preference { get; private set; }
    }

    public class Preference : Java.Lang.Object
    {
        private bool enabled = true;

        public Preference(Context context)
        {
            Context = context;
            Persistent = true;
        }

        /// <summary>
        /// Reads the common XML attributes: key, title, summary, enabled, persistent and
        /// defaultValue (references such as "@string/x" are resolved).
        /// </summary>
        public Preference(Context context, IAttributeSet attrs)
            : this(context)
        {
            if (attrs == null)
            {
                return;
            }
            var resources = Android.Content.Res.Resources.System;
            Key = attrs.GetAttributeValue(null, "key");
            Title = resources.Resolve(attrs.GetAttributeValue(null, "title"));
            Summary = resources.Resolve(attrs.GetAttributeValue(null, "summary"));
            enabled = attrs.GetAttributeBooleanValue(null, "enabled", true);
            Persistent = attrs.GetAttributeBooleanValue(null, "persistent", true);
            DefaultValue = resources.Resolve(attrs.GetAttributeValue(null, "defaultValue"));
        }

        public Preference(Context context, IAttributeSet attrs, int defStyle)
            : this(context, attrs)
        {
        }

        public Context Context { get; private set; }

        public string Key { get; set; }

        public virtual string Title { get; set; }

        public virtual string Summary { get; set; }

        /// <summary>
        /// Whether the user can act on the preference: its own flag, and its group's.
        /// </summary>
        public virtual bool Enabled
        {
            get { return enabled && (ParentGroup == null || ParentGroup.Enabled); }
            set { enabled = value; }
        }

        public bool Persistent { get; set; }

        /// <summary>
        /// The intent a click starts when no click handler handled it (an &lt;intent&gt; element
        /// in the XML).
        /// </summary>
        public Intent Intent { get; set; }

        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;

        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;

        /// <summary>
        /// The android:defaultValue text, used when the key has no stored value yet.
        /// </summary>
        internal string DefaultValue { get; private set; }

        internal PreferenceGroup ParentGroup { get; set; }

        internal PreferenceManager Manager { get; private set; }

        /// <summary>
        /// For the device host: how deep the entry sits (0 for an entry of the screen itself, 1 for
        /// an entry of a category, ...).
        /// </summary>
        public int Depth
        {
            get
            {
                int depth = 0;
                for (var group = ParentGroup; group != null && group.ParentGroup != null; group = group.ParentGroup)
                {
                    depth++;
                }
                return depth;
            }
        }

        /// <summary>
        /// For the device host: the value the entry holds as text, or null for an entry without a
        /// value.
        /// </summary>
        public virtual string ScreenValue
        {
            get { return null; }
        }

        /// <summary>
        /// Creates the entry's row view (Android calls it to show the list; the host prints the
        /// entries from their state instead).
        /// </summary>
        protected virtual View OnCreateView(ViewGroup parent)
        {
            return new Android.Widget.TextView(Context);
        }

        #region Persistence

        private ISharedPreferences Store
        {
            get { return PreferenceManager.GetDefaultSharedPreferences(Context); }
        }

        private bool ShouldPersist
        {
            get { return Manager != null && Persistent && !string.IsNullOrEmpty(Key); }
        }

        /// <summary>
        /// Stores the value under the key; a value equal to the stored one is not written again
        /// (so the change listeners only hear of real changes).
        /// </summary>
        internal void PersistString(string value)
        {
            if (ShouldPersist && value != Store.GetString(Key, null))
            {
                Store.Edit().PutString(Key, value).Commit();
            }
        }

        internal string GetPersistedString(string defaultReturnValue)
        {
            return ShouldPersist ? Store.GetString(Key, defaultReturnValue) : defaultReturnValue;
        }

        /// <summary>
        /// Called when the entry joins a screen: it takes its stored value, or its default value
        /// when the key has none (which is then stored).
        /// </summary>
        internal virtual void Attach(PreferenceManager manager)
        {
            Manager = manager;
            if (!ShouldPersist || !Store.Contains(Key))
            {
                if (DefaultValue != null)
                {
                    OnSetInitialValue(false, DefaultValue);
                }
            }
            else
            {
                OnSetInitialValue(true, null);
            }
        }

        internal virtual void OnSetInitialValue(bool restorePersistedValue, string defaultValue)
        {
        }

        #endregion

        #region User actions

        /// <summary>
        /// Raises PreferenceChange; true when the new value is accepted.
        /// </summary>
        internal bool CallChangeListener(Java.Lang.Object newValue)
        {
            var handler = PreferenceChange;
            if (handler == null)
            {
                return true;
            }
            var args = new PreferenceChangeEventArgs(true, this, newValue);
            handler(this, args);
            return args.Handled;
        }

        /// <summary>
        /// A tap on the entry, in Android's order: the entry's own reaction (a check box toggles),
        /// then PreferenceClick, then the entry's intent when the click was not handled. False
        /// when the entry is disabled.
        /// </summary>
        internal bool PerformClick()
        {
            if (!Enabled)
            {
                return false;
            }
            OnClick();
            var handler = PreferenceClick;
            if (handler != null)
            {
                var args = new PreferenceClickEventArgs(true, this);
                handler(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            if (Intent != null)
            {
                Context.StartActivity(Intent);
            }
            return true;
        }

        internal virtual void OnClick()
        {
        }

        /// <summary>
        /// The user enters a new value (text); false when the entry takes no value, the value is
        /// not one it offers, or PreferenceChange refused it.
        /// </summary>
        internal virtual bool PerformChange(string value)
        {
            return false;
        }

        #endregion
    }
}
