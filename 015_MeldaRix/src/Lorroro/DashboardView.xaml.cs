/*
 * Code-behind for a WPF page; its constructor only loads the page's XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;
using MeldaRix.Lorroro.Controls;
using Page = System.Windows.Controls.Page;
namespace MeldaRix.Lorroro
{
    /// <summary>
    ///     Interaction logic for DashboardView.xaml
    /// </summary>
    public partial class DashboardView : Page
    {
        public DashboardView()
        {
            InitializeComponent();
        }
    }
}
