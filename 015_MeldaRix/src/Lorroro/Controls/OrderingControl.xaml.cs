using System.Windows.Controls;

namespace MeldaRix.Lorroro.Controls
{
    /// <summary>
    /// Interaction logic for OrderingControl.xaml
    /// </summary>
    public partial class OrderingControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the up and down buttons get no handlers or commands here.
        /// </summary>
        public OrderingControl()
        {
            InitializeComponent();
        }
    }
}
