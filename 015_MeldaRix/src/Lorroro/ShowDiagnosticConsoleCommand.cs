/*
 * Opens the diagnostic console as a tool window, without changing the main view. It can always
 * execute.
 */
using System;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Shows the Diagnostic Console.
    /// </summary>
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
                // Any failure creating the console goes to ErrorHandler, and OnCompleted is then
                // skipped.
                App.RequestToolWindow(new DiagnosticConsoleViewModel());
                OnCompleted();
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }
}
