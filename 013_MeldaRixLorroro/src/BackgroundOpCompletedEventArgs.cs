/*
 * Carries the outcome of a background operation: whether it succeeded, and the exception that
 * ended it.
 */
using System;

namespace MeldaRix.Lorroro
{
    public sealed class BackgroundOpCompletedEventArgs : EventArgs
    {
        public BackgroundOpCompletedEventArgs(bool success, Exception err)
        {
            this.Success = success;
            this.Error = err;
        }

        public bool Success { get; private set; }
        public Exception Error { get; private set; }
    }
}
