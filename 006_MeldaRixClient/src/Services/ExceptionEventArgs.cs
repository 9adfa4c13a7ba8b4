/*
 * Carries a single exception as event arguments for handlers that report failures.
 */
using System;

namespace MeldaRix.Client.Services
{
    public class ExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; set; }

        public ExceptionEventArgs(Exception ex)
        {
            Exception = ex;
        }
    }
}
