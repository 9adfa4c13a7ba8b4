/*
 * Carries an exception for an error event; ShowToUser defaults to true and, unlike Error, handlers
 * can change it.
 */
using System;

namespace MeldaRix.Lorroro
{
    public sealed class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception err, bool showToUser = true)
        {
            Error = err;
            ShowToUser = showToUser;
        }

        public Exception Error { get; private set; }
        public bool ShowToUser { get; set; }
    }
}
