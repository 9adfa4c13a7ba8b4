/*
 * Wraps System.Threading.Timer so the action runs every Interval after Start, until Stop.
 */
using System;

namespace MeldaRix.Client.Sync
{
    /// <summary>
    /// Repeating timer that calls the action every Interval while started.
    /// </summary>
    public class Timer
    {
        private readonly System.Threading.Timer timer;

        public Timer(TimeSpan interval, Action action, bool start)
        {
            Interval = interval;
            // Created without a due time, so the action does not run until Start.
            timer = new System.Threading.Timer(_ => action());
            if (start)
            {
                Start();
            }
        }

        /// <summary>
        /// Read only inside Start, so a new value takes effect at the next Start call.
        /// </summary>
        public TimeSpan Interval { get; set; }

        public void Start()
        {
            // The first call comes one Interval after Start, then every Interval on thread-pool
            // threads.
            timer.Change(Interval, Interval);
        }

        public void Stop()
        {
            timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }
    }
}
