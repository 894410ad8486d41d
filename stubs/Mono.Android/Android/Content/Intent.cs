// Stand-in for Android.Content.Intent and IntentFilter (Mono.Android): what to start, with its
// action, data and extras.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        MultipleTask = 0x08000000,
        ClearTop = 0x04000000,
        ForwardResult = 0x02000000,
        ExcludeFromRecents = 0x00800000,
        BroughtToFront = 0x00400000,
        ResetTaskIfNeeded = 0x00200000,
        ClearWhenTaskReset = 0x00080000,
        NoAnimation = 0x00010000,
        ClearTask = 0x00008000,
        ReorderToFront = 0x00020000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        public const string ActionPowerConnected = "android.intent.action.ACTION_POWER_CONNECTED";
        public const string ActionPowerDisconnected = "android.intent.action.ACTION_POWER_DISCONNECTED";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraShortcutIntent = "android.intent.extra.shortcut.INTENT";
        public const string ExtraShortcutName = "android.intent.extra.shortcut.NAME";
        public const string ExtraShortcutIconResource = "android.intent.extra.shortcut.ICON_RESOURCE";

        private readonly Bundle extras = new Bundle();
        private readonly List<string> categories = new List<string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        /// <summary>
        /// Intent and parcelable extras kept in the objects dictionary are not copied, unlike
        /// Android, whose copy keeps every extra. GetParcelableExtra on the copy gives null for
        /// them.
        /// </summary>
        public Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            Component = other.Component;
            Type = other.Type;
            Flags = other.Flags;
            otherComponent = other.otherComponent;
            extras.PutAll(other.extras);
            categories.AddRange(other.categories);
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// The activity, service or receiver class this intent names explicitly.
        /// </summary>
        public Type Component { get; set; }

        public ActivityFlags Flags { get; set; }

        public ICollection<string> Categories { get { return categories; } }

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        /// <summary>
        /// Duplicates are kept here. Android holds categories in a set, so adding the same category
        /// twice leaves one entry.
        /// </summary>
        public Intent AddCategory(string category) { categories.Add(category); return this; }

        /// <summary>
        /// Names the component by package and class: an app class of that full name, or a class of
        /// another package (which this device does not have, so the intent leaves the app).
        /// </summary>
        public Intent SetClassName(string packageName, string className)
        {
            Component = Android.App.ActivityThread.FindType(className);
            otherComponent = Component == null ? packageName + "/" + className : null;
            return this;
        }

        private string otherComponent;

        public Intent PutExtra(string name, string value) { extras.PutString(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { extras.PutStringArrayList(name, value == null ? null : value.ToList()); return this; }
        public Intent PutExtra(string name, int value) { extras.PutInt(name, value); return this; }
        public Intent PutExtra(string name, long value) { extras.PutLong(name, value); return this; }
        public Intent PutExtra(string name, bool value) { extras.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, double value) { extras.PutDouble(name, value); return this; }
        public Intent PutExtra(string name, byte[] value) { extras.PutByteArray(name, value); return this; }
        public Intent PutExtra(string name, Bundle value) { extras.PutBundle(name, value); return this; }
        public Intent PutExtra(string name, Intent value) { PutObject(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { PutObject(name, value); return this; }

        private readonly Dictionary<string, object> objects = new Dictionary<string, object>();

        private void PutObject(string name, object value) { objects[name] = value; }

        public string GetStringExtra(string name) { return extras.GetString(name); }
        public int GetIntExtra(string name, int defaultValue) { return extras.GetInt(name, defaultValue); }
        public long GetLongExtra(string name, long defaultValue) { return extras.GetLong(name, defaultValue); }
        public byte[] GetByteArrayExtra(string name) { return extras.GetByteArray(name); }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            object value;
            return objects.TryGetValue(name, out value) ? value as Java.Lang.Object : null;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        /// <summary>
        /// An icon for a launcher shortcut: a drawable resource of the app.
        /// </summary>
        public class ShortcutIconResource : Java.Lang.Object, IParcelable
        {
            private ShortcutIconResource(string packageName, string resourceName)
            {
                PackageName = packageName;
                ResourceName = resourceName;
            }

            public string PackageName { get; private set; }

            public string ResourceName { get; private set; }

            public static ShortcutIconResource FromContext(Context context, int resourceId)
            {
                return new ShortcutIconResource(context.PackageName, context.Resources.GetResourceEntryName(resourceId));
            }

            public override string ToString()
            {
                // The type is always written as drawable, whatever kind the id belongs to.
                // Android's resource name carries the resource's actual type.
                return PackageName + ":drawable/" + ResourceName;
            }
        }

        /// <summary>
        /// One line: action, data, type, component and extras (for the device host's output).
        /// </summary>
        public override string ToString()
        {
            // The format differs from Android's "Intent { act=... }" text, which shows only "(has
            // extras)". Here every extra is written. For example, PutExtra(ExtraText, "hi") on an
            // ActionSend intent gives "Intent action=android.intent.action.SEND
            // android.intent.extra.TEXT=hi". String-list values are joined with commas.
            var text = new StringBuilder("Intent");
            if (Action != null) text.Append(" action=").Append(Action);
            if (Data != null) text.Append(" data=").Append(Data);
            if (Type != null) text.Append(" type=").Append(Type);
            if (Component != null) text.Append(" component=").Append(Component.Name);
            if (otherComponent != null) text.Append(" component=").Append(otherComponent);
            foreach (var key in extras.KeySet().OrderBy(k => k))
            {
                var value = extras.Get(key);
                var list = value as IEnumerable<string>;
                text.Append(' ').Append(key).Append('=').Append(list != null && !(value is string) ? string.Join(",", list) : Convert.ToString(value));
            }
            foreach (var pair in objects)
            {
                text.Append(' ').Append(pair.Key).Append("=[").Append(pair.Value).Append(']');
            }
            return text.ToString();
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            actions.Add(action);
        }

        public bool HasAction(string action)
        {
            return actions.Contains(action);
        }
    }

    /// <summary>
    /// An object that can travel in an intent.
    /// </summary>
    public interface IParcelable
    {
    }
}
