/*
 * Shows a modal dialog with one or two lines of message text and reports itself to analytics as
 * the generic message page.
 */
using System.Windows;
using MeldaRix.Client.Core.Services.Analytics;

namespace MeldaRix.Client.Windows.WPF.Dialogs
{
    /// <summary>
    /// Interaction logic for MessageDialog.xaml
    /// </summary>
    public partial class MessageDialog : ModalDialog
    {
        public MessageDialog(string message)
            : base(null)
        {
            // InitializeComponent creates the named text elements, so it must run before they are
            // set.
            this.InitializeComponent();
            this.MessageText.Text = message;
            // The second line is collapsed, so it takes no layout space when only one message is
            // given.
            this.MessageLine2Text.Visibility = Visibility.Collapsed;
        }

        public MessageDialog(string message, string message2)
            : base(null)
        {
            this.InitializeComponent();
            this.MessageText.Text = message;
            this.MessageLine2Text.Text = message2;
            this.MessageLine2Text.Visibility = Visibility.Visible;
        }

        #region Overrides of ModalDialog

        protected override AnalyticsPage Page => AnalyticsPage.GenericMessageModal;

        #endregion
    }
}
