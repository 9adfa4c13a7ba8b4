/*
 * Shows the add-rule wizard. LoadAsync sets the view model, subscribes to page-change messages
 * whose views replace the page host's content, and loads the view model. Unloading removes all of
 * the control's messenger registrations.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Messages;
using MeldaRix.Client.Windows.Umt.Ui.ViewModels;

namespace MeldaRix.Client.Windows.Umt.Ui.Views
{
    /// <summary>
    /// Hosts the add-rule wizard; each page arrives in an AddRuleFlowGoToPageMessage.
    /// </summary>
    public partial class AddRuleFlowModal : UserControl
    {
        public AddRuleFlowModal()
        {
            InitializeComponent();
            // Removes every messenger registration held by this control, so page messages no
            // longer reach it once it has been unloaded.
            Unloaded += (s, e) => Messenger.Current.Unregister(this);
        }

        public async Task LoadAsync(AddRuleViewModel vm)
        {
            DataContext = vm;
            // Subscribes before vm.LoadAsync so that page messages sent during loading reach the
            // page host.
            Messenger.Current.Register<AddRuleFlowGoToPageMessage>(this, m => PageHost.Content = m.View);
            await vm.LoadAsync();
        }
    }
}
