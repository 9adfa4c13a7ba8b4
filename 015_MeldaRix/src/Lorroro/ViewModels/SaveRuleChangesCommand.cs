/*
 * Saves a rule editor's changes. CanExecute and Execute test the same condition, an
 * IRuleEditViewModel parameter that is both changed and valid, so a call made while the button
 * state is stale saves nothing; on success Execute accepts the changes and reports completion, and
 * exceptions go to ErrorHandler.
 */
using MeldaRix.Client.Windows.Umt.Ui.Commands;
namespace MeldaRix.Lorroro.ViewModels
{
    public sealed class SaveRuleChangesCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            IRuleEditViewModel iRuleEditViewModel = parameter as IRuleEditViewModel;
            return (iRuleEditViewModel != null && iRuleEditViewModel.IsChanged && iRuleEditViewModel.IsValid);
        }

        public override void Execute(object parameter)
        {
            try
            {

                IRuleEditViewModel iRuleEditViewModel = parameter as IRuleEditViewModel;
                if (iRuleEditViewModel != null && iRuleEditViewModel.IsChanged && iRuleEditViewModel.IsValid)
                {
                    iRuleEditViewModel.AcceptChanges();
                    OnCompleted(null, true);
                }
            }
            catch (System.Exception e)
            {
                ErrorHandler(e);
            }
        }
    }
}
