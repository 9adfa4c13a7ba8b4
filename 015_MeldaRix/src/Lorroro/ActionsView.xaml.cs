namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Interaction logic for ActionsView.xaml
    /// </summary>
    public partial class ActionsView : System.Windows.Controls.Page {
        /// <summary>
        /// Only loads the XAML. The page holds no logic of its own.
        /// </summary>
        public ActionsView()
        {
            InitializeComponent();
        }
    }
}
