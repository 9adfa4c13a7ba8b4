/*
 * Code-behind for a user control whose constructor just loads its XAML-defined content and adds no
 * behaviour.
 */
using MeldaRix.Client.Windows.Umt;
using System.Windows.Controls;

namespace MeldaRix.Lorroro.Controls
{
    /// <summary>
    /// Interaction logic for GroupRuleEditControl.xaml
    /// </summary>
    public partial class GroupRuleEditControl : UserControl
    {
        public GroupRuleEditControl()
        {
            InitializeComponent();
        }
    }
}
