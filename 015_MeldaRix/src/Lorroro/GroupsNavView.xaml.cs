/*
 * Builds the navigation page from its XAML markup; the constructor only calls InitializeComponent
 * and there is no further logic.
 */
using System.Windows.Controls;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Interaction logic for GroupsNavView.xaml
    /// </summary>
    public partial class GroupsNavView : Page
    {
        #region Public Interface
        #endregion

        #region Constructor(s)

        public GroupsNavView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
