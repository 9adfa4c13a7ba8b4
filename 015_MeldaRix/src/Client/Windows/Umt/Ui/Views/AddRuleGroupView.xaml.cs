/*
 * Code-behind for this view; it only loads the XAML-defined content.
 */
namespace MeldaRix.Client.Windows.Umt.Ui.Views
{
    public partial class AddRuleGroupView : System.Windows.Controls.UserControl
    {
        public AddRuleGroupView()
        {
            InitializeComponent();
        }
    }
}
