/*
 * Runs one background worker thread that finds stored positions with no place information, looks
 * each one up through a reverse geocoder, saves the result and raises events.
 * CheckForNonGeocodedItemsAsync starts the worker unless the status says one is in process. DoWork
 * takes one item at a time, first from the in-memory task queue and then from the repository, and
 * stops when both are empty. Callers and the worker share the status and thread reference under
 * the status lock, and a second lock serializes lookups. ScheduleStop sets a flag that the worker
 * checks between items.
 */
using System.Threading;
using Briveren.Client.Data.Model;
using Briveren.Client.Services.ReverseGeocoding;
using Briveren.Client.Services.Services;
using Briveren.Client.Services.Logging;
using Briveren.Data.General;


namespace Briveren.Client.Services.Core
{
    public static class ReverseGeocodingManager
    {
        /// <summary>
        /// Set by ScheduleStop and cleared on each new start; the worker reads it only at the top
        /// of its item loop.
        /// </summary>
        private static bool scheduleStop = false;
        private static readonly object reverseGeocodingManagerStatusLock = new object();
        /// <summary>
        /// Any value other than InProcess lets CheckForNonGeocodedItemsAsync start a new worker.
        /// </summary>
        private static ReverseGeocodingManagerStatus reverseGeocodingManagerStatus = ReverseGeocodingManagerStatus.Unknown;
        
        private static readonly object reverseGeocodeLock = new object();

        public delegate void ReverseGeocodingUpdatedHandler(int x, int y, ReverseGeoCodingResult reverseGeoCodingResult);
        public delegate void OnReverseGeocodingCompletedHandler(int updated);

        public static event ReverseGeocodingUpdatedHandler ReverseGeocodingUpdated;
        public static event OnReverseGeocodingCompletedHandler ReverseGeocodingCompleted;
        private static Thread geocodingThread;
        /// <summary>
        /// Counts the items saved in the current run; it is reset on start and again after the
        /// completion event reports it.
        /// </summary>
        private static int updated;
        private static IReverseGeocoder reverseGeocoder;

        /// <summary>
        /// The resolver is called on first access, and the result is cached for later calls.
        /// </summary>
        public static IReverseGeocoder ReverseGeocoder
        {
            get
            {
                if (reverseGeocoder == null)
                {
                    reverseGeocoder = SimpleDependencyResolver.Resolve<IReverseGeocoder>();
                }
                return reverseGeocoder;
            }
        }

        public static ReverseGeocodingManagerStatus ReverseGeocodingManagerStatus
        {
            get { return reverseGeocodingManagerStatus; }
            set { reverseGeocodingManagerStatus = value; }
        }

        /// <summary>
        /// Waits at most one second for the worker. A worker that is sleeping reports WaitSleepJoin
        /// rather than Running, so in that case there is no wait and the reference is kept.
        /// </summary>
        public static void ScheduleStop()
        {
            scheduleStop = true;
			if (geocodingThread != null && geocodingThread.ThreadState == ThreadState.Running)
			{
				geocodingThread.Join (1000);
                geocodingThread = null;
			}
        }

        public static void CheckForNonGeocodedItemsAsync()
        {
            lock (reverseGeocodingManagerStatusLock)
            {
                // Covers a worker still marked Running while the status is AllDone: it is aborted
                // and joined, and the status is reset to Unknown so the check below starts a fresh
                // worker.
                if (geocodingThread != null && geocodingThread.ThreadState == ThreadState.Running && ReverseGeocodingManagerStatus == ReverseGeocodingManagerStatus.AllDone)
                {
                    Log.Error("CheckForNonGeocodedItemsAsync - thread is running but everything is done !?? Aborting thread");
                    try
                    {
                        geocodingThread.Abort();
                        geocodingThread.Join();
                    }
                    catch
                    {
                    }
                    finally
                    {
                        ReverseGeocodingManagerStatus = ReverseGeocodingManagerStatus.Unknown;
                    }
                }

                // Repeated calls while a worker is running start nothing. The status is set to
                // InProcess under the lock before Start, so the next caller sees it at once.
                if (ReverseGeocodingManagerStatus != ReverseGeocodingManagerStatus.InProcess)
                {
                    geocodingThread = new Thread(DoWork);
                    scheduleStop = false;
                    ReverseGeocodingManagerStatus = ReverseGeocodingManagerStatus.InProcess;
                    updated = 0;
                    geocodingThread.Start();
                }
            }
        }

