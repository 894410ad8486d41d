// Stand-in for Android.Views.LayoutInflater (Mono.Android): builds views from the app's
// Resources/layout files. An element names an Android view class (e.g. TextView) or the app's own
// control by its full name; views are created with their (Context, IAttributeSet) constructor;
// <fragment>, <include> and <merge> work as on Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        private static readonly string[] PlatformNamespaces = { "Android.Widget.", "Android.Views.", "Android.Webkit." };

        public LayoutInflater(Context context)
        {
            Context = context;
        }

        public Context Context { get; private set; }

        /// <summary>
        /// Returns a new inflater on each call, where Android takes the context's
        /// LAYOUT_INFLATER_SERVICE.
        /// </summary>
        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        /// <summary>
        /// Builds the layout's views; with a root and attachToRoot they are added to the root, which
        /// is returned.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View view;
            // Any platform id (top byte 0x01, e.g. 0x01090008 >> 24 = 1) becomes one TextView with
            // id Text1, where Android inflates the platform layout itself.
            if (IsPlatformTextLayout(resource))
            {
                view = new TextView(Context) { Id = Android.Resource.Id.Text1 };
            }
            else
            {
                var element = Resources.System.LoadXml("layout", resource);
                if (element.Name.LocalName == "merge")
                {
                    // Only a null root throws here; Android also throws when attachToRoot is
                    // false.
                    if (root == null)
                    {
                        throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                    }
                    AddChildren(element, root);
                    return root;
                }
                view = CreateView(element, root);
            }
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private static bool IsPlatformTextLayout(int resource)
        {
            return (resource >> 24) == 0x01;
        }

        private View CreateView(XElement element, ViewGroup parent)
        {
            var attributes = new XmlAttributeSet(element);
            if (element.Name.LocalName == "fragment")
            {
                return CreateFragmentView(element, attributes, parent);
            }
            if (element.Name.LocalName == "include")
            {
                var layout = attributes.GetAttributeValue(null, "layout");
                var included = Inflate(Resources.System.IdOf("layout", layout.Substring(layout.IndexOf('/') + 1)), parent, false);
                var id = attributes.GetAttributeValue(null, "id");
                if (id != null)
                {
                    included.Id = Resources.System.IdOf("id", id.Substring(id.IndexOf('/') + 1));
                }
                return included;
            }

            var type = ViewType(element.Name.LocalName);
            View view;
            try
            {
                view = (View)Activator.CreateInstance(type, Context, (IAttributeSet)attributes);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                throw new InflateException("Binary XML file: Error inflating class " + element.Name.LocalName, e.InnerException);
            }
            var group = view as ViewGroup;
            if (group != null)
            {
                AddChildren(element, group);
            }
            view.LayoutParameters = new ViewGroup.LayoutParams(Dimension(attributes.GetAttributeValue(null, "layout_width")), Dimension(attributes.GetAttributeValue(null, "layout_height")));
            return view;
        }

        private void AddChildren(XElement element, ViewGroup group)
        {
            foreach (var child in element.Elements())
            {
                // Skipped, so the parent does not take focus as it would on Android.
                if (child.Name.LocalName == "requestFocus")
                {
                    continue;
                }
                var view = CreateView(child, group);
                if (view.Parent == null)
                {
                    group.AddView(view);
                }
            }
        }

        /// <summary>
        /// A layout_width/layout_height value: match_parent, wrap_content or a size.
        /// </summary>
        private static int Dimension(string value)
        {
            // Android throws when a width or height is missing and scales units by density; here
            // null gives WrapContent and "16dp" gives 16.
            switch (value)
            {
                case "match_parent":
                case "fill_parent":
                    return ViewGroup.LayoutParams.MatchParent;
                case null:
                case "wrap_content":
                    return ViewGroup.LayoutParams.WrapContent;
                default:
                    int size;
                    return int.TryParse(new string(Resources.System.Resolve(value).TakeWhile(char.IsDigit).ToArray()), out size) ? size : ViewGroup.LayoutParams.WrapContent;
            }
        }

        private static Type ViewType(string name)
        {
            Type type = null;
            if (name.Contains("."))
            {
                type = ActivityThread.FindType(name);
                if (type == null && ActivityThread.AppAssembly != null)
                {
                    // Xamarin layouts may name app controls in lower case namespaces
                    type = ActivityThread.AppAssembly.GetTypes().FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
                }
            }
            else
            {
                type = PlatformNamespaces.Select(ns => typeof(View).Assembly.GetType(ns + name)).FirstOrDefault(t => t != null);
            }
            if (type == null)
            {
                throw new InflateException("Binary XML file: Error inflating class " + name);
            }
            return type;
        }

        private View CreateFragmentView(XElement element, IAttributeSet attributes, ViewGroup parent)
        {
            var activity = Context as Activity;
            var className = attributes.GetAttributeValue(null, "name") ?? attributes.GetAttributeValue(null, "class");
            var id = attributes.GetAttributeValue(null, "id");
            int fragmentId = id == null ? 0 : Resources.System.IdOf("id", id.Substring(id.IndexOf('/') + 1));
            var fragment = Fragment.Instantiate(Context, className);
            // Returns a new FrameLayout carrying the fragment's id, where Android returns the
            // fragment's own view.
            var holder = new FrameLayout(Context) { Id = fragmentId };
            activity.FragmentManager.AddInflated(fragment, fragmentId, attributes.GetAttributeValue(null, "tag"), holder);
            return holder;
        }
    }

    public class InflateException : Exception
    {
        public InflateException(string message)
            : base(message)
        {
        }

        public InflateException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
