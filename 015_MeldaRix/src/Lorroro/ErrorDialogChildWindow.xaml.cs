/*
 * Shows an error dialog that brings itself into view and takes focus when loaded, then closes and
 * drops its DataContext on OK.
 */
using System.Windows;
using System.Windows.Controls;

namespace MeldaRix.Lorroro
{
    public partial class ErrorDialogChildWindow
    {
        public ErrorDialogChildWindow()
        {
            InitializeComponent();
        }

        private void ChildWindow_Loaded(object sender, RoutedEventArgs e)
        {
            BringIntoView();
            Focus();
        }

        private void Error_OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
            DataContext = null;
        }
    }
}
