// Stand-in for the attribute set Android's XML inflaters hand to views and preferences
// (Mono.Android).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content.Res;

namespace Android.Util
{
    /// <summary>
    /// The attributes of an element of a layout or preference file, by name without the namespace
    /// prefix; resource references are left as written.
    /// </summary>
    internal class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        private readonly List<KeyValuePair<string, string>> attributes;

        public XmlAttributeSet(XElement element)
        {
            attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration)
                .Select(a => new KeyValuePair<string, string>(a.Name.LocalName, a.Value)).ToList();
        }

        public int AttributeCount { get { return attributes.Count; } }

        public string GetAttributeName(int index) { return attributes[index].Key; }

        public string GetAttributeValue(int index) { return attributes[index].Value; }

        /// <summary>
        /// namespaceUri is ignored and the first attribute with the local name wins, so
        /// android:text and app:text collide here, whereas Android matches the namespace too.
        /// </summary>
        public string GetAttributeValue(string namespaceUri, string name)
        {
            return attributes.Where(a => a.Key == name).Select(a => a.Value).FirstOrDefault();
        }

        public int GetAttributeResourceValue(string namespaceUri, string name, int defaultValue)
        {
            var value = GetAttributeValue(namespaceUri, name);
            if (value == null || !value.StartsWith("@"))
            {
                return defaultValue;
            }
            var slash = value.IndexOf('/');
            var id = Resources.System.IdOf(value.Substring(1, slash - 1).TrimStart('+'), value.Substring(slash + 1));
            return id == 0 ? defaultValue : id;
        }

        public bool GetAttributeBooleanValue(string namespaceUri, string name, bool defaultValue)
        {
            var value = GetAttributeValue(namespaceUri, name);
            bool result;
            return value != null && bool.TryParse(Resources.System.Resolve(value), out result) ? result : defaultValue;
        }

        public int GetAttributeIntValue(string namespaceUri, string name, int defaultValue)
        {
            var value = GetAttributeValue(namespaceUri, name);
            int result;
            return value != null && int.TryParse(Resources.System.Resolve(value), out result) ? result : defaultValue;
        }
    }
}
