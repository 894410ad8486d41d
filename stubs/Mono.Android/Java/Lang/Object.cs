// Stand-in for Java.Lang.Object (Mono.Android): the base of the Java-bound types; there is no
// Java VM here, so the handle is always zero.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject
    {
        public Object()
        {
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
        }

        public IntPtr Handle { get { return IntPtr.Zero; } }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        // Xamarin converts .NET values to and from Java objects implicitly (e.g. for View.Tag).
        public static implicit operator Object(int value) { return new Value(value); }
        public static implicit operator Object(long value) { return new Value(value); }
        public static implicit operator Object(bool value) { return new Value(value); }
        public static implicit operator Object(double value) { return new Value(value); }
        public static implicit operator Object(string value) { return value == null ? null : new Value(value); }
        public static implicit operator Object(byte[] value) { return value == null ? null : new Value(value); }
        public static explicit operator int(Object value) { return (int)((Value)value).Boxed; }
        public static explicit operator long(Object value) { return (long)((Value)value).Boxed; }
        public static explicit operator bool(Object value) { return (bool)((Value)value).Boxed; }
        public static explicit operator double(Object value) { return (double)((Value)value).Boxed; }
        public static explicit operator string(Object value) { return value == null ? null : value.ToString(); }
        public static explicit operator byte[](Object value) { return value == null ? null : (byte[])((Value)value).Boxed; }

        /// <summary>
        /// A .NET value held as a Java object.
        /// </summary>
        private sealed class Value : Object
        {
            public Value(object boxed)
            {
                Boxed = boxed;
            }

            public object Boxed { get; private set; }

            public override string ToString()
            {
                return System.Convert.ToString(Boxed, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
