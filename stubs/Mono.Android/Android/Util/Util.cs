// Stand-in for Android.Util (Mono.Android): the attribute set of an inflated view, display
// metrics and the log.
using System;
using System.Collections.Generic;

namespace Android.Util
{
    /// <summary>
    /// The XML attributes of a view element in a layout, by their names without the namespace
    /// prefix (e.g. "text"); resource references are left as written.
    /// </summary>
    public interface IAttributeSet
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceUri, string name);
        int GetAttributeResourceValue(string namespaceUri, string name, int defaultValue);
        bool GetAttributeBooleanValue(string namespaceUri, string name, bool defaultValue);
        int GetAttributeIntValue(string namespaceUri, string name, int defaultValue);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float ScaledDensity { get; set; } = 1f;
    }

    public static class Log
    {
        public static int Debug(string tag, string message) { return 0; }
        public static int Info(string tag, string message) { return 0; }
        public static int Error(string tag, string message) { return 0; }
    }
}
