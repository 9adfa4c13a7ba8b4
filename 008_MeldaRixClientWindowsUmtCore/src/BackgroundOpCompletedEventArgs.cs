using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using System;

namespace MeldaRix.Client.Windows.Umt.Core
{
    /// <summary>
    /// Helper <see cref="EventArgs"/> for transferring data from a <see cref="ISynchronizationServiceRuleProcessingContext"/> to an event handler.
    /// </summary>
    public sealed class BackgroundOpCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Create a new <see cref="BackgroundOpCompletedEventArgs"/>
        /// </summary>
        /// <param name="success">Were there any problems loading data from MeldaRix or Active Directory?</param>
        /// <param name="err">If an unhandled exception occurred while processing, the exception</param>
        public BackgroundOpCompletedEventArgs(bool success, Exception err)
        {
            // Success and Error are independent; a false Success can come with a null Error when
            // data problems were found without an unhandled exception.
            Success = success;
            Error = err;
        }//End Constructor

        /// <summary>
        /// Were there any problems loading data from MeldaRix or Active Directory?
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// If an unhandled exception occurred while processing, the exception
        /// </summary>
        public Exception Error { get; private set; }
    }//End Class
}//End Namespace
