/*
 * Backs the dashboard screen by loading stored sync results into a stack with the newest on top,
 * selecting that newest result, and exposing connection details and counts to the bound
 * DashboardView. The constructor wires up the view, subscribes to the domain-load event and then
 * runs LoadResults. The domain and user labels are read live from App state and are re-announced
 * when a domain load completes.
 */
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Client.Windows.Umt.Ui.DisplayItems;
using MeldaRix.Client.Windows.Umt.Ui.ViewModels;
using MeldaRix.Lorroro.Views;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MeldaRix.Lorroro
{
    public class DashboardViewModel : UmtViewModelBase
    {
        #region Data Members

        /// <summary>
        /// As a plain Stack this raises no collection events, so changes reach the view only
        /// through the Results property notification.
        /// </summary>
        private readonly Stack<DisplaySyncResult> results;
        private DisplaySyncResult selectedSyncResult;

        #endregion Data Members

        #region Constructor
        public DashboardViewModel()
        {
            try
            {
                navActions = null;
                contentActions = null;
                secondaryContentActions = null;

                ContentView = new DashboardView { DataContext = this };

                // Whenever a background domain load completes, the domain and user labels are
                // refreshed.
                App.DomainLoadCompleted += App_DomainLoadCompleted;

                results = new Stack<DisplaySyncResult>();

                LoadResults();
            }
            catch (Exception ex)
            {
                // Failures from the view, the subscription or the load go to the app-wide handler
                // instead of escaping the constructor.
                App.ErrorHandler(ex);
            }
        }

        private void App_DomainLoadCompleted(object sender, BackgroundOpCompletedEventArgs e)
        {
            OnPropertyChanged(nameof(ActiveDirectoryDomain));
            OnPropertyChanged(nameof(ActiveDirectoryUser));
        }
        #endregion Constructor

        #region Properties

        public Stack<DisplaySyncResult> Results
        {
            get
            {
                // If the constructor failed before the field was set, this falls back to a fresh
                // empty stack.
                return this.results ?? new Stack<DisplaySyncResult>();
            }
        }

        public override string Name => "Dashboard";

        public override Screen AnalyticsScreen => Screen.Dashboard;

        #endregion Properties

        #region Methods
        private void LoadResults()
        {
            try
            {
                // The selection is cleared first so the view never shows a result that is no
                // longer in the stack.
                this.SelectedSyncResult = null;

                this.results.Clear();

                var rawResults = Configuration.LoadResults();

                if (rawResults != null)
                {
                    // Sorting ascending and then pushing leaves the latest start time on top. For
                    // example, results starting at 9:00, 10:00 and 11:00 are pushed in that order,
                    // so Peek returns the 11:00 one and enumeration lists them newest first.
                    foreach (var result in rawResults.Select(kvp => new DisplaySyncResult(kvp.Key, kvp.Value)).OrderBy( r => r.StartTime))
                    {
                        this.results.Push(result);
                    }

                    if (this.results.Count > 0)
                    {
                        SelectedSyncResult = this.results.Peek();
                    }
                }
            }
            catch (Exception ex)
            {
                App.ErrorHandler(ex);
            }
            finally
            {
                // Because this runs in finally, the view re-reads the stack even after a failed or
                // partial load.
                OnPropertyChanged(nameof(Results));
            }
        }
        #endregion Methods

        public DisplaySyncResult SelectedSyncResult
        {
            get { return selectedSyncResult; }
            private set
            {
                this.selectedSyncResult = value;
                OnPropertyChanged(nameof(SelectedSyncResult));
            }
        }

        public string MeldaRixSubdomain => App.MeldaRixSubdomain;

        public string MeldaRixUser => App.UserName;

        public string ActiveDirectoryDomain => App.CurrentDomainState.Domain.DisplayName;

        public string ActiveDirectoryUser
        {
            get
            {
                // Because && binds tighter than ||, the stored user name is returned when it is
                // non-empty, or when pass-through is off and the domain name is empty. Otherwise
                // the process user name is returned followed by "<passthrough> ". For example, an
                // empty stored name with pass-through on gives the process user name with the
                // marker.
                return (
                    !string.IsNullOrEmpty(App.CurrentDomainState.CredentialProvider.UserName)
                    || !(App.CurrentDomainState.CredentialProvider.UsePassThrough)
                    && string.IsNullOrEmpty(ActiveDirectoryDomain)
                )
                    ? App.CurrentDomainState.CredentialProvider.UserName
                    : Environment.UserName + "<passthrough> ";
            }
        }

        /// <summary>
        /// Each count is 0 when the provider or its collection is null, and otherwise the
        /// collection is enumerated on every read.
        /// </summary>
        public int EmployeeCount => App.Sfprovider?.Employees?.Count() ?? 0;
        public int GroupCount => App.Sfprovider?.Groups?.Count() ?? 0;
        public int TotalRules => App.CurrentDomainState?.Rules?.Count() ?? 0;

        public override bool IsGlobalVisible => false;

        public override bool IsNavigationVisible => false;

        public override bool IsContentVisible => true;

        public override bool IsSecondaryContentVisible => false;

        public override object NavHeaderContent => string.Empty;

        public override string ContentHeaderText => string.Empty;

        public override string ContentItemCountLabelText => string.Empty;

        public override int? ContentItemCount => new int?();

        public override string SecondaryContentItemCountLabelText => string.Empty;

        public override int? SecondaryContentItemCount => new int?();
        #region Overrides
        protected override void LoadSelectedNavItem() => UnLoadContent();
        #endregion Overrides
    }
}
