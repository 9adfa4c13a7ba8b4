/*
 * Fills the details pane of a users grid on demand. Opening a row's details loads Active Directory
 * data for its DisplayUser once and fills its display once, optionally inside a profiler
 * transaction. Closing the pane clears the display so it can be filled again later. Failures are
 * logged, recorded with the profiler when it is active, and passed to the application error
 * handler.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Ui.DisplayItems;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Interaction logic for UsersView.xaml
    /// </summary>
    public partial class UsersView : Page
    {
        #region Private Members

        /// <summary>
        /// Supplies the token for every user load started from this page.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        #endregion

        #region Constructor(s)

        public UsersView()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        private async void UsersDataGrid_LoadingRowDetails(object sender, DataGridRowDetailsEventArgs e)
        {
            // Computed once so that beginning, recording and ending the profiler transaction all
            // follow the same decision.
            bool userProfiler = App.EnableADDiagnostics && App.ADProfiler != null;
            var user = e.Row.Item as DisplayUser;

            if (user == null) { return; }
            try
            {
                if (userProfiler)
                {
                    App.ADProfiler.BeginTransaction("UsersView.UsersDataGrid_LoadingRowDetails");
                    user.Object.Profiler = App.ADProfiler;
                }
                // load AD details for users
                if (!user.IsLoaded) { await user.LoadAsync(_cts.Token); }
                // Display filling is tracked apart from loading, so a row reopened after
                // ClearDisplay refills from data already loaded.
                if (!user.IsFilled)
                {
                    user.FillDisplay();
                }
            }
            catch (System.Exception ex)
            {
                Configuration.LogInformationAsync($"[Users View] Error Filling AD User Details: {user.Name}");
                if (userProfiler)
                {
                    App.ADProfiler.AddEvent(ex);
                }
                App.ErrorHandler(ex);
            }
            finally
            {
                // Ends the transaction whether the load succeeded or threw.
                if (userProfiler)
                {
                    App.ADProfiler.EndTransaction("UsersView.UsersDataGrid_LoadingRowDetails");
                }
            }
        }


        private void UsersDataGrid_UnloadingRowDetails(object sender, DataGridRowDetailsEventArgs e)
        {
            var user = e.Row.Item as DisplayUser;

            // Rows bound to anything other than a DisplayUser are ignored.
            if (user != null) { user.ClearDisplay(); }
        }

        #endregion
    }
}
