/*
 * Constructs a user control from its markup, adding no code-behind logic.
 */
namespace MeldaRix.Lorroro.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    public partial class UserRuleEditControl : UserControl
    {
        public UserRuleEditControl()
        {
            this.InitializeComponent();
        }
    }
}
