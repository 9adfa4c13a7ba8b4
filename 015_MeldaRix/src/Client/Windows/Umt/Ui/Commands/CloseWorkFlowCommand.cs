using MeldaRix.Lorroro;
using MeldaRix.Lorroro.ViewModels;
using System;

namespace MeldaRix.Client.Windows.Umt.Ui.Commands
{
    /// <summary>
    /// The command that closes the current workflow and sets to current view to the main view.
    /// A content page attahced to a WorkFlowControl view is expected to call this command when its 'Cancel' button it clicked.
    /// 
    /// This should not be needed to be called be Page controls that are used outside of the WorkflowCOntrol Structure.
    /// </summary>
    public sealed class CloseWorkFlowCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// A parameter that is not a UmtViewModelBase closes nothing, yet completion is still
        /// reported as success.
        /// </summary>
        public override void Execute(object parameter)
        {
            try
            {
                (parameter as UmtViewModelBase)?.RaiseCloseRequested();
                OnCompleted(success: true);
            }
            catch (Exception ex)
            {

                ErrorHandler(ex);
            }
        }
    }
}
