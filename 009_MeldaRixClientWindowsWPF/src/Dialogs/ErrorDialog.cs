using System.Windows;
using System.Windows.Controls;

namespace MeldaRix.Client.Windows.WPF.Dialogs
{
    /// <summary>
    /// A modal dialog showing an error message.
    /// </summary>
    public class ErrorDialog : ModalDialog
    {
        public ErrorDialog(string message) : base(null)
        {
            Title = "Error";
            Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap };
        }
    }
}
