/*
 * Navigation page whose tree selection is passed on to the view model in its DataContext, if that
 * view model is a UmtViewModelBase.
 */
using System.Windows;
using System.Windows.Controls;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Interaction logic for UsersNavView.xaml
    /// </summary>
    public partial class UsersNavView : Page
    {
        #region Constructor(s)
        public UsersNavView()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers

        private void navTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var vm = DataContext as UmtViewModelBase;
            if (vm != null)
            {
                // Items that are not DisplayItem instances become null, which clears the view
                // model's selection.
                vm.SelectedNavItem = navTree.SelectedItem as DisplayItem;
            }
        }
        #endregion
    }
}
