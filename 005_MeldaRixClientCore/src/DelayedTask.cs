using MeldaRix.Api.Client.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MeldaRix.Client.Core
{
    /// <summary>
    /// An object that allows for delayed invocation of an action.
    /// </summary>
    public class DelayedTask
    {
        /// <summary>
        /// Delay in milliseconds, measured from the most recent stopwatch restart.
        /// </summary>
        private readonly int delay;
        private readonly bool cancelExisting;
        private readonly IStopwatch stopWatch;
        private readonly Services.IUIDispatcherService dispatcher;
        /// <summary>
        /// Replaced on every CancelExisting. A pending wait keeps the token it was started with.
        /// </summary>
        private CancellationTokenSource tokenSource = new CancellationTokenSource();
        private readonly object lockObject = new object();

        /// <summary>
        /// Creates a new <c>DelayedTask</c> instance.
        /// </summary>
        /// <param name="millisecondDelay">The number of milliseconds to wait.</param>
        /// <param name="cancelExisting">Whether to cancel any running task when a new task is invoked.</param>
        /// <param name="dispatcher">The UI dispatcher.</param>
        public DelayedTask(int millisecondDelay, bool cancelExisting = true, Services.IUIDispatcherService dispatcher = null)
        {
            this.delay = millisecondDelay;
            this.stopWatch = StopwatchFactory.GetStopwatch();
            this.cancelExisting = cancelExisting;
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// The action to invoke.
        /// </summary>
        public Action Action { get; set; }

        /// <summary>
        /// Cancels the running task.
        /// </summary>
        public void CancelExisting()
        {
            // Cancel comes before replacing the source so the pending wait, which holds the old
            // token, skips its action. The fresh source keeps later runs from starting already
            // cancelled. Clearing isRunning lets the next Run begin a new wait.
            lock (this.lockObject)
            {
                this.tokenSource.Cancel();
                this.tokenSource.Dispose();
                this.tokenSource = new CancellationTokenSource();
                this.isRunning = false;
            }
        }

        /// <summary>
        /// Invokes the specified action.
        /// </summary>
        /// <param name="action">The action to invoke.</param>
        public void Run(Action action)
        {
            // Only the assignment is locked here. Run takes the same lock again for its checks.
            lock (this.lockObject)
            {
                this.Action = action;
            }

            Run();
        }

        /// <summary>
        /// Invokes the current action.
        /// </summary>
        public void Run()
        {
            Action actionToRun;
            CancellationToken token;
            lock (this.lockObject)
            {
                // A null action clears any pending run, but only when cancelExisting is set.
                if (this.Action == null)
                {
                    if (this.cancelExisting)
                        this.CancelExisting();
                    return;
                }

                // A repeat call during the wait only restarts the stopwatch, pushing the deadline
                // out. With a 300 ms delay and calls at 0 and 200 ms, the action fires at about
                // 500 ms. The pending invocation keeps the action captured when it started. With
                // cancelExisting false, the first timing stands.
                if (this.isRunning)
                {
                    if (this.cancelExisting)
                        this.stopWatch.Restart();
                    return;
                }

                this.isRunning = true;
                this.stopWatch.Restart();
                actionToRun = this.Action;
                token = this.tokenSource.Token;
            }

            // Action and token are read while the lock is held.
            InnerRunAsync(actionToRun, token);
        }

        private void InnerRunAsync(Action action, CancellationToken token)
        {
            Task.Run(() => 
            {
                try
                {
                    // Polls elapsed time until the delay is reached. Restarts made by Run extend
                    // the wait.
                    do
                    {
                    } while (this.stopWatch.ElapsedMilliseconds < this.delay);

                    // Cleared before invoking, so a Run made from inside the action starts a new
                    // cycle. A cancelled wait leaves both to the wait that replaced it.
                    lock (this.lockObject)
                    {
                        if (!token.IsCancellationRequested)
                        {
                            this.isRunning = false;
                            this.stopWatch.Reset();
                        }
                    }

                    // A cancelled token skips the action even though the wait has finished.
                    if (!token.IsCancellationRequested)
                    {
                        // With a dispatcher the action is handed to the UI thread. Otherwise it
                        // runs on the pool thread.
                        if (dispatcher != null)
                        {
                            this.dispatcher.CheckBeginInvokeOnUI(action);
                        }
                        else
                        {
                            action.Invoke();
                        }
                    }
                }
                catch (TaskCanceledException)
                {
                    // No op.
                }
            }, token);
        }

        private volatile bool isRunning;
    }
}
