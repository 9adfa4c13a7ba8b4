using System;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Changes the current view in the main window to the Getting Started view.
    /// </summary>
    public sealed class GettingStartedViewCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            // Null means enabled; a bool parameter decides; anything else makes the cast throw and
            // returns false.
            if (null == parameter) return true;
            try { return (bool)parameter; }
            catch { return false; }
        }

        // parameter is not used.
        public override void Execute(object parameter)
        {
            try
            {
                // Requested unconditionally, even when the domain already has rules.
                App.RequestView(new GettingStartedViewModel());
                OnCompleted();
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }

    }

}
