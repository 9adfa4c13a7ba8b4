/*
 * Opens the search options popup using the app's current configuration, owned by this command.
 */
using System;
using MeldaRix.Client.Windows.Umt.Ui.Commands;
using System.Windows;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Opens the Seatch Options view as an inline popup.
    /// </summary>
    public sealed class SearchOptionsViewCommand : UmtCommand
    {

        public override bool CanExecute(object parameter)
        {
            // A null parameter enables the command. A boxed bool gives its own value. Any other
            // type makes the cast throw and yields false, for example the string "true".
            if (null == parameter) return true;
            try { return (bool)parameter; }
            catch { return false; }
        }

        // parameter is not used.
        public override void Execute(object parameter)
        {
            try
            {
                App.RequestPopupView(this, new SearchOptionsViewModel(App.UmtConfig));
                OnCompleted();

            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }

}
