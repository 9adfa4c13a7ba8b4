using System;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Changes the current view in the main window to the Help view.
    /// </summary>
    public sealed class HelpViewCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            // Null enables the command, a boxed bool is used as is, and any other type disables
            // it.
            if (null == parameter) return true;
            try { return (bool)parameter; }
            catch { return false; }
        }

        // parameter is not used.
        public override void Execute(object parameter)
        {
            try
            {
                // Opens as a tool window rather than replacing the main view.
                App.RequestToolWindow(new HelpViewModel());
                OnCompleted();
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }

    }
}
