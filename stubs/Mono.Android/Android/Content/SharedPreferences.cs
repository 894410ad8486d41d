// Stand-in for Android.Content.ISharedPreferences and Android.Preferences.PreferenceManager
// (Mono.Android): preferences are kept as one XML file per name in the data folder's
// shared_prefs folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;

namespace Android.Content
{
    public interface ISharedPreferences : IDisposable
    {
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        bool GetBoolean(string key, bool defValue);
        float GetFloat(string key, float defValue);
        ISharedPreferencesEditor Edit();
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    /// <summary>
    /// One preferences file; every instance of the same name shares its values.
    /// </summary>
    internal class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        private readonly string path;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

        public static SharedPreferences Get(string name)
        {
            lock (open)
            {
                SharedPreferences preferences;
                if (!open.TryGetValue(name, out preferences))
                {
                    preferences = new SharedPreferences(Path.Combine(ActivityThread.AppFolder("shared_prefs").AbsolutePath, name + ".xml"));
                    open[name] = preferences;
                }
                return preferences;
            }
        }

        private SharedPreferences(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                foreach (var element in XDocument.Load(path).Root.Elements())
                {
                    var key = (string)element.Attribute("name");
                    var value = (string)element.Attribute("value");
                    switch (element.Name.LocalName)
                    {
                        case "string": values[key] = element.Value; break;
                        case "int": values[key] = int.Parse(value, CultureInfo.InvariantCulture); break;
                        case "long": values[key] = long.Parse(value, CultureInfo.InvariantCulture); break;
                        case "boolean": values[key] = bool.Parse(value); break;
                        case "float": values[key] = float.Parse(value, CultureInfo.InvariantCulture); break;
                        case "set": values[key] = element.Elements("string").Select(e => e.Value).ToList(); break;
                    }
                }
            }
        }

        public IDictionary<string, object> All { get { lock (values) return new Dictionary<string, object>(values); } }

        public bool Contains(string key) { lock (values) return values.ContainsKey(key); }

        private T Get<T>(string key, T defValue)
        {
            lock (values)
            {
                object value;
                if (!values.TryGetValue(key, out value))
                {
                    return defValue;
                }
                if (!(value is T))
                {
                    throw new InvalidCastException(key + " is not a " + typeof(T).Name);
                }
                return (T)value;
            }
        }

        public string GetString(string key, string defValue) { return Get(key, defValue); }
        public int GetInt(string key, int defValue) { return Get(key, defValue); }
        public long GetLong(string key, long defValue) { return Get(key, defValue); }
        public bool GetBoolean(string key, bool defValue) { return Get(key, defValue); }
        public float GetFloat(string key, float defValue) { return Get(key, defValue); }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (listeners) listeners.Add(listener);
        }

        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (listeners) listeners.Remove(listener);
        }

        private void Save()
        {
            var root = new XElement("map");
            foreach (var pair in values)
            {
                var kind = pair.Value is string ? "string" : pair.Value is int ? "int" : pair.Value is long ? "long" : pair.Value is bool ? "boolean" : pair.Value is float ? "float" : "set";
                var element = new XElement(kind, new XAttribute("name", pair.Key));
                if (kind == "string")
                    element.Value = (string)pair.Value;
                else if (kind == "set")
                    element.Add(((IEnumerable<string>)pair.Value).Select(s => new XElement("string", s)));
                else
                    element.Add(new XAttribute("value", Convert.ToString(pair.Value, CultureInfo.InvariantCulture).ToLowerInvariant()));
                root.Add(element);
            }
            new XDocument(root).Save(path);
        }

        private class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences preferences;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            private bool clear;

            public Editor(SharedPreferences preferences)
            {
                this.preferences = preferences;
            }

            public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutInt(string key, int value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutLong(string key, long value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutFloat(string key, float value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor Remove(string key) { changes[key] = null; return this; }
            public ISharedPreferencesEditor Clear() { clear = true; return this; }

            public bool Commit()
            {
                List<string> changed;
                lock (preferences.values)
                {
                    if (clear)
                    {
                        preferences.values.Clear();
                    }
                    changed = new List<string>();
                    foreach (var pair in changes)
                    {
                        object old;
                        bool had = preferences.values.TryGetValue(pair.Key, out old);
                        // as on Android, only keys whose value really changes are reported
                        if (pair.Value == null ? had : !had || !ValueEquals(old, pair.Value))
                        {
                            changed.Add(pair.Key);
                        }
                        if (pair.Value == null)
                            preferences.values.Remove(pair.Key);
                        else
                            preferences.values[pair.Key] = pair.Value;
                    }
                    preferences.Save();
                    changes.Clear();
                }
                List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners;
                lock (preferences.listeners) listeners = preferences.listeners.ToList();
                foreach (var key in changed)
                {
                    foreach (var listener in listeners)
                    {
                        listener.OnSharedPreferenceChanged(preferences, key);
                    }
                }
                return true;
            }

            public void Apply()
            {
                Commit();
            }

            private static bool ValueEquals(object a, object b)
            {
                var listA = a as IEnumerable<string>;
                var listB = b as IEnumerable<string>;
                if (listA != null && listB != null && !(a is string))
                {
                    return listA.SequenceEqual(listB);
                }
                return Equals(a, b);
            }
        }
    }
}

namespace Android.Preferences
{
    using Android.Content;

    public partial class PreferenceManager : Java.Lang.Object
    {
        /// <summary>
        /// The app's default preferences file, "&lt;package&gt;_preferences".
        /// </summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return Android.Content.SharedPreferences.Get(ActivityThread.PackageName + "_preferences");
        }
    }
}
