using System;
using MeldaRix.Client.Windows.Umt.Core;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Command used to begin the process of closing a particular workflow.
    /// Most, but not all, workflows will respond to this command.
    /// </summary>
    public sealed class CloseWorkFlowCommand : UmtCommand
    {
        #region Inherited Methods

        /// <summary>
        /// Always returns true - this command ALWAYS executes
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Execute this command (beging the "close" process of a workflow)
        /// </summary>
        /// <param name="parameter"></param>
        public override void Execute(object parameter)
        {
            try
            {
                // Any view model derived from UmtViewModelBase can be closed; other parameters are
                // ignored.
                UmtViewModelBase vm = parameter as UmtViewModelBase;
                if (vm != null)
                {
                    // This only raises the request, so a workflow that does not listen to it stays
                    // open.
                    vm.RaiseCloseRequested();
                }

                // Even if vm == null, we always want to signal completion, regardless
                this.OnCompleted(null, true, null);
            }
            catch (Exception ex)
            {
                // An exception from a close handler goes to the error handler, and completion is
                // not signalled.
                this.ErrorHandler(ex);
            }
        }

        #endregion
    }
}
