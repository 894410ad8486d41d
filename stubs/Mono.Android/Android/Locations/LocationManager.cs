// Stand-in for Android.Locations (Mono.Android): the device host feeds position fixes; while GPS
// is on, the last fix is reported again every second (a receiver that stands still keeps
// reporting), so listeners see a live position.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.OS;

namespace Android.Locations
{
    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }

    public enum Accuracy
    {
        NoRequirement = 0,
        Fine = 1,
        Coarse = 2,
        Low = 1,
        High = 3
    }

    public enum Power
    {
        NoRequirement = 0,
        Low = 1,
        Medium = 2,
        High = 3
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public Location(Location other)
        {
            Provider = other.Provider;
            Latitude = other.Latitude;
            Longitude = other.Longitude;
            Altitude = other.Altitude;
            Speed = other.Speed;
            Accuracy = other.Accuracy;
            Bearing = other.Bearing;
            Time = other.Time;
        }

        public string Provider { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public float Speed { get; set; }
        public float Accuracy { get; set; }
        public float Bearing { get; set; }
        public long Time { get; set; }

        public float DistanceTo(Location other)
        {
            double dLat = (other.Latitude - Latitude) * Math.PI / 180;
            double dLon = (other.Longitude - Longitude) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(Latitude * Math.PI / 180) * Math.Cos(other.Latitude * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return (float)(6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
        }
    }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
        public Power PowerRequirement { get; set; }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string PassiveProvider = "passive";

        private static readonly List<ILocationListener> listeners = new List<ILocationListener>();
        private static Location lastFix;
        private static Timer repeatTimer;

        /// <summary>
        /// Feeds a fix from the GPS receiver (the device host's "gps" command).
        /// </summary>
        public static void Feed(double latitude, double longitude, float speed, float accuracy)
        {
            lastFix = new Location(GpsProvider) { Latitude = latitude, Longitude = longitude, Speed = speed, Accuracy = accuracy };
            Deliver();
            if (repeatTimer == null)
            {
                repeatTimer = new Timer(o => new Handler(Looper.MainLooper).Post(Deliver), null, 1000, 1000);
            }
        }

        /// <summary>
        /// Switches the GPS setting (the device host's "gps on|off").
        /// </summary>
        public static void SetGpsEnabled(bool enabled)
        {
            ActivityThread.GpsEnabled = enabled;
            foreach (var listener in Listeners)
            {
                ActivityThread.Run(() =>
                {
                    if (enabled)
                        listener.OnProviderEnabled(GpsProvider);
                    else
                        listener.OnProviderDisabled(GpsProvider);
                });
            }
        }

        private static List<ILocationListener> Listeners
        {
            get { lock (listeners) return listeners.ToList(); }
        }

        private static void Deliver()
        {
            if (lastFix == null || !ActivityThread.GpsEnabled)
            {
                return;
            }
            var fix = new Location(lastFix) { Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
            foreach (var listener in Listeners)
            {
                ActivityThread.Run(() => listener.OnLocationChanged(new Location(fix)));
            }
        }

        public bool IsProviderEnabled(string provider)
        {
            return provider == GpsProvider ? ActivityThread.GpsEnabled : provider == NetworkProvider;
        }

        public IList<string> GetProviders(bool enabledOnly)
        {
            return AllProviders.Where(p => !enabledOnly || IsProviderEnabled(p)).ToList();
        }

        /// <summary>
        /// The providers that meet the criteria: fine accuracy is GPS only, otherwise GPS and the
        /// network.
        /// </summary>
        public IList<string> GetProviders(Criteria criteria, bool enabledOnly)
        {
            var providers = criteria != null && criteria.Accuracy == Accuracy.Fine ? new[] { GpsProvider } : new[] { GpsProvider, NetworkProvider };
            return providers.Where(p => !enabledOnly || IsProviderEnabled(p)).ToList();
        }

        public IList<string> AllProviders { get { return new[] { GpsProvider, NetworkProvider, PassiveProvider }; } }

        public string GetBestProvider(Criteria criteria, bool enabledOnly)
        {
            return !enabledOnly || ActivityThread.GpsEnabled ? GpsProvider : null;
        }

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (listeners)
            {
                if (!listeners.Contains(listener))
                {
                    listeners.Add(listener);
                }
            }
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (listeners)
            {
                listeners.Remove(listener);
            }
        }
    }
}
