/*
 * Tracks the device location through Android's location manager, turns each fix into a Position
 * and publishes it through an event and a short-lived cached value. Registration is counted by a
 * set of task ids. Start adds an id and registers on the main looper only for the first one; Stop
 * removes an id and unregisters once the set is empty. GetPosition builds a one-shot task that
 * joins with its own id, waits for the next fix, a timeout or cancellation, then leaves again. The
 * listener callbacks and the start and stop paths share startStopLock, which also guards the speed
 * filter and most writes to the cached position.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Locations;
using Android.OS;
using Briveren.Client.Data.General;
using Briveren.Data.Tracking;
using Briveren.Cyradex;
using Java.Lang;
using Math = System.Math;
using Thread = System.Threading.Thread;
using System;
using System.Collections.Generic;
using Briveren.Client.PlatformSpecific.Abstract;

namespace Briveren.Client.PlatformSpecific.Android
{
	public class LocationWatcher : Java.Lang.Object, ILocationWatcher, ILocationListener
	{
		/// <summary>
		/// The public Start and Stop use this id, so all those calls count as one shared
		/// participant however often they are made.
		/// </summary>
		private readonly System.Guid DefaultTaskId = new System.Guid("13E1D1A8-E4AF-451B-A74B-52B794B10FAA");

		/// <summary>
		/// Each id is an active user of location updates; updates stay registered while the set is
		/// non-empty.
		/// </summary>
		public System.Collections.Generic.HashSet<System.Guid> locationTasks = new System.Collections.Generic.HashSet<System.Guid>();
		/// <summary>
		/// True once registration has been posted, so it is never posted twice while running.
		/// </summary>
		private bool isStarted;

		private Context context;

		public delegate void OnLastPositionChangedHandler(Position position);
		public event OnLastPositionChangedHandler OnLastPositionChanged;

		private object semaphoreLock = new object();
		private object startStopLock = new object();

		private Position lastKnownPosition;

		public Position LastKnownPosition
		{
		get
		{
			if (lastKnownPosition == null)
				return null;
			// Returns the cached fix only while its device-side timestamp is later than Time.Now
			// minus 3; otherwise it returns null, so stale fixes aren't handed out.
			return (lastKnownPosition.RecordedOnDeviceTimeSutc > (Time.Now - 3)) ? lastKnownPosition : null;
		}

		}

		/// <summary>
		/// Fetched on first registration and reused for every later register and unregister.
		/// </summary>
		public global::Android.Locations.LocationManager LocationManagerInstance;

		public LocationWatcher(Context context) {
			this.context = context;
		}

		public void Start()
		{
			Start(DefaultTaskId);
		}

		private void Start(System.Guid locationTaskId) //Ammendened changes to work when multiple tasks are either started or being stopped.
		{
			lock (startStopLock)	{
				if (locationTasks == null) {
					locationTasks = new System.Collections.Generic.HashSet<System.Guid>();
				}

				if (!locationTasks.Contains(locationTaskId)) { //if already in list, don't add
				locationTasks.Add (locationTaskId);
				}

				// A later id just joins the set, because registration has already been posted.
				if (isStarted)
					return;

				isStarted = true;

				// Registration is posted to the main looper, so the location manager delivers
				// callbacks on a looper thread whichever thread called Start.
				using (var h = new global::Android.OS.Handler (global::Android.OS.Looper.MainLooper)) {
					h.Post (() => RegisterForUpdates ());
				}
			}
		}

		public void Stop()
		{
			Stop (DefaultTaskId);
		}

		private void Stop(System.Guid locationTaskId) //Ammended changes to work when multiple tasks are either started or being stopped.
		{
			lock (startStopLock) {
				if (locationTasks == null) {
					locationTasks = new System.Collections.Generic.HashSet<System.Guid>();
				}
				if (locationTasks.Contains(locationTaskId)) { //If not already in the list don't remove it.
					locationTasks.Remove(locationTaskId);
				}
				// Only the last id to leave tears down updates and clears the cached fix. A
				// GetPosition request therefore never stops a caller of Start, nor the reverse.
				if (locationTasks.Count == 0) {
					using (var h = new global::Android.OS.Handler (global::Android.OS.Looper.MainLooper)) {
						h.Post (() => UnregisterUpdates ());
					}
					lastKnownPosition = null;
					isStarted = false;
				}
			}
		}

		private void UnregisterUpdates()
		{
			if (LocationManagerInstance != null)
				LocationManagerInstance.RemoveUpdates(this);
		}

		private void RegisterForUpdates()
		{
			if (LocationManagerInstance == null)
			{
				var tmp = context.GetSystemService ("location");
				LocationManagerInstance = tmp as global::Android.Locations.LocationManager;
			}

		    string bestAvailableProvider;
            using (var criteria = new Criteria())
            {
                // Asks for the best enabled provider with fine accuracy and any power cost. It may
                // return null when no provider is enabled, and then no updates are requested.
                criteria.Accuracy = Accuracy.Fine;
                criteria.PowerRequirement = Power.NoRequirement;
                bestAvailableProvider = LocationManagerInstance.GetBestProvider(criteria, true);
            }

            if (!string.IsNullOrWhiteSpace(bestAvailableProvider))
                LocationManagerInstance.RequestLocationUpdates(bestAvailableProvider, 100, 0, this);
		}

        /// <summary>
        /// Smooths speed across a run of consecutive slow fixes; set back to null whenever a fix
        /// falls outside that range.
        /// </summary>
        private Briveren.Client.Data.General.OneDimensionKalman speedKalman = null;

		public void OnLocationChanged(Location location)
		{
			lock (startStopLock)
			{
				// Fixes at exactly 0,0 are ignored and leave the cached position unchanged.
				if (location.Longitude == 0 && location.Latitude == 0)
					return;

				var locationModified = location;

				// Only speeds above 0 and below 5 are filtered. The first such fix seeds the
				// filter and passes through unchanged. Later ones get a copied Location carrying
				// the filtered speed, so the platform's object isn't altered.
				if (location != null && location.Speed != double.NaN && location.Speed > 0 && location.Speed < 5)
				{
					if (speedKalman == null)
					{
						speedKalman = new Briveren.Client.Data.General.OneDimensionKalman((double)location.Speed);
					}
					else
					{
						locationModified = new Location(locationModified);
						locationModified.Speed = (float)speedKalman.update((double)location.Speed);
					}
				}
				else
				{
					// Any other speed resets the filter, so the next slow run starts from a fresh
					// seed.
					speedKalman = null;
				}

				var coordinates = new Position();

				// Degrees are scaled by 100000 and truncated, e.g. longitude 12.345678 becomes X =
				// 1234567.
				coordinates.X = (int)(locationModified.Longitude * 100000);
				coordinates.Y = (int)(locationModified.Latitude * 100000);

				coordinates.Speed = ((double)locationModified.Speed).FromMpsToCyradexSpeed();

				var horizontalAccuracy = ToBriverenAccuracy(locationModified.Accuracy);
				byte verticalAccuracy = 0;
				// Vertical accuracy is twice the horizontal one, and is set only when horizontal
				// is at most 100 and the altitude is non-zero; e.g. horizontal 15 gives 30.
				if (horizontalAccuracy <= 100 && locationModified.Altitude != 0)
					verticalAccuracy = (byte)(horizontalAccuracy * 2);

				coordinates.HorizontalAccuracy = horizontalAccuracy;
				coordinates.VerticalAccuracy = verticalAccuracy;

				// Altitude is kept only when vertical accuracy is between 1 and 39. Horizontal 15
				// keeps it; horizontal 25 (vertical 50) or horizontal 0 sets it to null.
				if (verticalAccuracy > 0 && verticalAccuracy < 40 )
				{
					coordinates.Altitude = ((Int16)(locationModified.Altitude) < Int16.MaxValue) ? (Int16)(locationModified.Altitude) : Int16.MaxValue;


				}
				else
				{
					coordinates.Altitude = null;
				}

				DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				// Location.Time is milliseconds since the Unix epoch, so it is added to the epoch
				// before conversion. The device time set next is what LastKnownPosition ages
				// against.
				coordinates.RecordedOnSutc = (date.AddMilliseconds(locationModified.Time).ToUniversalTime()).ToCyradexTime();
				coordinates.RecordedOnDeviceTimeSutc = Time.Now;

				lastKnownPosition = coordinates;

				// Copying the delegate first makes the null check and the call use the same
				// invocation list. Handlers run while startStopLock is held.
				OnLastPositionChangedHandler positionChanged = OnLastPositionChanged;
				if (positionChanged != null)
				{
					positionChanged(coordinates);
				}
			}
		}

		public void OnProviderDisabled(string provider)
		{
			// A disabled provider clears the cached fix; registration is left as it is.
			lastKnownPosition = null;
		}

		public void OnProviderEnabled(string provider)
		{
			lock (startStopLock)
			{
			// Re-registering while running makes GetBestProvider choose again now that another
			// provider is enabled.
			if (isStarted)
			{
						UnregisterUpdates();
							RegisterForUpdates();	
			}
			}
		}

		public void OnStatusChanged(string provider, global::Android.Locations.Availability status, Bundle extras)
		{
			lock (startStopLock)
			{
			// Only outages clear the cached fix; a provider becoming available again changes
			// nothing here.
			if(status == global::Android.Locations.Availability.OutOfService || status == global::Android.Locations.Availability.TemporarilyUnavailable)
			{
				lastKnownPosition = null;
			}
			}
		}

	    /// <summary>
	    /// Converts accuracy in meters to a byte. Above 200 gives 0, values strictly between 0 and
	    /// 2 give 1, and anything else is truncated, e.g. 57.8 gives 57.
	    /// </summary>
	    private static byte ToBriverenAccuracy(double accuracy)
	    {
	        if (accuracy > 200)
	            return 0;
	        if (accuracy > 0 && accuracy < 2)
	            return 1;

	        return (byte)accuracy;
	    }

		#region pushany position
		/// <summary>
		/// Returns an unstarted task, so the caller must start it. The task waits for the next fix
		/// and returns it. After timeOut milliseconds it instead returns the cached position, which
		/// may be null. It returns null once the token source is cancelled. A timeOut of 0 means no
		/// timeout. The continuation disposes the passed token source, so it can't be used after
		/// the task ends.
		/// </summary>
		public Task<Position> GetPosition(System.Threading.CancellationTokenSource cancellationTokenSource, int timeOut = 0)
		{
			// A fresh id lets this request keep updates on without affecting other users' Start
			// and Stop.
			System.Guid taskId = System.Guid.NewGuid();
			System.Threading.AutoResetEvent waitHandle = new AutoResetEvent(false);
			System.Threading.Timer timer = null;
			OnLastPositionChangedHandler handler = null;

			Task<Position> task = new Task<Position>(() => {
				bool working = true;
				Position result = null;

				if (timeOut != 0)
				{
					// One-shot timer. It is armed below only after Start, so the timeout counts
					// from registration.
					timer = new System.Threading.Timer((o) =>
					{
						if (working)
						{
							result = lastKnownPosition;
							working = false;
							waitHandle.Set();
						}
					});
				}
				handler = (position) =>
				{
					result = position;
					working = false;
					waitHandle.Set();
				};
				OnLastPositionChanged += handler;

				Start(taskId);

				if (timer != null)
					timer.Change(timeOut, -1);

				// Polls every 100 ms, so cancellation is noticed even when neither a fix nor the
				// timeout arrives.
				while (working)
				{
					if (cancellationTokenSource.IsCancellationRequested)
						return null;

					waitHandle.WaitOne(100);
				}

				return result;
			}, cancellationTokenSource.Token);

			// Runs however the task ends, and undoes the setup in order: timer, subscription, this
			// id's registration, wait handle, token source.
			task.ContinueWith(p =>
			{
				if (timer != null)
				{
					timer.Change(-1, -1);
					timer.Dispose();
				}
				OnLastPositionChanged -= handler;
				Stop(taskId);
				waitHandle.Dispose();

				cancellationTokenSource.Dispose();
			});

			return task;
		}
		#endregion
	
	}

}