        private static void DoWork()
        {
            lock (reverseGeocodingManagerStatusLock)
            {
                ReverseGeocodingManagerStatus = ReverseGeocodingManagerStatus.InProcess;
            }

            CyradexCoordinates nextItem = null;
            
        nextCycle:
            //First get from the queue, new items added while BRIVEREN is open
            nextItem = AppEnvironmentService.Instance.TrackPositionTaskManager.GetNextPositionWithoutReverseGeocoding();
            
            //if queue is empty, get from repo
            if (nextItem == null) {
                nextItem = BriverenRepositoryService.GetNextPositionWithoutReverseGeocoding();
            }

            // When no item is found, the worker reports the run's count, resets it and ends, all
            // under the status lock.
            lock (reverseGeocodingManagerStatusLock)
            {
                if (nextItem != null)
                {
                    Log.Information("CheckForNonGeocodedItems - job queue length > 1 - IN PROCESS");
                    ReverseGeocodingManagerStatus = ReverseGeocodingManagerStatus.InProcess;
                }
                else
                {
                    Log.Information("CheckForNonGeocodedItems - job queue < 0 - ALL DONE");
                    ReverseGeocodingManagerStatus = ReverseGeocodingManagerStatus.AllDone;
                    FireOnReverseGeocodingCompleted(updated);
                    updated = 0;
                    return;
                }
            }

            // The same item is retried until a lookup succeeds; setting nextItem to null after
            // saving leaves the loop.
            while (nextItem != null)
            {
                // Checked before every lookup, so a stop takes effect between items but never
                // during a lookup or sleep; the status is reset so a later request can start again.
                if (scheduleStop)
                {
                    lock (reverseGeocodingManagerStatusLock)
                    {
                        ReverseGeocodingManagerStatus = ReverseGeocodingManagerStatus.Unknown;
                    }
                    return;
                }

                var result = ReverseGeocode(nextItem.X, nextItem.Y);

                if (result != null)
                {
                    // The repository is updated before the event is raised, so handlers run after
                    // the data is stored.
                    BriverenRepositoryService.UpdateTracksWithReverseGeocodingInfo(nextItem.X, nextItem.Y, result);
                    FireReverseGeocodingUpdated(nextItem.X, nextItem.Y, result);
                    updated++;
                    nextItem = null;
                }
                else
                { //if error from geocoder, simply wait and repeat
                    Thread.Sleep(90000); //sleep 1.5 minutes before repeating
                }
                // This delay follows every attempt, so a failed lookup waits 90 seconds plus this
                // minimum before the retry.
                Thread.Sleep(ReverseGeocoder.MinDelayBetweenQueries);
            }

            // Runs the whole cycle again after each saved item, so the job keeps going until both
            // the queue and the store are empty; only then is the status set to AllDone and the
            // completion event fired.
            goto nextCycle;
        }

        /// <summary>
        /// Coordinates are stored as integers scaled by 100000: x = 1234567 gives longitude
        /// 12.34567, and y = -4500000 gives latitude -45.0.
        /// </summary>
        private static ReverseGeoCodingResult ReverseGeocode(int x, int y)
        {
            lock (reverseGeocodeLock) //this will tackle several task threads and the main thread with one lock
            {
                double lon = x / 100000d;
                double lat = y / 100000d;

                return ReverseGeocoder.ReverseGeocode(lon, lat);
            }
        }

        /// <summary>
        /// The delegate is copied to a local first, so a handler removed on another thread between
        /// the null check and the call cannot cause a null invocation; handlers run on the worker
        /// thread.
        /// </summary>
        private static void FireReverseGeocodingUpdated(int x, int y, ReverseGeoCodingResult reverseGeoCodingResult)
        {
            var handler = ReverseGeocodingUpdated;
            if (handler != null)
            {
                handler(x, y, reverseGeoCodingResult);
            }
        }
        
        /// <summary>
        /// Uses the same local-copy pattern; the count is the number of items saved since the run
        /// started.
        /// </summary>
        private static void FireOnReverseGeocodingCompleted(int updated)
        {
            var handler = ReverseGeocodingCompleted;
            if (handler != null)
            {
                handler(updated);
            }
        }
    }
}
