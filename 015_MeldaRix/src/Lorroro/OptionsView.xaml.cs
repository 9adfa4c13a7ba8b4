/*
 * Code-behind whose only work is InitializeComponent, which builds the page from its XAML.
 */
using System.Windows.Controls;

namespace MeldaRix.Lorroro
{
    public partial class OptionsView : Page
    {
        public OptionsView()
        {
            InitializeComponent();
        }
    }
}
