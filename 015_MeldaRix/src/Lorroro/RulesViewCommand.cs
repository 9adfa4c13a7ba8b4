using System;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Changes the current view in the main window to the Rules view.
    /// </summary>
    public sealed class RulesViewCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            // The null check must come before HasRules; short-circuit evaluation keeps HasRules
            // from running on a null domain state.
            return App.IsMeldaRixStateValid &&
                   false == (null == App._CurrentDomainState) &&
                   App._CurrentDomainState.HasRules;
        }
        public override void Execute(object parameter)
        {
            try
            {
                App.RequestView(new RulesViewModel());
                OnCompleted();
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }

}
