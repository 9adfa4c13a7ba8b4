using System;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Changes the current view in the main window to the Options view.
    /// </summary>
    public sealed class OptionsViewCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            // Null enables the command; a bool parameter is returned; other types fail the cast
            // and disable it.
            if (null == parameter) return true;
            try { return (bool)parameter; }
            catch { return false; }
        }

        // parameter is not used.
        public override void Execute(object parameter)
        {
            try
            {
                // The view model receives the shared config object.
                App.RequestView(new OptionsViewModel(App._UmtConfig));
                OnCompleted();
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }

    }

}
