/*
 * Background service that watches location fixes and starts trip tracking once the device is
 * clearly moving. OnStartCommand arms a ten-minute stop timer and subscribes to the first enabled
 * fine-accuracy provider. Each fix then adds its distance from the previous fix and counts fixes
 * faster than 5 km/h. When both thresholds are passed, it asks the tracking proxy to start with
 * the MovementDetection reason and stops itself. OnDestroy removes the location subscription and
 * the timer.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Locations;
using System.Linq;
using Android.Util;
using System.Threading;
using Android.Widget;
using Briveren.Data.General;

namespace Briveren.Client.Droid.Services
{
    [Service(Exported = false)]
    public class MovementDetectionService : Service, ILocationListener
    {
        private int detectionMinDistanceInMeters = 50;
        private int detectionMinSecondsWithMinSpeed = 8;
        private float minSpeedInMs = 1.38f; //5 kmh
        private const int ServiceDurationLimitInSeconds = 600;
        private Timer stopTimer;

        private LocationManager _locationManager;
        private String _locationProvider;

        private Android.Locations.Location oldLocation;
        private float distanceMeters;
        private int secondsWithSpeed;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // The timer fires once after 600 seconds and stops the service whether or not movement
            // was seen.
            stopTimer = new Timer(OnStopTimer, null, ServiceDurationLimitInSeconds * 1000, Timeout.Infinite);

            InitializeLocationManager();
            return StartCommandResult.Sticky;
        }

        void OnStopTimer(object state)
        {
            StopSelf();
        }

        public void InitializeLocationManager()
        {
            _locationManager = (LocationManager)GetSystemService(LocationService);
            var criteriaForLocationService = new Criteria
            {
                Accuracy = Accuracy.Fine
            };
            // If no enabled provider meets the criteria, no updates are requested and only the
            // timer ends the service.
            IList<string> acceptableLocationProviders = _locationManager.GetProviders(criteriaForLocationService, true);
            if (acceptableLocationProviders.Any())
            {
                _locationProvider = acceptableLocationProviders.First();
                // Updates are requested at most every 1000 ms with no minimum distance, so the
                // speed count roughly equals seconds of movement.
                _locationManager.RequestLocationUpdates(_locationProvider, 1000, 0, this);
            }
        }

        public void OnLocationChanged(Android.Locations.Location location)
        {
            if (oldLocation != null)
            {
                distanceMeters += oldLocation.DistanceTo(location);
            }
            oldLocation = location;
            if (location.Speed > minSpeedInMs)
            {
                secondsWithSpeed++;
            }
            // Both limits are strict. With fixes 10 m apart at 2 m/s, distance passes 50 m on the
            // seventh fix but the count needs 9, so tracking starts on the ninth fix.
            if (distanceMeters > detectionMinDistanceInMeters && secondsWithSpeed > detectionMinSecondsWithMinSpeed)
            {
                PrinerenServiceProxy.Start(StartStopReason.MovementDetection, string.Empty);
                StopSelf();
            }
        }

        public void OnProviderDisabled(string provider) { }

        public void OnProviderEnabled(string provider) { }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras) { }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnDestroy()
        {
            if (_locationManager != null)
            {
                _locationManager.RemoveUpdates(this);
            }
            if(stopTimer != null)
            {
                stopTimer.Dispose();
            }
            base.OnDestroy();
        }
    }
}
