/*
 * Code-behind whose only work is InitializeComponent, which builds the page from its XAML.
 */
using System.Windows.Controls;

namespace MeldaRix.Lorroro.Views
{
    public partial class GettingStartedView : Page
    {
        public GettingStartedView()
        {
            InitializeComponent();
        }
    }
}
