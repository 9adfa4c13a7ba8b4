/*
 * Code-behind for this page; it only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace MeldaRix.Client.Windows.Umt.Ui.Views
{
    public partial class SearchView : Page
    {
        public SearchView()
        {
            InitializeComponent();
        }
    }
}
