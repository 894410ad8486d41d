// Stand-in for Android.Preferences.PreferenceActivity and the screen side of PreferenceManager
// (Mono.Android): a settings screen built from the app's Resources/xml file. The device host lists
// its entries and acts as the user on them (a tap, a new value).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;

namespace Android.Preferences
{
    public class PreferenceActivity : Activity
    {
        private PreferenceManager preferenceManager;

        public PreferenceActivity()
        {
        }

        public PreferenceActivity(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        public PreferenceManager PreferenceManager
        {
            get { return preferenceManager ?? (preferenceManager = new PreferenceManager(this)); }
        }

        /// <summary>
        /// The root of the entries, null before AddPreferencesFromResource.
        /// </summary>
        public PreferenceScreen PreferenceScreen
        {
            get { return PreferenceManager.Screen; }
        }

        /// <summary>
        /// Adds the entries of Resources/xml/&lt;name&gt;.xml to the screen; each entry with a
        /// key takes its stored value (or stores its default value).
        /// </summary>
        public void AddPreferencesFromResource(int preferencesResId)
        {
            PreferenceManager.Inflate(preferencesResId);
        }

        public Preference FindPreference(string key)
        {
            return PreferenceManager.FindPreference(key);
        }

        #region Device host

        /// <summary>
        /// For the device host: every entry of the screen in order, each group before its own
        /// entries (see Preference.Depth, Key, Title, Summary, ScreenValue, Enabled).
        /// </summary>
        public IList<Preference> ScreenPreferences
        {
            get { return PreferenceScreen == null ? new List<Preference>() : PreferenceScreen.Descendants.ToList(); }
        }

        /// <summary>
        /// For the device host: the user taps the entry with the key (a check box toggles, then
        /// PreferenceClick is raised). False when there is no such entry or it is disabled.
        /// </summary>
        public bool UserClickPreference(string key)
        {
            var preference = FindPreference(key);
            return preference != null && preference.PerformClick();
        }

        /// <summary>
        /// For the device host: the user gives the entry with the key a new value (a list entry by
        /// its value or text, a text, or "true"/"false" for a check box). PreferenceChange is
        /// raised; if accepted the value is stored, which the shared-preference change listeners
        /// hear. False when there is no such entry, it is disabled or takes no such value, or the
        /// change was refused.
        /// </summary>
        public bool UserChangePreference(string key, string value)
        {
            var preference = FindPreference(key);
            return preference != null && preference.Enabled && preference.PerformChange(value);
        }

        #endregion
    }

    public partial class PreferenceManager
    {
        private readonly Context context;

        internal PreferenceManager(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// The preferences the entries store their values in (the default shared preferences).
        /// </summary>
        public ISharedPreferences SharedPreferences
        {
            get { return GetDefaultSharedPreferences(context); }
        }

        internal PreferenceScreen Screen { get; private set; }

        public Preference FindPreference(string key)
        {
            return Screen == null ? null : Screen.FindPreference(key);
        }

        /// <summary>
        /// Builds the entries of an XML resource: its root's entries join the screen (which the
        /// first file creates).
        /// </summary>
        internal void Inflate(int resId)
        {
            var root = Resources.System.LoadXml("xml", resId);
            if (Screen == null)
            {
                var screen = Create(root) as PreferenceScreen;
                if (screen == null)
                {
                    throw new InflateException("Binary XML file: the root element must be a PreferenceScreen, not " + root.Name.LocalName);
                }
                Screen = screen;
                Screen.Attach(this);
            }
            AddChildren(root, Screen);
        }

        private void AddChildren(XElement element, Preference parent)
        {
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName == "intent")
                {
                    parent.Intent = CreateIntent(child);
                    continue;
                }
                var group = parent as PreferenceGroup;
                if (group == null)
                {
                    throw new InflateException("Binary XML file: " + element.Name.LocalName + " cannot hold " + child.Name.LocalName);
                }
                var preference = Create(child);
                group.AddPreference(preference);
                AddChildren(child, preference);
            }
        }

        private Preference Create(XElement element)
        {
            var name = element.Name.LocalName;
            Type type;
            if (name.Contains("."))
            {
                type = ActivityThread.FindType(name);
                if (type == null && ActivityThread.AppAssembly != null)
                {
                    // Xamarin resources may name app classes in lower case namespaces
                    type = ActivityThread.AppAssembly.GetTypes().FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
                }
            }
            else
            {
                type = typeof(Preference).Assembly.GetType("Android.Preferences." + name);
            }
            if (type == null || !typeof(Preference).IsAssignableFrom(type))
            {
                throw new InflateException("Binary XML file: Error inflating class " + name);
            }
            try
            {
                return (Preference)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { context, new XmlAttributeSet(element) }, null);
            }
            catch (TargetInvocationException e)
            {
                throw new InflateException("Binary XML file: Error inflating class " + name, e.InnerException);
            }
        }

        /// <summary>
        /// An &lt;intent&gt; element: android:action, android:data and android:targetClass.
        /// </summary>
        private static Intent CreateIntent(XElement element)
        {
            var attributes = new XmlAttributeSet(element);
            var intent = new Intent(attributes.GetAttributeValue(null, "action"));
            var data = attributes.GetAttributeValue(null, "data");
            if (data != null)
            {
                intent.SetData(Android.Net.Uri.Parse(data));
            }
            var targetClass = attributes.GetAttributeValue(null, "targetClass");
            if (targetClass != null)
            {
                intent.Component = ActivityThread.FindType(targetClass);
            }
            return intent;
        }
    }
}
