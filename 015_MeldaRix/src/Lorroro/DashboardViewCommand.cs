using System;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Changes the current view in the main window to the Dashboard view.
    /// </summary>
    public sealed class DashboardViewCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            // A null parameter enables the command; a boxed bool decides it; any other type fails
            // the cast and disables it.
            if (null == parameter) return true;
            try { return (bool)parameter; }
            catch { return false; }
        }

        // parameter is not used.
        public override void Execute(object parameter)
        {
            try
            {
                // Without any rules the dashboard has nothing to show, so the Getting Started view
                // is requested instead.
                if(App._CurrentDomainState.HasRules)
                    App.RequestView(new DashboardViewModel());
                else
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
