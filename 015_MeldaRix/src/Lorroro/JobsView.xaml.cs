/*
 * Code-behind whose only work is InitializeComponent, which builds the page from its XAML.
 */
namespace MeldaRix.Lorroro
{
    public partial class JobsView : System.Windows.Controls.Page
    {
        public JobsView()
        {
            InitializeComponent();
        }
    }
}
