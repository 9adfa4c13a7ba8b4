/*
 * WPF page whose code-behind only loads its XAML layout.
 */
using System.Windows.Controls;

namespace MeldaRix.Lorroro
{
    public partial class UnavailableZonesView : Page
    {
        public UnavailableZonesView()
        {
            InitializeComponent();
        }
    }
}
