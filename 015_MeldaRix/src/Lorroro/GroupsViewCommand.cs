using System;
using MeldaRix.Client.Windows.Umt.Core.Helpers;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Changes the current view in the main window to the Groups view.
    /// </summary>
    public sealed class GroupsViewCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            // Enabled only when the reset mode permits rule changes, the account state is valid
            // and a domain state exists.
            return AdLinkResetModeHelper.CanModifyRules(App.LocalAdLinkResetMode) &&
                   App.IsMeldaRixStateValid &&
                   false == (null == App._CurrentDomainState);
        }

        // parameter is not used.
        public override void Execute(object parameter)
        {
            try
            {
                App.RequestView(new GroupsViewModel());
                OnCompleted();
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }

    }

}
