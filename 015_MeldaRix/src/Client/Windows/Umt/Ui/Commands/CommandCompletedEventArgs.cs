/*
 * Carries a command's outcome to Completed handlers. UmtCommand.OnCompleted always sets Cancelled
 * to false and fills Result and Error only when the caller passes them.
 */
using System;

namespace MeldaRix.Client.Windows.Umt.Ui.Commands
{
    public class CommandCompletedEventArgs : EventArgs
    {
        public CommandCompletedEventArgs(bool success, bool cancelled, object result = null, Exception err = null)
        {
            Success = success;
            Cancelled = cancelled;
            Result = result;
            Error = err;
        }

        public bool Success { get; set; }
        public bool Cancelled { get; set; }
        public Object Result { get; set; }
        public Exception Error { get; set; }
    }
}
