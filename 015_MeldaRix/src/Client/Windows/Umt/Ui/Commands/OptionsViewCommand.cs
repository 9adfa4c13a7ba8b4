/*
 * Opens the options view built from the current UMT configuration.
 */
using System;
using MeldaRix.Lorroro;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Client.Windows.Umt.Ui.Commands
{
    public sealed class OptionsViewCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            // Null enables the command. A boxed bool enables it by its own value. Any other type
            // fails the cast and disables it; for example, the string "true" gives false.
            if (parameter == null) return true;
            try
            {
                return (bool)parameter;
            }
            catch
            {
                return false;
            }
        }

        public override void Execute(object parameter)
        {
            try
            {
                App.RequestView(new OptionsViewModel(App.UmtConfig));
                OnCompleted(success: true);
            }
            catch (Exception ex)
            {

                ErrorHandler(ex);
            }
        }
    }
}
