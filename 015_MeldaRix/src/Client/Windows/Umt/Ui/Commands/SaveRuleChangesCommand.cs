/*
 * Commits edits in a rule edit view model and closes the view when nothing is left to save.
 */
using System;
using System.Windows;
using MeldaRix.Lorroro;
using MeldaRix.Lorroro.Resources;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Client.Windows.Umt.Ui.Commands
{
    public sealed class SaveRuleChangesCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            var vm = parameter as IRuleEditViewModel;
            // The button is enabled only for an edit model that has unsaved changes and passes
            // validation.
            return vm != null && vm.IsChanged && vm.IsValid;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var vm = parameter as IRuleEditViewModel;
                var shouldCloseView = false;
                if (vm == null)
                {
                    // This exception is caught just below and passed to ErrorHandler.
                    throw new ArgumentNullException("vm");
                }

                // Unchanged input closes the view directly. Valid input accepts its changes first.
                // Invalid input shows a warning and leaves the view open so the user can correct
                // it.
                if (!vm.IsChanged)
                {
                    //there is nothing to do, just close
                    shouldCloseView = true;
                }
                else if (vm.IsValid)
                {
                    vm.AcceptChanges();
                    shouldCloseView = true;
                }
                else
                {
                    MessageBox.Show(AppResources.Message_RuleNotValid, AppResources.Caption_RuleNotValid, MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // The close request reaches the view only when the parameter also derives from
                // UmtViewModelBase.
                if (shouldCloseView)
                {
                    (parameter as UmtViewModelBase)?.RaiseCloseRequested();
                }
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }
}
