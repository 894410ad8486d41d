// Stand-in for Android.Preferences.PreferenceGroup, PreferenceCategory and PreferenceScreen
// (Mono.Android): entries that hold other entries, in order.
using System.Collections.Generic;
using Android.Content;
using Android.Util;

namespace Android.Preferences
{
    public abstract class PreferenceGroup : Preference
    {
        private readonly List<Preference> preferences = new List<Preference>();

        public PreferenceGroup(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public PreferenceGroup(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
        }

        /// <summary>
        /// Adds the entry at the end; on a screen it takes its stored (or default) value.
        /// </summary>
        public bool AddPreference(Preference preference)
        {
            if (preferences.Contains(preference))
            {
                return true;
            }
            preferences.Add(preference);
            preference.ParentGroup = this;
            if (Manager != null)
            {
                preference.Attach(Manager);
            }
            return true;
        }

        /// <summary>
        /// Removes the entry; false when it is not in this group.
        /// </summary>
        public bool RemovePreference(Preference preference)
        {
            if (!preferences.Remove(preference))
            {
                return false;
            }
            preference.ParentGroup = null;
            return true;
        }

        /// <summary>
        /// This group or the first entry below it with the key, or null.
        /// </summary>
        public Preference FindPreference(string key)
        {
            if (Key == key)
            {
                return this;
            }
            foreach (var preference in preferences)
            {
                if (preference.Key == key)
                {
                    return preference;
                }
                var group = preference as PreferenceGroup;
                if (group != null)
                {
                    var found = group.FindPreference(key);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The entries below this group, each before its own entries.
        /// </summary>
        internal IEnumerable<Preference> Descendants
        {
            get
            {
                foreach (var preference in preferences.ToArray())
                {
                    yield return preference;
                    var group = preference as PreferenceGroup;
                    if (group != null)
                    {
                        foreach (var child in group.Descendants)
                        {
                            yield return child;
                        }
                    }
                }
            }
        }

        internal override void Attach(PreferenceManager manager)
        {
            base.Attach(manager);
            foreach (var preference in preferences)
            {
                preference.Attach(manager);
            }
        }
    }

    public class PreferenceCategory : PreferenceGroup
    {
        public PreferenceCategory(Context context)
            : base(context, null)
        {
        }

        public PreferenceCategory(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public PreferenceCategory(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
        }
    }

    /// <summary>
    /// The root of a settings screen (or a sub-screen in it).
    /// </summary>
    public sealed class PreferenceScreen : PreferenceGroup
    {
        internal PreferenceScreen(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }
    }
}
