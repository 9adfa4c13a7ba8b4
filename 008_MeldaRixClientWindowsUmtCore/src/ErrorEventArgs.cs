using System;

namespace MeldaRix.Client.Windows.Umt.Core
{
    /// <summary>
    /// Event objects for "Error Events"
    /// </summary>
    public sealed class ErrorEventArgs : EventArgs
    {
        /// <summary>
        /// </summary>
        /// <param name="err"></param>
        /// <param name="showToUser"></param>
        public ErrorEventArgs(Exception err, bool showToUser = true)
        {
            // ShowToUser defaults to true, so an error is shown in the UI unless the raiser opts
            // out.
            this.Error = err;
            this.ShowToUser = showToUser;
        }

        /// <summary>
        /// Gets the <see cref="Exception"/>
        /// </summary>
        public Exception Error { get; private set; }
        ///<summary>
        /// Indicate whether the error event should be displayed in the ui.
        /// Default behavior is <c>true</c> to show the error.
        ///</summary>
        public bool ShowToUser { get; set; }
    }
}
