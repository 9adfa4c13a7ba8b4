/*
 * Exposes a System.Diagnostics.Stopwatch through the IStopwatch interface, passing each call and
 * property straight to one private instance that is created with the provider and starts out
 * stopped.
 */
using System;
using System.Diagnostics;
using MeldaRix.Api.Client.Logging;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace MeldaRix.Client.Windows.WPF.Services
{
    public class StopwatchProvider : IStopwatch
    {
        private readonly Stopwatch interalStopwatch;

		public StopwatchProvider()
		{
            interalStopwatch = new Stopwatch();
		}

        public void Start()
        {
            interalStopwatch.Start();
        }

        public void Stop()
        {
            interalStopwatch.Stop();
        }

        /// <summary>
        /// Reset stops timing and zeroes the elapsed time; Restart zeroes it and keeps timing.
        /// </summary>
        public void Reset()
        {
            interalStopwatch.Reset();
        }

        
        public void Restart()
        {
            interalStopwatch.Restart();
        }

		public long ElapsedMilliseconds => interalStopwatch.ElapsedMilliseconds;

		public bool IsRunning => interalStopwatch.IsRunning;

		public TimeSpan Elapsed => interalStopwatch.Elapsed;
	}
}
