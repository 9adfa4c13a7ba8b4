/*
 * Loads Active Directory details on demand for the user rows of a groups grid. When a row's
 * details pane opens, the handler loads the DisplayUser once, fills its display once, and can wrap
 * that work in a profiler transaction. When the pane closes, the second handler clears the display
 * again. The two handlers share no state beyond the DisplayUser bound to the row.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Ui.DisplayItems;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Interaction logic for GroupsView.xaml
    /// </summary>
    public partial class GroupsView : Page
    {
        #region Private Members

        /// <summary>
        /// Every LoadAsync call from this page receives this source's token.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        #endregion

        #region Constructor(s)

        public GroupsView()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        private async void UsersDataGrid_LoadingRowDetails(object sender, DataGridRowDetailsEventArgs e)
        {
            // Profiling happens only when diagnostics are enabled and a profiler exists, and the
            // same flag guards the begin, event and end calls below.
            bool userProfiler = App.EnableADDiagnostics && App.ADProfiler != null;
            var du = e.Row.Item as DisplayUser;

            if (du == null) { return; }
            try
            {
                if (userProfiler)
                {
                    App.ADProfiler.BeginTransaction("GroupsView.UsersDataGrid_LoadingRowDetails");
                    du.Object.Profiler = App.ADProfiler;
                }
                // load AD details for users
                if (!du.IsLoaded) { await du.LoadAsync(_cts.Token); }
                // IsLoaded and IsFilled are checked separately, so reopening a row whose display
                // was cleared refills it without loading it again.
                if (!du.IsFilled)
                {
                    du.FillDisplay();
                }
            }
            catch (System.Exception ex)
            {
                // The user's name is logged before the exception goes to the application-wide
                // error handler.
                Configuration.LogInformationAsync($"[Groups View] Error Filling AD User Details: {du.Name}");
                if (userProfiler)
                {
                    App.ADProfiler.AddEvent(ex);
                }
                App.ErrorHandler(ex);
            }
            finally
            {
                // Runs on success and on failure alike, so every transaction begun above is ended.
                if (userProfiler)
                {
                    App.ADProfiler.EndTransaction("GroupsView.UsersDataGrid_LoadingRowDetails");
                }
            }
        }


        private void UsersDataGrid_UnloadingRowDetails(object sender, DataGridRowDetailsEventArgs e)
        {
            var du = e.Row.Item as DisplayUser;

            if (du != null) { du.ClearDisplay(); }
        }

        #endregion
    }
}
