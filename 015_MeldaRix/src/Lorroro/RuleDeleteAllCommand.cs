/*
 * Deletes every rule of one kind from the current domain state when run on a rules view model:
 * group rules when the view shows groups, user rules otherwise. It is enabled only for an unlocked
 * view model when the app's local reset mode allows rule changes, then signals completion, and
 * exceptions go to the command's error handler.
 */
using System;
using System.Xml.Serialization;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using MeldaRix.Client.Windows.Umt.Ui.Commands;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Delete all rules in the current session.
    /// NOT to be confused with a rule 'flush'.
    /// </summary>
    public class RuleDeleteAllCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            RulesViewModel vm = parameter as RulesViewModel;
            // A null parameter, any other parameter type or a locked view disables the command.
            return vm != null
                && !vm.IsLocked
                && AdLinkResetModeHelper.CanModifyRules(((UmtApp)Client.ViewModels.ServiceLocator.Current.GetInstance<Client.Windows.WPF.WindowsApp>()).LocalAdLinkResetMode);
        }

        public override void Execute(object parameter)
        {
            try
            {
                RulesViewModel vm = parameter as RulesViewModel;

                // Returns without calling OnCompleted, so a wrong parameter signals no completion.
                if (vm == null)
                    return;

                if (vm.AllRules != null)
                {
                    // Rules are cleared from App.CurrentDomainState, not from vm.AllRules; that
                    // list only gates the call.
                    App.CurrentDomainState.ClearRules(vm.DisplayMode == Controls.RulesDisplayMode.Group ? Enums.RulesDeleteMode.GroupRules : Enums.RulesDeleteMode.UserRules);
                }

                this.OnCompleted(null, true, null);
            }
            catch (Exception ex)
            {
                this.ErrorHandler(ex);
            }
        }
    }
}
