/*
 * Opens the rules view, which is enabled only while a valid state and a loaded set of rules exist.
 */
using System;
using MeldaRix.Lorroro;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Client.Windows.Umt.Ui.Commands
{
    public sealed class RulesViewCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            // The && chain short-circuits, so a null CurrentDomainState is never dereferenced. The
            // command stays disabled while rules are still loading or when there are none.
            return App.IsMeldaRixStateValid &&
                App.CurrentDomainState != null &&
                !App.CurrentDomainState.IsLoadingRules &&
                App.CurrentDomainState.HasRules;
        }

        public override void Execute(object parameter)
        {
            try
            {
                App.RequestView(new RulesViewModel());
                OnCompleted(success: true);
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }
}
