namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Interaction logic for DesiredStateView.xaml
    /// </summary>
    public partial class DesiredStateView : System.Windows.Controls.Page {
        /// <summary>
        /// Only loads the XAML. The page holds no logic of its own.
        /// </summary>
        public DesiredStateView()
        {
            InitializeComponent();
        }
    }
}
