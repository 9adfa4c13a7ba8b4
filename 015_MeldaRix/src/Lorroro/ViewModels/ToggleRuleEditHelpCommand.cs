/*
 * Command that is always executable and flips IsContextualHelpVisible on an IRuleEditViewModel
 * parameter. Other parameters do nothing, and exceptions go to the command's ErrorHandler.
 */
using MeldaRix.Client.Windows.Umt.Ui.Commands;
using System;

namespace MeldaRix.Lorroro.ViewModels
{
    public sealed class ToggleRuleEditHelpCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            try
            {
                if (parameter is IRuleEditViewModel vm)
                {
                    vm.IsContextualHelpVisible = !vm.IsContextualHelpVisible;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }
}
