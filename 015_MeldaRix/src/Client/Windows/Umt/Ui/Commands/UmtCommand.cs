using System;
using System.Windows;
using System.Windows.Input;
using PresentationSink;
using MeldaRix.Client.Threading;
using MeldaRix.Client.Utils;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Client.Windows.WPF.Dialogs;
using MeldaRix.Lorroro;
using MeldaRix.Lorroro.Exceptions;
using Serilog.Events;

namespace MeldaRix.Client.Windows.Umt.Ui.Commands
{
    /// <summary>
    /// Primary functional point of abstraction for commands in the UMT. Most commands are derived from this class. 
    /// To use this class, overide the CanExecute and Execute methods as you would normal WPf commands, and use the OnCompleted and 
    /// ErrorHandler methods instead of raising the Completed event, or the CanExecuteChanged event.
    /// Command instances may be reusable, provided the state tracking issues are "properly" managed in between. 
    /// 
    /// Supports Handling Exceptions from ErrorHandler, and provides for a ViewModel,
    /// NOTE: ONLY outside exceptions should use Errorhandler, this should always report any exceptions that needs it before itself.
    /// </summary>
    public abstract class UmtCommand : HasViewModel<UmtViewModelBase>, ICommand
    {
        #region Commands

        public virtual event EventHandler CanExecuteChanged;
        public event EventHandler Completed;
        public virtual event EventHandler Cancelled;

        /// <summary>
        /// Every live command is notified at once, on the UI thread; this is a no-op when there is
        /// no application or dispatcher, for example during shutdown or in tests.
        /// </summary>
        protected static void RaiseCanExecuteChanged()
        {
            
            if (Application.Current == null || Application.Current.Dispatcher == null) return;
            // Invoke is synchronous, so the caller blocks until all handlers have run on the UI
            // thread.
            Application.Current.Dispatcher.Invoke(new Action(RaiseCanExecuteChangedSynchronous));
        }

        private static void RaiseCanExecuteChangedSynchronous()
        {
            // Commands come from a weak registry, so collected commands drop out without being
            // unsubscribed.
            foreach (var cmd in WeakCommandProvider.ActiveCommands)
            {
                var eventInfo = cmd.Event;

                // The sender is null because this is a broadcast that is not tied to one command
                // instance.
                eventInfo?.Invoke(null, EventArgs.Empty);
            }
        }


        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);

        /// <summary>
        /// This does the thing that is needed to raise the cancel flag in the WorkFlowViewModel.
        /// Does not do any more with the progress state, I don't like the implications of using thse states yet.
        /// </summary>
        protected virtual void OnCanceled()
        {
            // Logging happens only when a view model is attached; the Cancelled event is raised
            // regardless.
            if (ViewModel != null)
                PsEventTray.ViewModelEventSource.LogViewModelEvent(this.GetType().Name + " CANCELED");

            // The delegate is copied first so a handler unsubscribing concurrently cannot null it
            // between the check and the call.
            var eventDelegate = this.Cancelled;

            if (eventDelegate != null)
                eventDelegate(this, EventArgs.Empty);

        }

        /// <summary>
        /// This does the thing that is needed to raise the completion flag in the WorkFlowViewModel.
        /// Does not do any more with the progress state, I don't like the implications of using thse states yet.
        /// </summary>
        protected virtual void OnCompleted(object result = null, bool success = false, Exception err = null)
        {
            CommandCompletedEventArgs ea = new CommandCompletedEventArgs(success: success, cancelled: false, result: result, err: err);

            if (ViewModel != null)
                PsEventTray.ViewModelEventSource.LogViewModelEvent(this.GetType().Name + " COMPLETED " + (ea.Error != null ? " with ERROR " + ea.Error.GetBaseException().ToString() : ""));

            var eventDelegate = this.Completed;

            if (eventDelegate != null)
                eventDelegate(this, ea);
        }
        #endregion

        #region Exceptions

        

        /// <summary>
        /// Uses the Application-Locked ErrorHandler to present good reporting to the user.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="directive"></param>
        public void ErrorHandler(Exception ex, CommandErrorDirective? directive = null, string errorDetailText = null)
        {

            // A null directive and Throw both take the default branch and rethrow.
            switch (directive)
            {

                // Only None suppresses the rethrow; every other path passes reThrow true.
                case CommandErrorDirective.None:
                    //report and swallow (do not display)
                    DisplayErrorHandler(ex: ex, reThrow: false, errorDetailText: errorDetailText);
                    return;

                case CommandErrorDirective.FireAndForget:
                    //throw if possible ( won't throw on main UI thread)
                    DisplayErrorHandler(ex: ex, reThrow: true, errorDetailText: errorDetailText);
                    return;

                default:
                    //default, just report and rethrow. Earliest point will swallow the message, any other later ones will rethrow. May or may not effect app state.
                    DisplayErrorHandler(ex: ex, reThrow: true, errorDetailText: errorDetailText);
                    return;

            }
        }

        /// <summary>
        /// Although the None entry is described as the default, the parameter defaults to null,
        /// which behaves like Throw.
        /// </summary>
        public enum CommandErrorDirective
        {
            /// <summary>
            /// Default. Literally does nothing
            /// </summary>
            None,
            /// <summary>
            /// Usually for places where the app is risking stability. Shouldn't be used.
            /// </summary>
            Throw,
            /// <summary>
            /// Should not killl the app
            /// </summary>
            FireAndForget


        }
        #endregion
    }



}
