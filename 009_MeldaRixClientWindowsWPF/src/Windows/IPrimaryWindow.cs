/*
 * Lets code show a modal dialog on the main window and remove it later.
 */
using MeldaRix.Client.Windows.WPF.Dialogs;
using MeldaRix.Client.Windows.WPF.ViewModels;

namespace MeldaRix.Client.Windows.WPF.Windows
{
    public interface IPrimaryWindow
    {
        void ShowDialog(ModalDialog dialog);

        void RemoveDialog(ModalDialog dialog);
    }
}
