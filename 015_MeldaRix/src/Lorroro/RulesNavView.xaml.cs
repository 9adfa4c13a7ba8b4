namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Interaction logic for RulesNavView.xaml
    /// </summary>
    public partial class RulesNavView : System.Windows.Controls.Page {
        /// <summary>
        /// Only loads the XAML. The page holds no logic of its own.
        /// </summary>
        public RulesNavView()
        {
            InitializeComponent();
        }
    }
}
