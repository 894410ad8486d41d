// Stand-in for Android.Preferences.ListPreference and EditTextPreference (Mono.Android): entries
// with a value the user picks or types, stored as strings under the entry's key. There are no dialogs:
// the device host hands the new value to PreferenceActivity.UserChangePreference.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Util;

namespace Android.Preferences
{
    public class ListPreference : Preference
    {
        private string[] entries;
        private string[] entryValues;
        private string value;
        private bool valueSet;

        public ListPreference(Context context)
            : base(context)
        {
        }

        /// <summary>
        /// Also reads android:entries and android:entryValues ("@array/x").
        /// </summary>
        public ListPreference(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            if (attrs != null)
            {
                entries = ReadArray(attrs.GetAttributeValue(null, "entries"));
                entryValues = ReadArray(attrs.GetAttributeValue(null, "entryValues"));
            }
        }

        private static string[] ReadArray(string reference)
        {
            if (reference == null)
            {
                return null;
            }
            var name = reference.Substring(reference.IndexOf('/') + 1);
            var id = Resources.System.IdOf("array", name);
            if (id == 0)
            {
                throw new Resources.NotFoundException("No array resource " + name);
            }
            return Resources.System.GetStringArray(id);
        }

        /// <summary>
        /// The chosen entry value; setting it stores it (when it differs from the stored one).
        /// </summary>
        public string Value
        {
            get
            {
                return value;
            }
            set
            {
                bool changed = this.value != value;
                if (changed || !valueSet)
                {
                    this.value = value;
                    valueSet = true;
                    PersistString(value);
                }
            }
        }

        /// <summary>
        /// The entry text of the chosen value, or null when the value is none of the entry values.
        /// </summary>
        public string Entry
        {
            get
            {
                int index = FindIndexOfValue(value);
                return index >= 0 && entries != null && index < entries.Length ? entries[index] : null;
            }
        }

        public void SetEntries(string[] entries)
        {
            this.entries = entries;
        }

        public void SetEntryValues(string[] entryValues)
        {
            this.entryValues = entryValues;
        }

        private int FindIndexOfValue(string value)
        {
            if (value != null && entryValues != null)
            {
                for (int i = entryValues.Length - 1; i >= 0; i--)
                {
                    if (entryValues[i] == value)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public override string ScreenValue
        {
            get { return value; }
        }

        internal override void OnSetInitialValue(bool restorePersistedValue, string defaultValue)
        {
            Value = restorePersistedValue ? GetPersistedString(value) : defaultValue;
        }

        /// <summary>
        /// The user picks an entry, named by its value or its text.
        /// </summary>
        internal override bool PerformChange(string newValue)
        {
            if (entryValues == null)
            {
                return false;
            }
            int index = FindIndexOfValue(newValue);
            if (index < 0 && entries != null)
            {
                index = Array.IndexOf(entries, newValue);
            }
            if (index < 0 || index >= entryValues.Length)
            {
                return false;
            }
            var chosen = entryValues[index];
            if (!CallChangeListener(chosen))
            {
                return false;
            }
            Value = chosen;
            return true;
        }
    }

    public class EditTextPreference : Preference
    {
        private string text;

        public EditTextPreference(Context context)
            : base(context)
        {
        }

        public EditTextPreference(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        /// <summary>
        /// The text; setting it stores it (when it differs from the stored one).
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                PersistString(value);
            }
        }

        public override string ScreenValue
        {
            get { return text; }
        }

        internal override void OnSetInitialValue(bool restorePersistedValue, string defaultValue)
        {
            Text = restorePersistedValue ? GetPersistedString(text) : defaultValue;
        }

        /// <summary>
        /// The user enters a text.
        /// </summary>
        internal override bool PerformChange(string newValue)
        {
            if (!CallChangeListener(newValue))
            {
                return false;
            }
            Text = newValue;
            return true;
        }
    }
}
