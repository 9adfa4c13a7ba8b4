/*
 * Switches the main view to the users view. It is enabled only when the current AD link reset mode
 * allows rule changes, the service state is valid, and a domain state is loaded.
 */
using System;
using MeldaRix.Client.Windows.Umt.Core.Helpers;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Changes the current view in the main window to the Users view.
    /// </summary>
    public sealed class UsersViewCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            return AdLinkResetModeHelper.CanModifyRules(App.LocalAdLinkResetMode) &&
                   App.IsMeldaRixStateValid &&
                   false == (null == App._CurrentDomainState);
        }
        public override void Execute(object parameter)
        {
            try
            {
                // A fresh UsersViewModel is created on every run, so no earlier view state is
                // reused.
                App.RequestView(new UsersViewModel());
                OnCompleted();
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }
}
