using System;
using System.ComponentModel;
using System.Windows.Input;

namespace MeldaRix.Client.Windows.Umt.Ui.Commands
{
    /// <summary>
    /// CanExecuteChanged is a plain event not tied to CommandManager, so bound controls re-query
    /// CanExecute only when RaiseCanExecuteChanged is called.
    /// </summary>
    public abstract class UmtCommand : ICommand
    {
        /// <summary>
        /// Notifies the UI that this command's status has changed
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }

        /// <summary>
        /// This method gets called when the viewmodel needs to check if the command is active or not.
        /// </summary>
        /// <param name="parameter">Unused</param>
        /// <returns>True if the command should be able to run, that is the underlying UI element should be enabled</returns>
        public abstract bool CanExecute(object parameter);

        /// <summary>
        /// This method gets called when the user is going to run the command. It's important to remember that the running of a command
        /// is quite different from the calling of the Execute method. Calling the Execute method is like telling the command "go, run".
        /// Running the command means the command will actually do something. This can be significantly delayed after calling the Execute method.
        /// This method returns when the underlying command has been entered but note that it does not return when completed executing. This might
        /// take several minutes or even hours.
        /// </summary>
        /// <param name="parameter">A parameter that could be important to the command</param>
        public abstract void Execute(object parameter);

        /// <summary>
        /// Fires when the CanExecute method has determined that the underlying command can be executed or not. When the command changes status
        /// the event is fired. The underlying UI element should be able to listen to that event and use it to decide on how to render itself,
        /// allowing users to initiate an executation or not.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        protected virtual void OnCanExecuteChanged()
        {
            // Invoking through ?. skips the call when nothing is subscribed.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Signals observers that the underlying command has entered it's execution. This can be used by views to disable a button from being
        /// pressed again while the command is still running.
        /// </summary>
        public event EventHandler<EventArgs> Entered;

        /// <summary>
        /// The base class never raises Entered, Completed or ProgressChanged by itself. Each
        /// deriving command must call these helpers at the right points in its run.
        /// </summary>
        protected void OnEntered(EventArgs e)
        {
            Entered?.Invoke(this, e);
        }

        /// <summary>
        /// This method can be used by implementing classes to simplify error handling. Simply call it if any exceptions have been thrown.
        /// This assumes that you are calling Execute() from the UI and that this command can be associated to a UI element that can receive feedback.
        /// </summary>
        /// <param name="ex">The exception to handle</param>
        /// <param name="context">A description that is context specific to better inform about what failed</param>
        protected virtual void ErrorHandler(Exception ex, string context = null)
        {
            // A failure always completes with a null result and cancelled false. A blank or
            // whitespace context passes the exception on unchanged; otherwise it is wrapped, with
            // "Error: " plus the context as the message and the original as InnerException.
            OnCompleted(null,
                false,
                string.IsNullOrWhiteSpace(context) ? ex : new Exception($"Error: {context}", ex));
        }

        /// <summary>
        /// The event that gets fired when progress is made in the execution of the command. This event might not be relevant for some commands
        /// in which case it will have to be implemented explicitly by the deriving class. The deriving class will have to call OnProgressChanged
        /// appropriately whenever progress is made.
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        protected void OnProgressChanged(ProgressChangedEventArgs e)
        {
            ProgressChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Signals observers that the command has completed it's execution. The event description includes detailed information
        /// about the outcome of the execution, such as if an exception was thrown, if it completed successfully, if it was cancelled
        /// or if there is a return result for the specific command. This information could be useful for the implementing view in various ways.
        /// The result object can be safely cast if the type of the command is known.
        /// </summary>
        public event EventHandler<CommandCompletedEventArgs> Completed;

        protected virtual void OnCompleted(bool cancelled)
        {
            // Success is always false here, even when cancelled is false, so this overload cannot
            // report a successful run. Result and error are both null.
            Completed?.Invoke(this, new CommandCompletedEventArgs(false, cancelled, null, null));
        }

        protected virtual void OnCompleted(object result = null, bool success = false, Exception err = null)
        {
            // Cancelled is always false here. Since err defaults to null, success false can arrive
            // without any exception.
            Completed?.Invoke(this, new CommandCompletedEventArgs(success, false, result, err));
        }
    }
}
