// Stand-in for Android.OS.Looper and Handler (Mono.Android): the main (UI) thread's message queue,
// which the device host pumps.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// A message queue bound to the thread that created it. Work posted from any thread runs on
    /// that thread when the device host pumps the queue.
    /// </summary>
    public class Looper : Java.Lang.Object
    {
        private static Looper mainLooper;
        private readonly object queueLock = new object();
        private readonly List<KeyValuePair<DateTime, Action>> queue = new List<KeyValuePair<DateTime, Action>>();
        private readonly AutoResetEvent posted = new AutoResetEvent(false);

        private Looper(Thread thread)
        {
            Thread = thread;
        }

        public Thread Thread { get; private set; }

        public static Looper MainLooper
        {
            get { return mainLooper; }
        }

        /// <summary>
        /// Makes the calling thread the main (UI) thread.
        /// </summary>
        public static void PrepareMainLooper()
        {
            mainLooper = new Looper(Thread.CurrentThread);
        }

        public bool IsCurrentThread
        {
            get { return Thread == Thread.CurrentThread; }
        }

        internal void Post(Action action, long delayMillis)
        {
            lock (queueLock)
            {
                var due = DateTime.UtcNow.AddMilliseconds(delayMillis);
                int index = queue.FindIndex(item => item.Key > due);
                queue.Insert(index < 0 ? queue.Count : index, new KeyValuePair<DateTime, Action>(due, action));
            }
            posted.Set();
        }

        internal void Remove(Action action)
        {
            lock (queueLock)
            {
                queue.RemoveAll(item => item.Value == action);
            }
        }

        /// <summary>
        /// Runs the work that is due now; returns how many items ran.
        /// </summary>
        public int RunDue()
        {
            int count = 0;
            while (true)
            {
                Action next = null;
                lock (queueLock)
                {
                    if (queue.Count > 0 && queue[0].Key <= DateTime.UtcNow)
                    {
                        next = queue[0].Value;
                        queue.RemoveAt(0);
                    }
                }
                if (next == null)
                {
                    return count;
                }
                Android.App.ActivityThread.Run(next);
                count++;
            }
        }

        /// <summary>
        /// Pumps the queue for the given time, running work as it becomes due.
        /// </summary>
        public void RunFor(TimeSpan time)
        {
            var end = DateTime.UtcNow + time;
            while (DateTime.UtcNow < end)
            {
                RunDue();
                posted.WaitOne(TimeSpan.FromMilliseconds(20));
            }
            RunDue();
        }

        /// <summary>
        /// Pumps until no work was due for the quiet time (other threads may still post), or until
        /// the limit.
        /// </summary>
        public void RunUntilIdle(TimeSpan quiet, TimeSpan limit)
        {
            var end = DateTime.UtcNow + limit;
            var quietUntil = DateTime.UtcNow + quiet;
            while (DateTime.UtcNow < end && DateTime.UtcNow < quietUntil)
            {
                if (RunDue() > 0)
                {
                    quietUntil = DateTime.UtcNow + quiet;
                }
                posted.WaitOne(TimeSpan.FromMilliseconds(20));
            }
        }
    }

    /// <summary>
    /// Posts work to a looper's queue (the main looper unless another is given).
    /// </summary>
    public class Handler : Java.Lang.Object
    {
        private readonly Looper looper;

        public Handler()
            : this(Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            this.looper = looper ?? Looper.MainLooper;
        }

        public bool Post(Action action)
        {
            looper.Post(action, 0);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            looper.Post(action, delayMillis);
            return true;
        }
    }
}
