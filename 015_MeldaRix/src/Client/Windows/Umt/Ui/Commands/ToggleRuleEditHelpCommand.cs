/*
 * Shows or hides contextual help on a rule edit view model by flipping its visibility flag. Any
 * other parameter is ignored.
 */
using System;
using System.Windows;
using MeldaRix.Lorroro;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Client.Windows.Umt.Ui.Commands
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
                var cevm = parameter as IRuleEditViewModel;

                if (cevm != null)
                {
                    // Flipping the current value means two executions restore the original state.
                    cevm.IsContextualHelpVisible = !cevm.IsContextualHelpVisible;
                }
            }
            catch(Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }
}
