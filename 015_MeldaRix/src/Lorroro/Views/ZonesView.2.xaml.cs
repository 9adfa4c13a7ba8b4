/*
 * Code-behind for the zones view; it only loads its XAML-defined components.
 */
namespace MeldaRix.Lorroro.Views
{
    using System.Windows.Controls;

    public partial class ZonesView : UserControl
    {
        public ZonesView()
        {
            this.InitializeComponent();
        }
    }
}
