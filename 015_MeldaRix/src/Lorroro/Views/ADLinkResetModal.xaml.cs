/*
 * Page shown as the AD link reset modal; its constructor only builds the XAML elements.
 */
using System.Windows.Controls;

namespace MeldaRix.Lorroro.Views
{
    /// <summary>
    /// Interaction logic for ADLinkResetModal.xaml
    /// </summary>
    public partial class ADLinkResetModal : Page
    {
        #region Constructor(s)
        public ADLinkResetModal()
        {
            InitializeComponent();
        }
        #endregion
    }
}
