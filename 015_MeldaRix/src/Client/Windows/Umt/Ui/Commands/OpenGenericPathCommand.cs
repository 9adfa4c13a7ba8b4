/*
 * Opens whatever path or target string arrives as the command parameter.
 */
using System;
using System.Diagnostics;

namespace MeldaRix.Client.Windows.Umt.Ui.Commands
{
    public sealed class OpenGenericPathCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // A null or non-string parameter is passed on as an empty string. Completed fires
                // only if the start returns without throwing.
                Process.Start(parameter as string ?? string.Empty);
                OnCompleted(success: true);
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }
}
