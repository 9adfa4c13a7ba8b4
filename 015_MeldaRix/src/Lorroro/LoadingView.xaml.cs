namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Interaction logic for LoadingView.xaml
    /// </summary>
    public partial class LoadingView : System.Windows.Controls.Page {
        /// <summary>
        /// Only loads the XAML. The page holds no logic of its own.
        /// </summary>
        public LoadingView()
        {
            InitializeComponent();
        }
    }
}
