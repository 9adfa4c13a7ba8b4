/*
 * Page for the conflict warning; the constructor only builds the elements declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Lorroro.Views
{
    /// <summary>
    /// Interaction logic for ConflictWarningView.xaml
    /// </summary>
    public partial class ConflictWarningView : Page
    {
        #region Constructor(s)
        public ConflictWarningView()
        {
            InitializeComponent();
        }
        #endregion  
    }
}
