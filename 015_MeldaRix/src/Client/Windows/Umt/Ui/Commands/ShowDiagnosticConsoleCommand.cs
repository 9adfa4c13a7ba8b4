/*
 * Opens a diagnostic console in a tool window. The command is always enabled, and each execution
 * creates a new console view model.
 */
using System;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Client.Windows.Umt.Ui.Commands
{
    public sealed class ShowDiagnosticConsoleCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        { 
            try
            {
                MeldaRix.Lorroro.App.RequestToolWindow(new DiagnosticConsoleViewModel());

                OnCompleted(success: true);

            }
            catch(Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }
}
