// Stand-in for Android.OS.Bundle (Mono.Android): a typed key-value map.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object, Android.Content.IParcelable
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public Bundle(Bundle other)
        {
            if (other != null)
            {
                PutAll(other);
            }
        }

        public ICollection<string> KeySet()
        {
            return values.Keys;
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        public void PutAll(Bundle other)
        {
            foreach (var pair in other.values)
            {
                values[pair.Key] = pair.Value;
            }
        }

        public object Get(string key)
        {
            object value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        public void Remove(string key)
        {
            values.Remove(key);
        }

        private T GetValue<T>(string key, T defaultValue)
        {
            object value;
            return values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
        }

        public void PutString(string key, string value) { values[key] = value; }
        public void PutInt(string key, int value) { values[key] = value; }
        public void PutLong(string key, long value) { values[key] = value; }
        public void PutBoolean(string key, bool value) { values[key] = value; }
        public void PutDouble(string key, double value) { values[key] = value; }
        public void PutFloat(string key, float value) { values[key] = value; }
        public void PutByteArray(string key, byte[] value) { values[key] = value; }
        public void PutIntArray(string key, int[] value) { values[key] = value; }
        public void PutStringArrayList(string key, IList<string> value) { values[key] = value; }
        public void PutBundle(string key, Bundle value) { values[key] = value; }

        public string GetString(string key) { return GetValue<string>(key, null); }
        public string GetString(string key, string defaultValue) { return GetValue(key, defaultValue); }
        public int GetInt(string key) { return GetValue(key, 0); }
        public int GetInt(string key, int defaultValue) { return GetValue(key, defaultValue); }
        public long GetLong(string key) { return GetValue(key, 0L); }
        public long GetLong(string key, long defaultValue) { return GetValue(key, defaultValue); }
        public bool GetBoolean(string key) { return GetValue(key, false); }
        public bool GetBoolean(string key, bool defaultValue) { return GetValue(key, defaultValue); }
        public double GetDouble(string key) { return GetValue(key, 0d); }
        public float GetFloat(string key) { return GetValue(key, 0f); }
        public byte[] GetByteArray(string key) { return GetValue<byte[]>(key, null); }
        public int[] GetIntArray(string key) { return GetValue<int[]>(key, null); }
        public IList<string> GetStringArrayList(string key) { return GetValue<IList<string>>(key, null); }
        public double GetDouble(string key, double defaultValue) { return GetValue(key, defaultValue); }

        /// <summary>
        /// Makes bundles from parcels (a copy of the bundle written there).
        /// </summary>
        public static IParcelableCreator Creator { get; } = new BundleCreator();

        /// <summary>
        /// Writes a copy of the bundle to the parcel.
        /// </summary>
        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
        {
            // The parcel holds a shallow copy, so arrays, lists and nested bundles stay shared
            // with this bundle; Android flattens them into the parcel, so the bundle read back
            // owns its own.
            dest.WriteValue(new Bundle(this));
        }

        private class BundleCreator : Java.Lang.Object, IParcelableCreator
        {
            public Java.Lang.Object CreateFromParcel(Parcel source)
            {
                return new Bundle((Bundle)source.ReadValue());
            }
        }
    }
}
