/*
 * Page whose users grid lets the Space key toggle IsZoneChanging on every selected row at once.
 * Exceptions from the handler go to the application error handler.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Lorroro.Views
{
    /// <summary>
    /// Interaction logic for ZonesView.xaml
    /// </summary>
    public partial class ZonesView : Page
    {
        #region Constructor(s)
        public ZonesView()
        {
            InitializeComponent();
        }

        private void UsersGrid_OnKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only the Space key acts; all other keys fall through to the grid's default
                // handling.
                if (e != null && e.Key == Key.Space)
                {
                    var grid = sender as DataGrid;
                    if (grid != null)
                    {
                        // Cast throws if any selected item is not a DisplaySfadiUserWithZone,
                        // which the catch reports. Each selected row flips on its own, so one
                        // marked and one unmarked row simply swap states.
                        foreach (var user in grid.SelectedItems.Cast<DisplaySfadiUserWithZone>())
                        {
                            user.IsZoneChanging = !user.IsZoneChanging;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.ErrorHandler(ex);
            }
        }
        #endregion
    }
}
