// Stand-in for Android.Content.Res.Resources, AssetManager and Configuration (Mono.Android): the
// app's resources are read from its Resources/ and Assets/ folders beside the program, and the
// ids are those of its generated Resource class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        private static Resources system;

        private readonly Dictionary<string, Dictionary<int, string>> namesById = new Dictionary<string, Dictionary<int, string>>();
        private readonly Dictionary<string, Dictionary<string, int>> idsByName = new Dictionary<string, Dictionary<string, int>>();
        private readonly Dictionary<string, XElement> values = new Dictionary<string, XElement>();

        /// <summary>
        /// The app's resources (the app assembly's Resource class and its Resources folder).
        /// </summary>
        public static Resources System
        {
            // Unlike Android, whose Resources.System holds only framework resources, this gives
            // the app's own resources. It is built on first use and then reused until Reset clears
            // it.
            get { return system ?? (system = new Resources(ActivityThread.AppAssembly, ActivityThread.ResourcesFolder)); }
        }

        internal static void Reset()
        {
            system = null;
        }

        private Resources(Assembly appAssembly, string folder)
        {
            Folder = folder;
            AddIds(typeof(Android.Resource));
            var resourceClass = appAssembly == null ? null : appAssembly.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
            if (resourceClass != null)
            {
                AddIds(resourceClass);
            }

            var valuesFolder = Path.Combine(folder, "values");
            if (Directory.Exists(valuesFolder))
            {
                foreach (var file in Directory.GetFiles(valuesFolder, "*.xml").OrderBy(f => f))
                {
                    foreach (var element in XDocument.Load(file).Root.Elements())
                    {
                        var name = (string)element.Attribute("name");
                        if (name != null)
                        {
                            values[Kind(element.Name.LocalName) + "/" + Normalize(name)] = element;
                        }
                    }
                }
            }
            Configuration = new Configuration();
            DisplayMetrics = new DisplayMetrics();
        }

        /// <summary>
        /// The folder holding layout/, menu/, values/, xml/ and drawable/.
        /// </summary>
        public string Folder { get; private set; }

        public Configuration Configuration { get; private set; }

        public DisplayMetrics DisplayMetrics { get; private set; }

        /// <summary>
        /// Takes the new configuration (e.g. the app's chosen locale); the texts still come from
        /// Resources/values.
        /// </summary>
        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics)
        {
            if (config != null)
            {
                Configuration = config;
            }
            if (metrics != null)
            {
                DisplayMetrics = metrics;
            }
        }

        private void AddIds(Type resourceClass)
        {
            foreach (var nested in resourceClass.GetNestedTypes())
            {
                var kind = nested.Name.ToLowerInvariant();
                if (!namesById.ContainsKey(kind))
                {
                    namesById[kind] = new Dictionary<int, string>();
                    idsByName[kind] = new Dictionary<string, int>(StringComparer.Ordinal);
                }
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    int id = (int)field.GetValue(null);
                    namesById[kind][id] = field.Name;
                    idsByName[kind][field.Name] = id;
                }
            }
        }

        private static string Kind(string elementName)
        {
            switch (elementName)
            {
                case "string-array": return "array";
                case "integer-array": return "array";
                case "array": return "array";
                case "bool": return "boolean";
                case "dimen": return "dimension";
                default: return elementName;
            }
        }

        private static string Normalize(string name)
        {
            return name.Replace('.', '_');
        }

        /// <summary>
        /// The resource's name in the Resource class, e.g. "DashboardView" for a layout id.
        /// </summary>
        public string GetResourceEntryName(int resId)
        {
            foreach (var names in namesById.Values)
            {
                string name;
                if (names.TryGetValue(resId, out name))
                {
                    return name;
                }
            }
            throw new NotFoundException("Resource ID #0x" + resId.ToString("x"));
        }

        internal string NameOf(string kind, int resId)
        {
            Dictionary<int, string> names;
            string name;
            if (namesById.TryGetValue(kind, out names) && names.TryGetValue(resId, out name))
            {
                return name;
            }
            throw new NotFoundException(kind + " resource ID #0x" + resId.ToString("x"));
        }

        /// <summary>
        /// The id of a named resource, 0 when there is none.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            Dictionary<string, int> ids;
            int id;
            // defPackage is ignored. A qualified name such as "string/app_name" or
            // "pkg:string/app_name", which Android accepts, is looked up literally here and gives
            // 0. A null defType throws, where Android allows it with a qualified name.
            return idsByName.TryGetValue(defType.ToLowerInvariant(), out ids) && ids.TryGetValue(Normalize(name), out id) ? id : 0;
        }

        internal int IdOf(string kind, string name)
        {
            return GetIdentifier(name, kind, null);
        }

        private XElement Value(string kind, int resId)
        {
            XElement element;
            var key = kind + "/" + Normalize(NameOf(kind, resId));
            if (!values.TryGetValue(key, out element))
            {
                throw new NotFoundException("No value for " + key);
            }
            return element;
        }

        /// <summary>
        /// Resolves a value or a reference such as "@string/x" to its text.
        /// </summary>
        internal string Resolve(string value)
        {
            if (value == null || !value.StartsWith("@") || value.StartsWith("@+id/") || value.StartsWith("@id/"))
            {
                return value;
            }
            var slash = value.IndexOf('/');
            var kind = value.Substring(1, slash - 1);
            var name = value.Substring(slash + 1);
            if (kind.StartsWith("android:"))
            {
                return value;
            }
            XElement element;
            if (!values.TryGetValue(Kind(kind) + "/" + Normalize(name), out element))
            {
                return value;
            }
            return kind == "string" ? Unescape(element.Value) : Resolve(element.Value);
        }

        private static string Unescape(string text)
        {
            text = text.Trim();
            if (text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\""))
            {
                text = text.Substring(1, text.Length - 2);
            }
            return text.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@");
        }

        public string GetString(int resId)
        {
            return Unescape(Value("string", resId).Value);
        }

        public string GetString(int resId, params object[] formatArgs)
        {
            return Java.Lang.String.Format(GetString(resId), formatArgs);
        }

        public Java.Lang.ICharSequence GetText(int resId)
        {
            return new Java.Lang.String(GetString(resId));
        }

        public string[] GetStringArray(int resId)
        {
            return Value("array", resId).Elements("item").Select(e => Resolve(Unescape(e.Value))).ToArray();
        }

        public int[] GetIntArray(int resId)
        {
            return GetStringArray(resId).Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        public Color GetColor(int resId)
        {
            return Color.ParseColor(Resolve(Value("color", resId).Value.Trim()));
        }

        public Color GetColor(int resId, Theme theme)
        {
            return GetColor(resId);
        }

        public bool GetBoolean(int resId)
        {
            return bool.Parse(Value("boolean", resId).Value.Trim());
        }

        public Drawable GetDrawable(int resId)
        {
            return new Drawable(NameOf("drawable", resId));
        }

        public Drawable GetDrawable(int resId, Theme theme)
        {
            return GetDrawable(resId);
        }

        /// <summary>
        /// Reads an XML resource file (layout, menu or xml) of the given kind.
        /// </summary>
        internal XElement LoadXml(string kind, int resId)
        {
            var name = NameOf(kind, resId);
            var directory = Path.Combine(Folder, kind);
            var files = Directory.Exists(directory) ? Directory.GetFiles(directory) : new string[0];
            var file = files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name)
                ?? files.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
            if (file == null)
            {
                throw new NotFoundException("No " + kind + " resource " + name);
            }
            return XDocument.Load(file).Root;
        }

        public class Theme : Java.Lang.Object
        {
        }

        /// <summary>
        /// This derives from System.Exception, not from a Java exception as in Mono.Android. A
        /// catch for Java.Lang.Exception does not catch it.
        /// </summary>
        public class NotFoundException : Exception
        {
            public NotFoundException(string message)
                : base(message)
            {
            }
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public Configuration()
        {
            Locale = Java.Util.Locale.Default;
        }

        /// <summary>
        /// Only the locale is copied. Orientation stays at its default, whereas Android's copy
        /// constructor copies every field.
        /// </summary>
        public Configuration(Configuration other)
        {
            Locale = other.Locale;
        }

        public Java.Util.Locale Locale { get; set; }

        public Android.Content.Res.Orientation Orientation { get; set; }
    }

    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }

    /// <summary>
    /// The app's Assets/ folder.
    /// </summary>
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(ActivityThread.AssetsFolder, fileName));
        }

        public string[] List(string path)
        {
            var folder = Path.Combine(ActivityThread.AssetsFolder, path);
            return Directory.Exists(folder) ? Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).ToArray() : new string[0];
        }
    }
}
